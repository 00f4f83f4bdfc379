using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;
using EMMA.ConversationScreen;

namespace EMMA.Tests
{
	/// <summary>
	/// The conversation's history (MessageManager, DayOfMessages): 13 messages stored on 0304 (old 10
	/// joins old 9, two minutes apart), then tests/data/story.json resumed until Nour is busy (Hello?
	/// on the same day).
	/// </summary>
	public class HistoryTests
	{
		static string story([CallerFilePath] string source = "") => File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "data", "story.json"));

		static void drag(Vector2 from, float dy)
		{
			AndroidPlatform.Touch(TouchLocationState.Pressed, from);
			TestHost.Step();
			for (int i = 1; i <= 4; i++)
			{
				AndroidPlatform.Touch(TouchLocationState.Moved, from + new Vector2(0, dy * i / 4));
				TestHost.Step(1, 100);
			}
			AndroidPlatform.Touch(TouchLocationState.Released, from + new Vector2(0, dy));
			TestHost.Step(10);
		}

		[Fact]
		public void DayHeaderFoldsAndOpensItsDayAndScrollingLoadsOlderThenNewerMessages()
		{
			TestHost.Fresh();
			for (int i = 0; i < 13; i++)
				Database.GetDB().AddMessage("Nour = old " + i, "0304", Utils.TimeString(new DateTime(2016, 3, 4, 10, 0, 0).AddMinutes(i == 10 ? 92 : i * 10)));
			var screen = TestHost.Conversation(story(), true);
			for (int i = 0; i < 1000 && screen.Story.NourState != NourState.Busy; i++)
				TestHost.Step(1, 500);
			var messages = TestHost.Field<MessageManager>(screen, "messages");
			var day = TestHost.Field<IDictionary<string, DayOfMessages>>(messages, "byDay")["0304"];
			// 14 messages stored (old 0-12, Hello?): the newest are loaded, MaxLoaded (11) at most.
			Func<(int, int, int)> loaded = () => (((Message)day.FirstMessage).Id, ((Message)day.LastMessage).Id, day.N);
			Assert.Equal((3, 13, 11), loaded());

			// Dragged down to the top, the older ones load one a frame and the newest are dropped.
			var top = messages.Viewport.Center.ToVector2() - new Vector2(0, messages.Viewport.Height / 4);
			for (int i = 0; i < 10 && ((Message)day.FirstMessage).Id > 0; i++)
				drag(top, messages.Viewport.Height / 2);
			Assert.Equal((0, 10, 11), loaded());
			// Dragged back up, the newer ones load again; a short drag down then pins the header in view.
			for (int i = 0; i < 10 && ((Message)day.LastMessage).Id < 13; i++)
				drag(top + new Vector2(0, messages.Viewport.Height / 2), -messages.Viewport.Height / 2);
			Assert.Equal((3, 13, 11), loaded());
			drag(top, messages.Viewport.Height / 4);
			int open = day.Bounds.Height;

			// A tap on the header folds the day; a second one opens it with its newest messages, as tall
			// as before (dropping messages at either end took their own margins).
			TestHost.Tap(day.Day.Bounds.Center.ToVector2());
			TestHost.Step(150);
			Assert.Equal((0, day.Day.Bounds.Height), (day.N, day.Bounds.Height));
			TestHost.Tap(day.Day.Bounds.Center.ToVector2());
			TestHost.Step(150);
			Assert.Equal((3, 13, 11, open), (((Message)day.FirstMessage).Id, ((Message)day.LastMessage).Id, day.N, day.Bounds.Height));
		}

		[Fact]
		public void FoldingAndOpeningTheDayLeavesMajdsLineWaitingInTheSender()
		{
			var screen = TestHost.Conversation(story());
			var sender = TestHost.Field<TextMessageToSend>(screen, "sender");
			for (int i = 0; i < 1000 && !sender.HasText; i++)
			{
				if (screen.Story.State == StoryState.Waiting && screen.Story.Story.currentChoices.Count > 0)
					TestHost.Game.Choose();
				TestHost.Step(1, 500);
			}
			var messages = TestHost.Field<MessageManager>(screen, "messages");
			var day = TestHost.Field<IDictionary<string, DayOfMessages>>(messages, "byDay")["0304"];

			TestHost.Tap(day.Day.Bounds.Center.ToVector2());
			TestHost.Step(150);
			Assert.Equal(0, day.N);
			TestHost.Tap(day.Day.Bounds.Center.ToVector2());
			TestHost.Step(150);
			Assert.Equal(3, day.N);
			// "Good night" still waits to be sent, and a tap sends it.
			Assert.True(sender.HasText);
			TestHost.Tap(sender.Bounds.Center.ToVector2());
			TestHost.Step(20, 100);
			Assert.Equal("Majd = Good night", Database.GetDB().GetMessagesForDay("0304")[3]["Content"]);
		}
	}
}
