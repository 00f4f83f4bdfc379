/*
 * Drives the intro screen through the test host and checks what it shows against the intro's ink
 * text. partLines replays an intro ink file with the filters the game applies, so the expected
 * list holds no commands, empty lines or fakes. startIntro boots a fresh game and finds the intro
 * among the screen manager's screens. The tests then step frames and read private fields such as
 * idx, messages and skip by reflection, so renaming those fields breaks them. While idx is below
 * 2, the intro is still playing its parts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Xunit;

namespace EMMA.Tests
{
	public class IntroTests
	{
		/// <summary>
		/// Removes all whitespace, so line breaks or spacing added when a message is laid out do
		/// not make a shown line differ from its ink line; "a b\nc" becomes "abc".
		/// </summary>
		static string bare(string s) => Regex.Replace(s, @"\s", "");

		/// <summary>The lines part n shows, read from its ink file as StoryManager reads it.</summary>
		static IEnumerable<string> partLines(int n)
		{
			var story = new Ink.Runtime.Story(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Content/ink", string.Format("intro{0}-{1}.json", n, Configuration.CurrentLanguage))));
			while (story.canContinue)
			{
				string line = TextMessage.SanitizeText(story.Continue());
				// Wait, music, tc and empty lines are commands rather than shown messages, so they
				// are skipped before cleaning.
				if (Utils.WaitCmdCheck.IsMatch(line) || Utils.MusicCmdCheck.IsMatch(line) || Utils.TcCmdCheck.IsMatch(line) || Utils.EmptyMessageCheck.IsMatch(line))
					continue;
				line = ConversationScreen.MessageManager.CleanMessageContent(line);
				// Cleaning can leave nothing, and such lines are not shown; neither are fake
				// commands.
				if (line.Length > 0 && !Utils.FakeCmdCheck.IsMatch(line))
					yield return bare(line);
			}
		}

		static IntroScreen.IntroScreen startIntro()
		{
			TestHost.Fresh();
			TestHost.Step(2);
			IntroScreen.IntroScreen intro = null;
			TestHost.Game.ScreenManager.ForEachScreen(s => intro ??= s as IntroScreen.IntroScreen);
			Assert.NotNull(intro);
			return intro;
		}

		[Fact]
		public void PlaysBothPartsInOrderThenTheTitle()
		{
			var intro = startIntro();
			var seen = new List<object>();
			var lines = new List<string>();
			// The 3000 frames of 100 ms bound the loop, so a stalled intro fails the assertions
			// instead of hanging the run.
			for (int i = 0; i < 3000 && (short)TestHost.Field<object>(intro, "idx") < 2; i++)
			{
				TestHost.Step(1, 100);
				var messages = TestHost.Field<object>(intro, "messages");
				if (messages == null)
					continue;
				foreach (var m in (IList<GameElement>)TestHost.Field<object>(messages, "children"))
					if (m is IntroScreen.IntroMessage && !seen.Contains(m))
					{
						seen.Add(m);
						lines.Add(bare(((TextMessage)TestHost.Field<object>(m, "messageType")).Text));
					}
			}
			Assert.Equal(partLines(1).Concat(partLines(2)), lines);
			Assert.Equal((short)2, (short)TestHost.Field<object>(intro, "idx"));
		}

		[Fact]
		public void FirstTapShowsTheHintSecondSkipsThenATapOpensTheConversation()
		{
			var intro = startIntro();
			var middle = TestHost.Game.Viewport.Center.ToVector2();
			TestHost.Tap(middle);
			TestHost.Step(30);
			Assert.Equal((short)0, (short)TestHost.Field<object>(intro, "idx"));
			// A first tap only fades in the skip hint, so idx is still 0.
			Assert.True(((GameElement)TestHost.Field<object>(intro, "skip")).Alpha > 0);

			TestHost.Tap(middle);
			TestHost.Step(2);
			Assert.True((short)TestHost.Field<object>(intro, "idx") >= 2);

			// The conversation loads on a worker thread, in real time.
			for (int i = 0; i < 1500 && !(bool)TestHost.Field<object>(intro, "canSkipToNext"); i++)
			{
				TestHost.Step(1, 20);
				// Sleeping gives the worker thread real time to load while frames are stepped.
				System.Threading.Thread.Sleep(20);
			}
			TestHost.Step(70);
			TestHost.Tap(middle);
			TestHost.Step(80);
			var screens = new List<Screen>();
			TestHost.Game.ScreenManager.ForEachScreen(s => screens.Add(s));
			Assert.Contains(screens, s => s is ConversationScreen.ConversationScreen);
			Assert.DoesNotContain(intro, screens);
		}
	}
}
