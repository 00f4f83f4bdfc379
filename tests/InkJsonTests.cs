/*
 * Runs a small compiled ink story in the base StoryManager. One test checks that playing to the
 * first choice unlocks achievement_4 but not achievement_2. Another checks that choosing the first
 * answer and playing on unlocks achievement_2 and reaches the end. A third checks that Constants
 * returns every French string of constants-fr.json unchanged. play resets the stubbed achievements
 * and the message manager only when it starts a new story, and the static fields are shared across
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Gms.Games;
using Microsoft.Xna.Framework;
using Xunit;

namespace EMMA.Tests
{
	public class InkJsonTests
	{
		// Compiled with `inkjs-compiler.js -c` (visits of every knot counted) from:
		// VAR rencontre_yara_1 = 0 / Nour = Hi. / -> athenes_201 / == athenes_201 == / Nour = In Athens. /
		// Nour = Still here. / * [Yes] Yes, I met Yara. (~ rencontre_yara_1 = 1, Nour = Great., Nour = Bye.) / * [No] No. / - -> END
		const string smallStory = @"{""inkVersion"":21,""root"":[[""^Nour = Hi."",""\n"",{""->"":""athenes_201""},[""done"",{""#f"":5,""#n"":""g-0""}],null],""done"",{""athenes_201"":[[""^Nour = In Athens."",""\n"",""^Nour = Still here."",""\n"",""ev"",""str"",""^Yes"",""/str"",""/ev"",{""*"":"".^.c-0"",""flg"":20},""ev"",""str"",""^No"",""/str"",""/ev"",{""*"":"".^.c-1"",""flg"":20},{""c-0"":[""^ Yes, I met Yara."",""\n"",""ev"",1,""/ev"",{""VAR="":""rencontre_yara_1"",""re"":true},""^Nour = Great."",""\n"",""^Nour = Bye."",""\n"",{""->"":"".^.^.g-0""},{""#f"":5}],""c-1"":[""^ No."",""\n"",{""->"":"".^.^.g-0""},{""#f"":5}],""g-0"":[""end"",{""#f"":5}]}],{""#f"":1}],""global decl"":[""ev"",0,{""VAR="":""rencontre_yara_1""},""/ev"",""end"",null],""#f"":1}],""listDefs"":{}}";

		/// <summary>
		/// Replaced on each fresh play; continuing a story reuses it.
		/// </summary>
		static IntroScreen.MessageManager messages;
		static readonly IntroScreen.FakeFooter footer = new IntroScreen.FakeFooter();

		/// <summary>The small story in the base StoryManager, played (1 s a frame) until it waits for a choice or ends.</summary>
		static StoryManager play(StoryManager story = null)
		{
			if (story == null)
			{
				// GamesClass.Achievements is static, so unlocks left by other tests are cleared
				// first.
				GamesClass.Achievements.Unlocked.Clear();
				messages = new IntroScreen.MessageManager(TestHost.Game, DateTime.Now);
				messages.Initialize();
				story = new StoryManager(TestHost.Game);
				story.LoadContent(smallStory);
				story.Start();
			}
			// At most 100 one-second frames, stopping when the story leaves Running or reaches its
			// end.
			for (int i = 0; i < 100 && story.State == StoryState.Running && !story.ReachedTheEnd(); i++)
				story.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)), messages, footer);
			return story;
		}

		[Fact]
		public void ConstantsGiveEveryFrenchTextAsWritten()
		{
			string language = Configuration.CurrentLanguage;
			Configuration.CurrentLanguage = "fr";
			// The finally block restores the language, because Configuration is shared by the
			// other tests.
			try
			{
				using var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content/constants/constants-fr.json")));
				var texts = json.RootElement.EnumerateObject().Where(p => p.Value.ValueKind == JsonValueKind.String).ToList();
				// Requires at least one text with a quote, a newline and a non-ASCII character, so
				// these cases are really compared below.
				Assert.Contains(texts, p => p.Value.GetString().Contains('"') && p.Value.GetString().Contains('\n') && p.Value.GetString().Any(c => c > 127));
				// options-vibration and options-rating are skipped only when the font size is
				// Large.
				foreach (var text in texts.Where(p => p.Name != "options-vibration" && p.Name != "options-rating" || Configuration.FontSize != Configuration.FontSizes.Large))
					Assert.Equal(text.Value.GetString().Replace("\n", Environment.NewLine), Constants.Get(text.Name));
			}
			finally
			{
				Configuration.CurrentLanguage = language;
			}
		}

		[Fact]
		public void VisitingAnAchievementKnotUnlocksIt()
		{
			var story = play();

			Assert.Equal(StoryState.Waiting, story.State);
			Assert.Contains("achievement_4", GamesClass.Achievements.Unlocked);
			Assert.DoesNotContain("achievement_2", GamesClass.Achievements.Unlocked);
		}

		[Fact]
		public void PeekingAChoiceKeepsTheStoryAndItsVariableCountsAsInt()
		{
			var story = play();

			Assert.Equal("Yes, I met Yara.", story.GetChoiceText(0).Trim());
			Assert.Equal(2, story.Story.currentChoices.Count);
			// Assert.Equal compares the int 0 with the boxed value, so it passes only if the
			// variable is stored as an int.
			Assert.Equal(0, story.Story.variablesState["rencontre_yara_1"]);

			story.Choose(0);
			// Passing the story in continues it without resetting the achievements or messages.
			Assert.True(play(story).ReachedTheEnd());
			// Unlocked through variablesState["rencontre_yara_1"].Equals(1).
			Assert.Contains("achievement_2", GamesClass.Achievements.Unlocked);
		}
	}
}
