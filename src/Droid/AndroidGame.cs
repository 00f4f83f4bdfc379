using Android.Content;
using Android.OS;
using Microsoft.Xna.Framework;

namespace EMMA.Droid
{
	/// <summary>
	/// The game on Android: vibration, store page, analytics and links go through the activity.
	/// </summary>
	class AndroidGame : TheGame
	{
		MainActivity activity;

		public AndroidGame()
		{
			// MonoGame's Android layer: the game's View, registered as a service, and the touches.
			AndroidPlatform.Attach(this);
		}

		public void AndroidInit(MainActivity activity)
		{
			this.activity = activity;
		}

		/// <summary>
		/// On Android, Run returns at once; the loop starts once the activity has resumed.
		/// </summary>
		public new void Run()
		{
			AndroidPlatform.Run(this);
		}

		public override void Vibrate(bool sound = false)
		{
			if (sound)
				PlayValidationSound();
			if (Configuration.Vibration)
				((Vibrator)activity.GetSystemService(Context.VibratorService)).Vibrate(50);
		}

		public override void OpenStorePage()
		{
			activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + activity.PackageName)));
		}

		public override void LogAnalyticsEvent(string eventName, string statName, string statValue)
		{
			// Analytics is only created in release builds.
			Bundle bundle = new Bundle();
			bundle.PutString(statName, statValue);
			MainActivity.Analytics?.LogEvent(eventName, bundle);
		}

		public override void OpenLink(string url)
		{
			activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
		}
	}
}
