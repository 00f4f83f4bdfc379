using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace EMMA.ConversationScreen
{
	/// <summary>
	/// The conversation's story: gives each message the story's clock and stores it, shows Nour
	/// typing and her status, types Majd's own lines into the sender, stores the choices and the
	/// places reached, and saves, resumes, catches up a new language and rewinds to a place.
	/// </summary>
	internal class StoryManager : EMMA.StoryManager
	{
		private Database db;
		private ConversationScreen screen;
		private MessageManager messages;

		private DateTime clock;
		// The ink state and the clock from before the pending message was read: a save made while a
		// message is pending keeps these, so a resume reads that message again.
		private string stateBeforeNext;
		private DateTime clockBeforeNext;
		// The delay the pending message added; what of it has run is kept as the time elapsed.
		private double pendingDelay;
		private int consuming;
		// The pending message's own delay (typing or reading), after the waits before it.
		private double typingTime;
		private bool nextFromChoice;
		private bool typing;
		private bool inSender;
		private bool replaying;

		private string lastChoicePath;
		private int messagesSinceChoice;
		private int lastMessageID;

		public NourState NourState { get; private set; }
		public int MapLocation { get; private set; }

		protected override DateTime? time { get { return clock; } }

		public StoryManager(Game game, ConversationScreen screen) : base(game)
		{
			db = Database.GetDB();
			this.screen = screen;
			// Until Start reads it from the save, Nour's state is still in the store.
			NourState = NourState.InStore;
			// -1 is the start of the journey, the origin of the first path.
			MapLocation = -1;
			lastMessageID = -1;
		}

		private int location
		{
			get { return Story.variablesState["location"] as int? ?? MapLocation; }
		}

		#region Start & Save
		/// <summary>
		/// Resumes from the current save (ink state, Nour's state, clock and the pending message,
		/// whose delay the time already spent on it and, in real time, the time away shorten), or
		/// starts the story from its beginning.
		/// </summary>
		public void Start(MessageManager messages)
		{
			this.messages = messages;
			Save? current = db.GetCurrentSave();
			nextMessage = null;
			timeBeforeNextMessage = 0;
			if (current != null)
			{
				Story.state.LoadJson(current.Value.InkSave);
				NourState = current.Value.NourState;
				clock = current.Value.Time;
				lastChoicePath = current.Value.LastChoicePath;
				messagesSinceChoice = current.Value.PostChoiceMessageNumber;
				lastMessageID = current.Value.LastMessageID;
				MapLocation = location;
			}
			else
			{
				NourState = NourState.Online;
				clock = db.GetCurrentDate();
				save(false, false, false);
				checkLocation();
			}
			base.Start();

			if (current != null && consumeNextMessage(messagesSinceChoice == 0 && lastChoicePath != null))
			{
				timeBeforeNextMessage -= current.Value.TimeElapsed;
				if (Configuration.Time == Configuration.SpeedType.Normal && current.Value.PausedAt > 0)
					timeBeforeNextMessage -= Utils.Time - current.Value.PausedAt;
			}
		}

		/// <summary>
		/// Overwrites the current save, or adds a checkpoint when isNew.
		/// </summary>
		public void Save(bool pause, bool isNew)
		{
			save(pause, isNew, nextMessage != null);
		}

		private void save(bool pause, bool isNew, bool pending)
		{
			db.Save(new EMMA.Save
			{
				InkSave = pending ? stateBeforeNext : Story.state.ToJson(),
				NourState = NourState,
				Time = pending ? clockBeforeNext : clock,
				PausedAt = pause ? Utils.Time : 0,
				TimeElapsed = pending ? (long)(pendingDelay - timeBeforeNextMessage) : 0,
				LastChoicePath = lastChoicePath,
				PostChoiceMessageNumber = messagesSinceChoice,
				LastMessageID = lastMessageID
			}, isNew);
		}

		/// <summary>
		/// The pending message and the milliseconds until it is due, or null when none is pending;
		/// only Nour's messages are notified, a FAKE is none.
		/// </summary>
		public Notification? GetNextNotification()
		{
			if (nextMessage == null || Utils.WhatDirIsThis(nextMessage) == Message.Direction.Out || Utils.FakeCmdCheck.IsMatch(nextMessage))
				return null;
			return new Notification { Content = MessageManager.CleanMessageContent(nextMessage), Time = (long)timeBeforeNextMessage };
		}
		#endregion

		#region Story
		protected override Message AddMessage(IMessageManager messages, int id = 0, int y = 0)
		{
			storeMessage();

			Message message = base.AddMessage(messages, lastMessageID, y);
			if (lastDirection == Message.Direction.In)
			{
				this.messages?.TickMessages();
			}
			else if (message != null)
			{
				// Sent messages show as read once loaded; Nour reads them when she answers.
				Utils.UnTickMessage(message);
			}

			save(false, false, false);
			checkLocation();

			return message;
		}

		/// <summary>
		/// Stores the pending message under the clock's day and time; Nour's sets her back Online.
		/// </summary>
		private void storeMessage()
		{
			lastMessageID = db.AddMessage(nextMessage, Utils.DayID(clock), Utils.TimeString(clock));
			messagesSinceChoice++;
			if (Utils.WhatDirIsThis(nextMessage) == Message.Direction.In)
				NourState = NourState.Online;
		}

		/// <summary>
		/// A new place: the path to it, a checkpoint save and the map button's glow.
		/// </summary>
		private void checkLocation()
		{
			int newLocation = location;
			if (newLocation != MapLocation)
			{
				db.AddPath(newLocation, MapLocation);
				MapLocation = newLocation;
				save(false, true, false);
				if (!replaying)
					screen.NewLocation();
			}
		}

		protected override bool consumeNextMessage(bool isFromChoice = false)
		{
			double before = timeBeforeNextMessage;
			if (consuming == 0)
			{
				stateBeforeNext = Story.state.ToJson();
				clockBeforeNext = clock;
				typing = false;
				inSender = false;
			}

			consuming++;
			bool consumed = base.consumeNextMessage(isFromChoice);
			consuming--;

			if (consuming == 0)
				pendingDelay = timeBeforeNextMessage - before;
			return consumed;
		}

		protected override void updateRunningWhenNextMessage(GameTime gameTime, IMessageManager messages)
		{
			bool isFake = Utils.FakeCmdCheck.IsMatch(nextMessage);
			bool isMajd = Utils.WhatDirIsThis(nextMessage) == Message.Direction.Out;

			// Majd's own line is typed into the sender once due, and waits there for SendMajdMessage.
			if (isMajd && !nextFromChoice && !isFake)
			{
				timeBeforeNextMessage -= gameTime.ElapsedGameTime.TotalMilliseconds;
				if (timeBeforeNextMessage <= 0 && !inSender)
				{
					inSender = true;
					screen.SetTextInSender(MessageManager.CleanMessageContent(nextMessage));
				}
				return;
			}

			// Once the waits before it are over, Nour is typing; the typebox scrolls to the bottom, so
			// not while the player reads older messages.
			if (!typing && !isMajd && timeBeforeNextMessage <= typingTime && this.messages.IsFullScrolled)
			{
				typing = true;
				this.messages.AddTypebox();
			}

			base.updateRunningWhenNextMessage(gameTime, messages);
		}

		protected override double onWaitCmd(double timeBeforeNextMessage, Match match)
		{
			double wait = base.onWaitCmd(timeBeforeNextMessage, match);
			clock = clock.AddMilliseconds(wait);

			// BUSY/OCCUPEE or AWAY/ABSENTE: Nour's status for the wait, until her next message.
			if (match.Groups[4].Success)
			{
				NourState = match.Groups[4].Value == "AWAY" || match.Groups[4].Value == "ABSENTE" ? NourState.Away : NourState.Busy;
				if (!replaying)
					messages?.AddStatusSeparator(NourState);
			}
			return wait;
		}

		/// <summary>
		/// TIME hh:mm sets the clock; a time earlier than the clock is on the next day.
		/// </summary>
		protected override void onTimeCodeCmd(Match match)
		{
			DateTime newTime = clock.Date.AddHours(int.Parse(match.Groups[2].Value)).AddMinutes(int.Parse(match.Groups[3].Value));
			clock = newTime < clock ? newTime.AddDays(1) : newTime;
		}

		protected override double onMessageCmd(bool isFromChoice)
		{
			nextFromChoice = isFromChoice;
			typingTime = base.onMessageCmd(isFromChoice);
			clock = clock.AddMilliseconds(typingTime);
			return typingTime;
		}
		#endregion

		#region Interaction
		/// <summary>
		/// Stores the player's choice under its path, then goes on as EMMA.StoryManager.Choose.
		/// </summary>
		public void Choose(int choiceIndex, bool fromPlayer)
		{
			lastChoicePath = Story.currentChoices[choiceIndex].pathStringOnChoice;
			if (fromPlayer)
				db.AddChoice(choiceIndex, lastChoicePath);
			messagesSinceChoice = 0;

			base.Choose(choiceIndex);
			if (fromPlayer)
				Save(false, false);
		}

		/// <summary>
		/// Sends Majd's line waiting in the sender as his message; the story goes on.
		/// </summary>
		public void SendMajdMessage(IMessageManager messages, ConversationScreen screen)
		{
			if (!inSender)
				return;
			timeBeforeNextMessage = 0;
			base.updateRunningWhenNextMessage(new GameTime(), messages);
		}

		/// <summary>
		/// Replays the story (just loaded in the new language) from its beginning along the stored
		/// choices up to the point reached before, storing its messages and its places' checkpoints.
		/// </summary>
		public void CatchUpLanguage()
		{
			IDictionary<string, Tuple<int, int>> choices = db.AllChoices();
			string reachedPath = lastChoicePath;
			int reachedN = messagesSinceChoice;

			clock = db.GetCurrentDate();
			lastChoicePath = null;
			messagesSinceChoice = 0;
			lastMessageID = -1;
			nextMessage = null;
			NourState = NourState.Online;
			MapLocation = -1;
			replaying = true;
			save(false, false, false);
			checkLocation();

			while (lastChoicePath != reachedPath || messagesSinceChoice < reachedN)
			{
				if (nextMessage != null)
				{
					if (!Utils.FakeCmdCheck.IsMatch(nextMessage))
					{
						storeMessage();
						checkLocation();
					}
					nextMessage = null;
				}
				else if (!consumeNextMessage(false))
				{
					int i = Story.currentChoices.FindIndex(_c => choices.ContainsKey(_c.pathStringOnChoice));
					if (i < 0)
						break;
					Choose(i, false);
				}
			}
			replaying = false;

			Save(false, false);
			nextMessage = null;
		}

		/// <summary>
		/// Rewinds to a place's checkpoint: it becomes the current save, and the saves, messages,
		/// choices and paths that came after it are dropped. The new screen then starts from it.
		/// </summary>
		public void RestartFromPoint(int location, EMMA.Save save)
		{
			db.Save(save);
			db.CleanSavesAfter(save.Time, Configuration.CurrentLanguage);
			db.CleanMessagesAfter(save.LastMessageID);
			db.CleanChoicesAfter(save.LastChoicePath);
			db.CleanPathsAfter(location);
		}
		#endregion
	}
}
