using Android.Content;
using Android.Hardware;

namespace Cyvator.qdex.Play.Droid {
	/// <summary>
	/// Android specific event handler for receiving sensor event callbacks.
	/// </summary>
	public delegate void QSensorHandler(SensorEvent e);
}
