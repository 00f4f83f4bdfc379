/*
 * Both tests drive the shared TestHost game. The first plays the story to its first picture
 * choice, opens the camera from the footer, backs out, and reopens it. It then turns the stubbed
 * sensor, shoots, and checks the stored selfie and the message that was sent. The second opens a
 * camera directly and checks the viewfinder's rotation across 180 degrees. screen<T> returns the
 * first screen of a type, or null.
 */
using System.Linq;
using System.Reflection;
using Android.Hardware;
using Microsoft.Xna.Framework;
using Xunit;
using Conversation = EMMA.ConversationScreen.ConversationScreen;

namespace EMMA.Tests
{
	public class CameraTests
	{
		static T screen<T>() where T : Screen
		{
			T found = null;
			// ??= keeps the first match; found stays null when no screen has the type.
			TestHost.Game.ScreenManager.ForEachScreen(s => found ??= s as T);
			return found;
		}

		[Fact]
		public void AShotStoresTheSelfieWithTheDetectorsRotationAndSendsThePictureChoice()
		{
			var game = TestHost.Game;
			var conversation = TestHost.Conversation();
			// Plays the prototype story up to Majd's picture choice.
			for (int i = 0; i < 4000 && !(conversation.Story.State == StoryState.Waiting && conversation.Story.Story.currentChoices.Any(c => c.text.StartsWith("IMAGE"))); i++)
			{
				// Any other waiting choice is taken and any typed text is sent, so the story keeps
				// moving toward a choice whose text starts with "IMAGE", for at most 4000
				// iterations.
				if (conversation.Story.State == StoryState.Waiting && conversation.Story.Story.currentChoices.Count > 0)
					game.Choose();
				else if (TestHost.Field<ConversationScreen.TextMessageToSend>(conversation, "sender").HasText)
					TestHost.Tap(TestHost.Field<ConversationScreen.TextMessageToSend>(conversation, "sender").Bounds.Center.ToVector2());
				TestHost.Step(1, 500);
			}
			TestHost.Step(20);

			var footer = TestHost.Field<ConversationScreen.Footer>(conversation, "footer");
			// Taps the footer's picture button and returns the camera screen, or null if none
			// opened.
			CameraScreen.CameraScreen open()
			{
				TestHost.Tap(TestHost.Field<PictureGameElement>(footer, "pictureButton").Bounds.Center.ToVector2());
				TestHost.Step();
				return screen<CameraScreen.CameraScreen>();
			}
			// Back closes the camera without choosing; the choice is still there to open it again.
			TestHost.Tap(TestHost.Field<Rectangle>(open(), "backZone").Center.ToVector2());
			TestHost.Step(2);
			Assert.Null(screen<CameraScreen.CameraScreen>());
			// Backing out must store no selfie under the choice's name.
			Assert.Null(Database.GetDB().GetSelfie("salon-majd"));
			Assert.Equal(StoryState.Waiting, conversation.Story.State);
			var camera = open();
			Assert.NotNull(camera);

			// The phone turned by 40 degrees after its first reading: the detector halves it.
			var sensors = (SensorManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.SensorService);
			sensors.Turn(10);
			sensors.Turn(40);
			TestHost.Step();
			TestHost.Tap(TestHost.Field<Rectangle>(camera, "shutterZone").Center.ToVector2());
			TestHost.Step(2);

			var selfie = Database.GetDB().GetSelfie("salon-majd");
			Assert.Equal(20f, selfie.Value.Rotation);
			// 1 is the location the shot must record from the story's MapLocation.
			Assert.Equal(1, selfie.Value.Location);
			Assert.Null(screen<CameraScreen.CameraScreen>());
			var day = Database.GetDB().GetMessagesForDay(Utils.DayID(Database.GetDB().GetCurrentDate()));
			// The choice sent must be the last message of the current day.
			Assert.Equal("Majd = IMAGE salon-majd", day.Last()["Content"]);
		}

		[Fact]
		public void TurningAFewDegreesAcrossSouthTurnsTheViewfinderSlightly()
		{
			var game = TestHost.Game;
			var camera = new CameraScreen.CameraScreen("salon-majd");
			game.ScreenManager.AddScreen(camera, true, true);
			TestHost.Step();
			// The phone's first reading at 178 degrees, then 4 degrees to the right, past 180.
			var sensors = (SensorManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.SensorService);
			// Turning by 178 minus the current azimuth sets the reading to 178, whatever earlier
			// tests left in the shared sensor manager.
			sensors.Turn(178 - TestHost.Field<float>(sensors, "azimuth"));
			sensors.Turn(4);
			TestHost.Step();
			float rotation = TestHost.Field<CameraScreen.CameraComposition>(camera, "composition").Rotation;
			// The camera is closed before the assertion, so a failing assertion still leaves no
			// screen open for later tests.
			camera.Close();
			TestHost.Step();
			// Four degrees across 180 must give 2, to three decimal places, with no jump where the
			// angle wraps.
			Assert.Equal(2f, rotation, 3);
		}
	}
}
