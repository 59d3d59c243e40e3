/*
 * Marker attribute with no data that may be placed on any kind of target.
 */
using System;

namespace Cyvator.qdex.Core
{
    [AttributeUsage(AttributeTargets.All)]
    public class QScriptableAttribute : Attribute
	{
		public QScriptableAttribute ()
		{
		}
	}
}
