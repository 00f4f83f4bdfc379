// Stand-in for Android.Hardware (Mono.Android): the orientation sensor. Its azimuth turns with the
// host's left/right arrow keys, as turning the phone would, and each reading reaches the listeners.
using System.Collections.Generic;

namespace Android.Hardware
{
	public enum SensorType { Orientation = 3 }
	public enum SensorDelay { Fastest, Game, Ui, Normal }
	public enum SensorStatus { Unreliable, AccuracyLow, AccuracyMedium, AccuracyHigh }

	public class Sensor { public SensorType Type { get; internal set; } }

	public class SensorEvent
	{
		public Sensor Sensor { get; internal set; }
		public IList<float> Values { get; internal set; }
	}

	public interface ISensorEventListener
	{
		void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged(SensorEvent e);
	}

	public class SensorManager
	{
		readonly Sensor orientation = new Sensor { Type = SensorType.Orientation };
		readonly List<ISensorEventListener> listeners = new List<ISensorEventListener>();
		/// <summary>Degrees, 0..360.</summary>
		float azimuth;

		public Sensor GetDefaultSensor(SensorType type) => orientation;
		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay delay) { listeners.Add(listener); return true; }
		public void UnregisterListener(ISensorEventListener listener) { listeners.Remove(listener); }

		/// <summary>The device's part: the phone turned by <paramref name="degrees"/> (positive: to the
		/// right); every listener gets the new reading.</summary>
		public void Turn(float degrees)
		{
			azimuth = ((azimuth + degrees) % 360 + 360) % 360;
			var e = new SensorEvent { Sensor = orientation, Values = new[] { azimuth, 0f, 0f } };
			foreach (var l in listeners.ToArray())
				l.OnSensorChanged(e);
		}
	}
}
