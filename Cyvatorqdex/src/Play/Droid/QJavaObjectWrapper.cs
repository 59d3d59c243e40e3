using System;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Java object that wraps an instance of a .NET object.
	/// This is an alternate to making .NET object implementing IJavaObject interface
	/// </summary>
	public class QJavaObjectWrapper<T> : Java.Lang.Object
	{
		public T Data { get; set; }

		public QJavaObjectWrapper(T data)
		{
			Data = data;
		}
	}
}
