using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace EMMA.Tests
{
	public class MusicTests
	{
		// inkjs-compiled: MUSIC 5 / Nour = Salut / MUSIC EVOLVE / Nour = Encore / MUSIC STOP / Nour = Fin
		const string Story = "{\"inkVersion\":21,\"root\":[[\"^MUSIC 5\",\"\\n\",\"^Nour = Salut\",\"\\n\",\"^MUSIC EVOLVE\",\"\\n\",\"^Nour = Encore\",\"\\n\",\"^MUSIC STOP\",\"\\n\",\"^Nour = Fin\",\"\\n\",[\"done\",{\"#n\":\"g-0\"}],null],\"done\",null],\"listDefs\":{}}";

		class Lines : ConversationScreen.IMessageManager
		{
			public List<string> Added = new List<string>();
			public bool IsFullScrolled => true;
			public ConversationScreen.Message Add(int id, string content, DateTime? datetime, int y = 0, bool animate = true) { Added.Add(content); return null; }
			public void Clean() { }
		}

		// inkjs-compiled: Nour = Salut / Nour = VOCAL epilogue
		const string VocalStory = "{\"inkVersion\":21,\"root\":[[\"^Nour = Salut\",\"\\n\",\"^Nour = VOCAL epilogue\",\"\\n\",[\"done\",{\"#n\":\"g-0\"}],null],\"done\",null],\"listDefs\":{}}";

		static object F(object o, string name) => TestHost.Field<object>(o, name);
		static float Volume(MediaPlayer p) => (float)F(F(p, "player"), "leftVolume");

		static MusicManager quietGame()
		{
			var game = TestHost.Game;
			game.ScreenManager.RemoveAllScreens();
			TestHost.Step();
			game.MusicManager.HardStop();
			Configuration.Music = true;
			return game.MusicManager;
		}

		[Fact]
		public void MusicCommandsStartEvolveAndStopAtTheNextMessage()
		{
			var music = quietGame();
			var players = (MediaPlayer[])F(music, "players");
			var story = new StoryManager(TestHost.Game);
			story.LoadContent(Story);
			story.Start();
			var lines = new Lines();
			void readUntil(int count)
			{
				while (lines.Added.Count < count)
				{
					story.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)), lines, null);
					TestHost.Step(1, 100);
				}
			}

			story.Update(new GameTime(), lines, null);
			Assert.Null(players[0]); // MUSIC 5 waits for its message
			readUntil(1);
			Assert.Equal(5, (int?)F(music, "currentID"));
			Assert.True(players[0].IsPlaying);
			Assert.True(players[0].Duration > 5000); // read from boucle5_v1.mp3
			TestHost.Step(30, 100);
			Assert.InRange(Volume(players[0]), 0.4f, 0.6f); // fading in over 6 s

			readUntil(2);
			var first = players[0];
			Assert.True(players[1].IsPlaying);
			TestHost.Step(30, 100);
			Assert.InRange(Volume(first), 0.4f, 0.6f);
			Assert.InRange(Volume(players[1]), 0.4f, 0.6f);
			TestHost.Step(31, 100);
			Assert.Null(players[0]);
			Assert.Equal(1f, Volume(players[1]));

			readUntil(3);
			var second = players[1];
			TestHost.Step(30, 100);
			Assert.InRange(Volume(second), 0.4f, 0.6f);
			TestHost.Step(31, 100);
			Assert.Null(players[1]);
			Assert.False(second.IsPlaying);
		}

		[Fact]
		public void VoiceNotePlaysPausesResumesAndItsEndShowsTheEndBlockWhoseRestartOpensTheCredits()
		{
			var game = TestHost.Game;
			var screen = TestHost.Conversation(VocalStory);
			var music = game.MusicManager;
			var messages = F(screen, "messages");
			for (int i = 0; i < 100 && !(TestHost.LastMessage(screen) is ConversationScreen.VocalMessageReceived); i++)
				TestHost.Step(1, 500);
			TestHost.Step(20, 100);
			var bubble = TestHost.LastMessage(screen);
			void tap(GameElement e) { TestHost.Tap(e.Bounds.Center.ToVector2()); TestHost.Step(); }

			tap(bubble);
			Assert.True(music.VocalIsPlaying);
			tap(bubble);
			Assert.False(music.VocalIsPlaying);
			int paused = music.VocalPosition;
			Assert.InRange(paused, 1, music.VocalDuration - 1);
			tap(bubble);
			Assert.True(music.VocalIsPlaying);
			Assert.True(music.VocalPosition >= paused);
			// The options opened over the conversation pause it; closed, it plays on.
			TestHost.Step();
			var options = new OptionsScreen.OptionsScreen();
			game.ScreenManager.AddScreen(options, true, true);
			TestHost.Step();
			Assert.False(music.VocalIsPlaying);
			game.ScreenManager.RemoveScreen(options);
			TestHost.Step(2);
			Assert.True(music.VocalIsPlaying);

			music.VocalPlayer.SeekTo(music.VocalDuration);
			TestHost.Step(140, 100);
			var end = F(messages, "end");
			Assert.NotNull(end);
			Assert.NotNull(F(end, "nour"));
			Assert.NotNull(F(end, "map"));
			tap((GameElement)F(end, "credits"));
			CreditsScreen.CreditsScreen credits = null;
			game.ScreenManager.ForEachScreen(s => credits ??= s as CreditsScreen.CreditsScreen);
			Assert.NotNull(credits);
			// The scrolling credits show above the restart button, on a portrait screen as on a phone.
			Assert.InRange(TestHost.Field<Rectangle>(credits, "creditsViewport").Height, 1, game.Viewport.Height);
		}

		/// <summary>A conversation playing the voice note, held only through a weak reference to its bubble
		/// (in a method of its own, so that no local of the test keeps it alive).</summary>
		static WeakReference voiceBubble()
		{
			var screen = TestHost.Conversation(VocalStory);
			for (int i = 0; i < 100 && !(TestHost.LastMessage(screen) is ConversationScreen.VocalMessageReceived); i++)
				TestHost.Step(1, 500);
			TestHost.Step(20, 100); // its appearing animation, a game component, lets go of it
			Assert.IsType<ConversationScreen.VocalMessageReceived>(TestHost.LastMessage(screen));
			return new WeakReference(TestHost.LastMessage(screen));
		}

		[Fact]
		public void ARestartAfterAVoiceNoteLeavesItsBubblesToTheCollectorAndTheIntroGoesOn()
		{
			var game = TestHost.Game;
			var bubble = voiceBubble();
			game.RestartStory(); // as the options and the credits call it
			TestHost.Step(5);
			// The finalizers run while the intro plays with no conversation screen.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.False(bubble.IsAlive);
			TestHost.Step(5);
			IntroScreen.IntroScreen intro = null;
			game.ScreenManager.ForEachScreen(s => intro ??= s as IntroScreen.IntroScreen);
			Assert.NotNull(intro);
		}

		[Fact]
		public void TheEndMusicKeepsTheVoiceNote()
		{
			// When the voice note ends, End starts track 5 and evolves it; the note stays playable.
			var music = quietGame();
			music.PlayVocal("epilogue");
			music.Change(5);
			music.Change((int)MusicManager.OpCode.EVOLVE);
			TestHost.Step(70, 100);
			Assert.NotNull(music.VocalPlayer);
			music.VocalPlayer.Start();
			Assert.True(music.VocalIsPlaying);
		}

		[Fact]
		public void ATrackStartedWhileTheLastOneFadesOutPlaysOnAndItsEvolveGivesItsDuration()
		{
			var music = quietGame();
			var players = (MediaPlayer[])F(music, "players");
			music.Change(5);
			music.Change((int)MusicManager.OpCode.STOP);
			TestHost.Step(30, 100);
			music.Change(5); // 3 s into the last one's 6 s fade-out
			TestHost.Step(61, 100);
			Assert.True(players[0]?.IsPlaying);
			Assert.Equal(1f, Volume(players[0]));
			Assert.InRange(music.Change((int)MusicManager.OpCode.EVOLVE), 5000, int.MaxValue); // boucle5_v2.mp3
		}
	}
}
