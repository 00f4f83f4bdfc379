// The host that plays Android's part: it launches MainActivity as the launcher would (OnCreate,
// OnStart, OnResume, then the user's answers to what it showed), then runs the game's loop in a
// DesktopGL window, where the platform stand-in (stubs/MonoGame) turns clicks into touches and
// focus changes into the activity's lifecycle.
using System;
using Android.OS;
using Microsoft.Xna.Framework;

namespace EMMA.Host
{
	static class Program
	{
		/// <summary>Creates and starts the activity; true when the game asked to run.</summary>
		internal static bool Launch()
		{
			// Android gives the app its own personal folder; here it is $HOME/Documents, which .NET
			// reports as "" until it exists.
			System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
			new Droid.MainActivity().Perform("create", "start", "resume");
			// The user answers what the activity showed (alerts, permission requests).
			Looper.Drain();
			return AndroidPlatform.RunRequested;
		}

		static int Main()
		{
			if (!Launch())
			{
				Console.Error.WriteLine("The game did not start (see the messages above).");
				return 1;
			}
			using (var game = AndroidPlatform.Game)
				game.Run();
			return 0;
		}
	}
}
