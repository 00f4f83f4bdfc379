/*
 * Reports device yaw from the orientation sensor for the camera screen, measured from the first
 * reading. The constructor registers this object for sensor events at game rate, OnSensorChanged
 * updates the rotation from each orientation event, and Dispose unregisters it.
 */
using System;
using Android.Hardware;
using Android.App;
using Microsoft.Xna.Framework;

namespace EMMA.Droid
{
    class AndroidMovementDetector : Java.Lang.Object,
        CameraScreen.IMovementDetector,
        ISensorEventListener
    {
        private SensorManager sensorManager;

		private float rotation;
		private float baseRotation;
		private Vector3 translation;
		private Vector3 linearSpeed;

		public float Rotation
		{
			get { return rotation; }
		}

		public Vector3 Translation
		{
			get { return translation; }
		}

        public AndroidMovementDetector()
        {
			rotation = 0;
			// NaN marks that no reading has arrived yet, so the first orientation event becomes
			// the base.
			baseRotation = float.NaN;

            sensorManager = (SensorManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.SensorService);
            sensorManager.RegisterListener(this, sensorManager.GetDefaultSensor(SensorType.Orientation), SensorDelay.Game);
			linearSpeed = Vector3.Zero;
			translation = Vector3.Zero;
        }

        public void OnAccuracyChanged(Android.Hardware.Sensor sensor, Android.Hardware.SensorStatus accuracy)
        {
        }

        public void OnSensorChanged(Android.Hardware.SensorEvent e)
        {
			if (e.Sensor.Type == SensorType.Orientation) {

				// Maps an azimuth of 0 to 360 degrees into the range -180 to 180, for example 270
				// becomes -90.
				float newRotation = (e.Values [0] > 180 ? e.Values [0] - 360 : e.Values [0]);

				if (float.IsNaN (baseRotation)) {
					baseRotation = newRotation;
				}
					
				// The offset from the start, wrapped to -180..180, then halved, e.g. base 10 and now
				// 50 gives 20, base 178 and now -178 gives 2.
				rotation = ((newRotation - baseRotation + 540) % 360 - 180) / 2;

			}
        }

		/// <summary>
		/// Until this runs, the sensor manager keeps delivering events to this listener.
		/// </summary>
		public void Dispose()
		{
			sensorManager.UnregisterListener(this);
		}
    }
}
