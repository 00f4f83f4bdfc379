/*
 * Checks that the game reaches the Android platform layer through the test host: launch,
 * notifications, vibration, the store page, links, analytics, sign-in and the back button. HostLog
 * records what the platform side did. So a test notes the log's count first and searches only the
 * lines added after it. That way output from earlier tests cannot satisfy an assertion.
 */
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using EMMA.Droid;
using EMMA.Host;
using Firebase.Analytics;
using Microsoft.Xna.Framework;
using Xunit;

namespace EMMA.Tests
{
	public class PlatformTests
	{
		[Fact]
		public void LaunchThroughMainActivityReachesTheSplashScreenWithTheSettingsStored()
		{
			var game = TestHost.Game;
			// Launch must have logged the granted permissions and set OBB_READY, and the first
			// screen must be the splash screen.
			Assert.Contains(HostLog.Lines, l => l.StartsWith("permissions granted"));
			Assert.True(MainActivity.OBB_READY);
			Assert.IsType<SplashScreen.SplashScreen>(TestHost.FirstScreen);
			var db = Database.GetDB();
			// A first launch must have stored every setting key.
			foreach (var key in new[] { "current-language", "current-time", "current-speed", "current-font-size", "sound-on-off", "music-on-off", "vibration-on-off" })
				Assert.NotNull(db.GetConfiguration(key));
		}

		[Fact]
		public void AQueuedPictureMessageFiresTheReceiverWhichPostsTheGenericText()
		{
			var game = TestHost.Game;
			var queue = typeof(ConversationScreen.ConversationScreen).GetMethod("queueNotification", BindingFlags.NonPublic | BindingFlags.Instance);
			// Invokes the private queueNotification on a new screen with the first notification
			// ID, a picture message and 0L.
			queue.Invoke(new AndroidConversationScreen(), new object[] { Utils.NotificationIDs[0], "Nour = IMAGE beach", 0L });
			var notifications = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
			// Queuing alone posts nothing; the receiver runs on the next step.
			Assert.False(notifications.Posted.ContainsKey(Utils.NotificationIDs[0]));

			TestHost.Step();
			// The posted text is the generic new-message text, not the picture line.
			Assert.Equal(Constants.Get("default-new-message"), notifications.Posted[Utils.NotificationIDs[0]].Text);
		}

		[Fact]
		public void VibrationStorePageAnalyticsAndLinksReachThePlatform()
		{
			var game = TestHost.Game;
			bool vibration = Configuration.Vibration;
			int from = HostLog.Lines.Count;
			Configuration.Vibration = false;
			game.Vibrate();
			// With vibration off, Vibrate logs nothing.
			Assert.DoesNotContain(HostLog.Lines.Skip(from), l => l.StartsWith("vibrate"));
			Configuration.Vibration = true;
			game.Vibrate();
			// The setting is restored before the assertion, so a failure does not leave it
			// changed.
			Configuration.Vibration = vibration;
			Assert.Contains(HostLog.Lines.Skip(from), l => l.StartsWith("vibrate"));

			game.OpenStorePage();
			game.OpenLink("https://example.org/privacy");
			// OnCreate creates Analytics in release builds only.
			MainActivity.Analytics ??= FirebaseAnalytics.GetInstance(Application.Context);
			game.LogAnalyticsEvent("has_reached_the_end", "epilogue", "left");
			// The store page, the link and the analytics event must each show up among the lines
			// logged since from.
			var shown = HostLog.Lines.Skip(from).ToList();
			Assert.Contains(shown, l => l.Contains("market://details?id="));
			Assert.Contains(shown, l => l.Contains("https://example.org/privacy"));
			Assert.Contains(shown, l => l.StartsWith("analytics: has_reached_the_end") && l.Contains("epilogue"));
		}

		[Fact]
		public void SigningOutThenInAgainReconnectsToPlayGames()
		{
			var game = TestHost.Game;
			var activity = (MainActivity)Game.Activity;
			activity.SignOut();
			// SignOut and SignIn switch the static SignedOut flag; signing in again must also
			// reconnect the API client.
			Assert.True(MainActivity.SignedOut);
			activity.SignIn();
			Assert.False(MainActivity.SignedOut);
			Assert.True(MainActivity.GoogleApi.IsConnected);
		}

		[Fact]
		public void BackSendsTheTaskToTheBackground()
		{
			TestHost.Fresh();
			TestHost.Step(2);
			var activity = Game.Activity;
			Assert.True(activity.Resumed);
			// Held for one frame only: each frame that sees it pressed moves the task back again.
			AndroidPlatform.Back(true);
			TestHost.Step();
			AndroidPlatform.Back(false);
			TestHost.Step();
			// Releasing back on the next frame leaves the activity stopped.
			Assert.True(activity.Stopped);
			// Running restart, start and resume brings the activity back for the tests that
			// follow.
			activity.Perform("restart", "start", "resume");
			TestHost.Step();
		}
	}
}
