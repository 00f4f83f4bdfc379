using System;
using Microsoft.Xna.Framework;
using Xunit;
using EMMA.ConversationScreen;
using FullScreen = EMMA.FullScreenPictureScreen.FullScreenPictureScreen;

namespace EMMA.Tests
{
	public class PictureTests
	{
		// inkjs-compiled: Nour = IMAGE riviere
		const string Story = "{\"inkVersion\":21,\"root\":[[\"^Nour = IMAGE riviere\",\"\\n\",[\"done\",{\"#f\":5,\"#n\":\"g-0\"}],null],\"done\",{\"#f\":1}],\"listDefs\":{}}";

		static FullScreen fullScreen()
		{
			FullScreen found = null;
			TestHost.Game.ScreenManager.ForEachScreen(s => found ??= s as FullScreen);
			return found;
		}

		[Fact]
		public void AReceivedPictureDownloadsOnATapThenOpensFullScreenAndItsCrossClosesIt()
		{
			var screen = TestHost.Conversation(Story);
			for (int i = 0; i < 100 && !(TestHost.LastMessage(screen) is PictureMessageReceived); i++)
				TestHost.Step(1, 500);
			TestHost.Step(20, 100);
			var bubble = (PictureMessageReceived)TestHost.LastMessage(screen);
			var picture = TestHost.Field<PictureMessage>(bubble, "messageType");
			// The picture loads on a worker thread, in real time, before its blur and bar are made.
			for (int i = 0; i < 200 && TestHost.Field<ProgressBar>(picture, "loader") == null; i++)
			{
				TestHost.Step();
				System.Threading.Thread.Sleep(10);
			}
			Assert.False(bubble.IsLoaded);
			Assert.False(Database.GetDB().GetSelfie("riviere").Value.Downloaded);
			Assert.NotNull(TestHost.Field<ProgressBar>(picture, "loader"));

			string received = null;
			screen.ImageReceived += (_, name) => received = name;
			void tap(Rectangle r) { TestHost.Tap(r.Center.ToVector2()); TestHost.Step(); }
			void closeFullScreen()
			{
				tap(TestHost.Field<PictureGameElement>(fullScreen(), "cross").Bounds);
				TestHost.Step(2);
				Assert.Null(fullScreen());
			}

			tap(bubble.Bounds);
			var bar = TestHost.Field<ProgressBar>(picture, "loader");
			Assert.False(bar.IsDone); // the bar fills over a second
			Assert.Null(fullScreen());
			TestHost.Step(80);
			Assert.True(bubble.IsLoaded);
			Assert.Null(TestHost.Field<ProgressBar>(picture, "loader"));
			Assert.Equal("riviere", received);
			Assert.True(Database.GetDB().GetSelfie("riviere").Value.Downloaded);
			Assert.NotNull(fullScreen()); // opened as soon as the download ends
			closeFullScreen();

			tap(bubble.Bounds);
			TestHost.Step();
			Assert.NotNull(fullScreen());
			closeFullScreen();
		}

		[Fact]
		public void APictureTappedBeforeItHasArrivedDownloadsOnceItArrives()
		{
			var screen = TestHost.Conversation(Story);
			for (int i = 0; i < 100 && !(TestHost.LastMessage(screen) is PictureMessageReceived); i++)
				TestHost.Step(1, 500);
			// A second picture added as the story adds its messages, and tapped before any frame has
			// taken the picture that the worker thread loads.
			var bubble = (PictureMessageReceived)TestHost.Field<MessageManager>(screen, "messages").Add(1, "Nour = IMAGE salon", DateTime.Now);
			bubble.Tapped();
			for (int i = 0; i < 200 && fullScreen() == null; i++)
			{
				TestHost.Step();
				System.Threading.Thread.Sleep(10);
			}
			Assert.True(bubble.IsLoaded);
			Assert.NotNull(fullScreen());
		}
	}
}
