/*
 * Plays stories on the conversation screen and checks what the StoryManager stores and shows. open
 * builds a screen on the test story or on the project's story, with fresh saves unless resume
 * reuses the saves the previous screen left. play steps 500 ms frames, taking the first choice
 * when one waits and tapping the send box when it holds text, until a condition holds or 4000
 * frames pass. Most assertions read each message's Content for a day ID through contents, and
 * private fields through F. Tests that change Configuration restore it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Xunit;
using Conversation = EMMA.ConversationScreen.ConversationScreen;

namespace EMMA.Tests
{
	/// <summary>
	/// The conversation's StoryManager through the screen, on tests/data/story.ink (TIME 23:50, Hello?,
	/// a FAKE, WAIT 2m BUSY, Back., choice Yes/No, Majd's own "Good night", TIME 00:10, location 2,
	/// Arrived.) or on the project's prototype story.
	/// </summary>
	public class StoryTests
	{
		/// <summary>
		/// Shorthand for reading a private field of a conversation screen by reflection.
		/// </summary>
		static T F<T>(Conversation screen, string name) => TestHost.Field<T>(screen, name);

		/// <summary>
		/// CallerFilePath fills source with this file's path, so story.json is read from the data
		/// folder next to it.
		/// </summary>
		static string testStory([CallerFilePath] string source = "") => File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "data", "story.json"));

		/// <summary>tests/data/emojis.ink: "word word word yes😊ok", then twelve emoji choices.</summary>
		static string emojiStory([CallerFilePath] string source = "") => File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "data", "emojis.json"));

		/// <summary>A conversation screen as the game adds it; with fresh saves unless resume.</summary>
		static Conversation open(bool testStory, bool resume = false) => TestHost.Conversation(testStory ? StoryTests.testStory() : null, resume);

		/// <summary>Plays as a player: chooses the first choice, sends Majd's lines with a tap.</summary>
		static void play(Conversation screen, Func<bool> until)
		{
			for (int i = 0; i < 4000 && !until(); i++)
			{
				// A choice is taken only while the story waits and has choices; otherwise a line
				// waiting in the sender is sent by tapping its center.
				if (screen.Story.State == StoryState.Waiting && screen.Story.Story.currentChoices.Count > 0)
					TestHost.Game.Choose();
				else if (F<ConversationScreen.TextMessageToSend>(screen, "sender").HasText)
					TestHost.Tap(F<ConversationScreen.TextMessageToSend>(screen, "sender").Bounds.Center.ToVector2());
				TestHost.Step(1, 500);
			}
			// Fails when 4000 frames of 500 ms pass without the condition holding.
			Assert.True(until());
		}

		static string[] contents(string day) => Database.GetDB().GetMessagesForDay(day).Select(m => m["Content"]).ToArray();

		[Fact]
		public void PlayedStoryLeavesMessagesDaysTimesDirectionsAndPathInTheDatabase()
		{
			var screen = open(true);
			play(screen, () => screen.Story.ReachedTheEnd());

			var db = Database.GetDB();
			// The test story runs from 23:50 to past midnight, so its messages fall on two days.
			Assert.Equal(new[] { "0304", "0305" }, db.GetDates().Select(Utils.DayID));
			Assert.Equal(new[] { "Nour = Hello?", "Nour = Back.", "Majd = Yes.", "Majd = Good night" }, contents("0304"));
			Assert.Equal(new[] { "Nour = Arrived." }, contents("0305"));
			var times = db.GetMessagesForDay("0304").Select(m => m["Time"]).ToArray();
			// Messages carry story time, not real time: the second comes 2 minutes after the first
			// because of the WAIT.
			Assert.Equal(Utils.TimeString(new DateTime(2016, 3, 4, 23, 50, 0)), times[0]);
			Assert.Equal(Utils.TimeString(new DateTime(2016, 3, 4, 23, 52, 0)), times[1]);
			Assert.Equal(Utils.TimeString(new DateTime(2016, 3, 5, 0, 10, 0)), db.GetMessagesForDay("0305")[0]["Time"]);
			// The choice taken at path 0.c-0 is stored as (0, 0).
			Assert.Equal(Tuple.Create(0, 0), db.AllChoices()["0.c-0"]);
			// The path goes from the start, -1, to location 1, then on to 2, which the story sets.
			Assert.Equal(new[] { Tuple.Create(-1, 1), Tuple.Create(1, 2) }, db.GetPaths());
		}

		[Fact]
		public void GameSavedInTheBackgroundResumesWithTheSameMessagesStateAndPendingMessage()
		{
			var screen = open(true);
			play(screen, () => screen.Story.NourState == NourState.Busy);
			TestHost.Game.ToBackground();
			// The pending message's time is kept to bound the time of the resumed one.
			var pending = screen.Story.GetNextNotification().Value;
			string state = screen.Story.Story.state.ToJson();

			var again = open(true, true);
			Assert.NotSame(screen.Story, again.Story);
			Assert.Equal(NourState.Busy, again.Story.NourState);
			Assert.Equal(state, again.Story.Story.state.ToJson());
			Assert.Equal("Back.", again.Story.GetNextNotification().Value.Content);
			// After resuming, the next message is due no later than it was at the save, and not
			// before time 0.
			Assert.InRange(again.Story.GetNextNotification().Value.Time, 0, pending.Time);
			// Only the first message is stored, because the pending one is not written before it
			// is shown.
			Assert.Equal(new[] { "Nour = Hello?" }, contents("0304"));
		}

		[Fact]
		public void LanguageSwitchKeepsTheMessagesAndTheChoicePoint()
		{
			Configuration.CurrentLanguage = "fr";
			var screen = open(false);
			play(screen, () => screen.Story.State == StoryState.Waiting && screen.Story.Story.currentChoices.Count == 3);
			// Counts the stored messages over all days, so they can be compared after the switch.
			int count = Database.GetDB().GetDates().Sum(d => contents(Utils.DayID(d)).Length);
			var status = screen.Story.NourState;
			try
			{
				TestHost.Game.ChangeLanguage("en");
				// After the switch, the story replays to the same choice point with the same
				// count, status and choice paths, and the newest message is now in English.
				play(screen, () => screen.Story.State == StoryState.Waiting);
				Assert.Equal(count, Database.GetDB().GetDates().Sum(d => contents(Utils.DayID(d)).Length));
				Assert.Equal(status, screen.Story.NourState);
				Assert.Equal(new[] { "athenes_201.0.c-0", "athenes_201.0.c-1", "athenes_201.0.c-2" }, screen.Story.Story.currentChoices.Select(c => c.pathStringOnChoice));
				Assert.StartsWith("Nour = How are things", contents(Utils.DayID(Database.GetDB().GetCurrentDate())).Last());
			}
			finally
			{
				Configuration.CurrentLanguage = "fr";
				// Restores French both in memory and in the stored settings.
				Database.GetDB().SetConfiguration("current-language", "fr");
			}
		}

		[Fact]
		public void RestartFromAPlaceLeavesNothingFromAfterItsCheckpoint()
		{
			var screen = open(false);
			play(screen, () => screen.Story.MapLocation == 3);
			var db = Database.GetDB();
			// The first save made at location 2, read before the restart, holds its last message
			// ID and its last choice path.
			var checkpoint = db.GetFirstSaveAtLocation(2).Value;

			TestHost.Game.RestartFrom(2);
			TestHost.Step(2);

			Assert.Equal(2, TestHost.Game.ConversationScreen.Story.MapLocation);
			// No message with an ID above the checkpoint's last one survives the restart.
			Assert.Equal(checkpoint.LastMessageID, db.GetDates().SelectMany(d => db.GetMessagesForDay(Utils.DayID(d))).Max(m => int.Parse(m["ID"])));
			// The choice with the highest Item1 must be the checkpoint's last choice.
			Assert.Equal(checkpoint.LastChoicePath, db.AllChoices().OrderBy(c => c.Value.Item1).Last().Key);
			// Saves made at location 3 are removed.
			Assert.Null(db.GetFirstSaveAtLocation(3));
			Assert.Equal(new[] { Tuple.Create(-1, 1), Tuple.Create(1, 2) }, db.GetPaths());
		}

		[Fact]
		public void QuickTimeSkipsTheWaitButTheClockAndStatusFollowIt()
		{
			var screen = open(true);
			Configuration.Time = Configuration.SpeedType.Quick;
			try
			{
				play(screen, () => screen.Story.NourState == NourState.Busy);
				// 40 steps of 500 ms add up to 20 seconds, far less than the 2-minute wait, so
				// Back. arrives only because Quick time skips the wait.
				TestHost.Step(40, 500);
				Assert.Equal(new[] { "Nour = Hello?", "Nour = Back." }, contents("0304"));
				// The stored time still follows the story clock, 2 minutes after the first
				// message.
				Assert.Equal(Utils.TimeString(new DateTime(2016, 3, 4, 23, 52, 0)), Database.GetDB().GetMessagesForDay("0304")[1]["Time"]);
				Assert.Equal(NourState.Online, screen.Story.NourState);
			}
			finally
			{
				Configuration.Time = Configuration.SpeedType.Normal;
			}
		}

		[Fact]
		public void AnEmojiWrappedToTheNextLineWithItsWordIsDrawnOnThatLine()
		{
			var screen = TestHost.Conversation(emojiStory());
			play(screen, () => screen.Story.State == StoryState.Waiting);
			var text = TestHost.Field<ConversationScreen.TextMessage>(TestHost.LastMessage(screen), "messageType");
			var emoji = TestHost.Field<System.Collections.Generic.IList<ConversationScreen.Emoji>>(text, "emojis").Single();
			var font = TestHost.Field<Microsoft.Xna.Framework.Graphics.SpriteFont>(text, "font");
			// A line's height is the height of a space in the message font times the message's
			// scale.
			int lineHeight = (int)(font.MeasureString(" ").Y * TestHost.Field<float>(text, "scale"));

			// "yes😊ok" does not fit after "word word word": the emoji is drawn on the second line,
			// over its placeholder.
			Assert.Equal("word word word\nyes", text.Text.Substring(0, emoji.CharPosition));
			// Dividing the emoji's Y by the line height gives its line index, and 1 is the second
			// line.
			Assert.Equal(1, emoji.Location.Y / lineHeight);
		}

		[Fact]
		public void TwelveEmojiChoicesAreLaidOutInRowsThatDoNotOverlap()
		{
			var screen = TestHost.Conversation(emojiStory());
			play(screen, () => screen.Story.State == StoryState.Waiting);
			var pane = TestHost.Field<GameElementContainer>(F<object>(screen, "footer"), "emojiChoices");
			var choices = Enumerable.Range(0, 12).Select(i => pane.Get(i).Bounds).ToArray();

			// There are exactly twelve children, so index 12 returns null.
			Assert.Null(pane.Get(12));
			Assert.All(choices, c => Assert.True(pane.Bounds.Contains(c), c + " out of " + pane.Bounds));
			// Each choice intersects only itself, so no two choices overlap.
			Assert.All(choices, c => Assert.Single(choices, d => d.Intersects(c)));
		}

		[Fact]
		public void TypingIndicatorLoopsBackToItsFirstFrame()
		{
			var screen = open(true);
			var typebox = TestHost.Field<ConversationScreen.Typebox>(F<object>(screen, "messages"), "typebox");
			var animation = TestHost.Field<AnimatedPictureGameElement>(TestHost.Field<object>(typebox, "messageType"), "typeboxAnimation");
			// Steps until the typing box is active, for at most 2000 frames.
			for (int i = 0; i < 2000 && !typebox.Active; i++)
				TestHost.Step();
			// The loop's 24 frames, 33 ms each, then its first frame again.
			for (int i = 0; i < 200 && TestHost.Field<int>(animation, "currentFrame") != 23; i++)
				TestHost.Step();
			// Steps past frame 23; the frame after it must be 0, with the source rectangle set
			// back to frames[0].
			for (int i = 0; i < 10 && TestHost.Field<int>(animation, "currentFrame") == 23; i++)
				TestHost.Step();
			Assert.True(typebox.Active);
			Assert.Equal(0, TestHost.Field<int>(animation, "currentFrame"));
			Assert.Equal(TestHost.Field<Rectangle[]>(animation, "frames")[0], TestHost.Field<Rectangle>(animation, "source"));
		}

		[Fact]
		public void ReplyPendingAtTheSaveIsResumedAsMajdsReply()
		{
			var screen = open(true);
			play(screen, () => screen.Story.State == StoryState.Waiting);
			// A choice taken just before the game goes to the background leaves a reply waiting at
			// the save.
			TestHost.Game.Choose();
			TestHost.Game.ToBackground();
			Assert.Null(screen.Story.GetNextNotification()); // Majd's own reply is not notified

			var again = open(true, true);
			// Resuming must send that reply, which brings the day to four messages in order.
			play(again, () => contents("0304").Length == 4);
			Assert.Equal(new[] { "Nour = Hello?", "Nour = Back.", "Majd = Yes.", "Majd = Good night" }, contents("0304"));
		}
	}
}
