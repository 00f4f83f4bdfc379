using System;
using Microsoft.Xna.Framework;
using System.Text.RegularExpressions;
using Ink.Runtime;

namespace EMMA
{
	internal class StoryManager : GameComponent
	{
		// The Model
		private Database db;
		/// <summary>
		/// Total cleaned characters of every message shown so far, grown by addToCharCount.
		/// </summary>
		protected int charCount;
		protected string nextMessage;
		protected double timeBeforeNextMessage;
		protected ConversationScreen.Message.Direction lastDirection;
		/// <summary>
		/// Music id to switch to once the pending message is due; -1 stops and -2 evolves, as set
		/// by onMusicCmd.
		/// </summary>
		protected int? nextMusic;

		/// <summary>
		/// Set by a wait command and cleared as soon as a message is actually added.
		/// </summary>
		protected bool isInWait;

		public Story Story { get; internal set; }
		/// <summary>
		/// Timestamp passed with each added message; null here, subclasses may supply one.
		/// </summary>
		protected virtual DateTime? time { get { return null; } }
		public StoryState State { get; protected set; }

		#region Initialization
		public StoryManager(Game game) : base(game)
		{
			db = Database.GetDB();
			charCount = 0;
			nextMessage = null;
			timeBeforeNextMessage = 0;
			State = StoryState.NotLoaded;
			isInWait = false;
		}
    
		/// <summary>
		/// True only when the story cannot continue, nothing is pending and no choice is offered;
		/// also moves State to Done.
		/// </summary>
		public bool ReachedTheEnd()
		{
			// If the story has ended or the player cannot choose
			// send the debrief message
			if (!Story.canContinue && nextMessage == null && Story.currentChoices.Count <= 0)
			{
				State = StoryState.Done;
				return true;
			}
			return false;
		}
		#endregion

		#region Content Management
		/// <summary>
		/// Parses the compiled ink JSON; must run before Start, Update or any Story access.
		/// </summary>
		public virtual void LoadContent(string rawStory)
		{
			Story = new Story(rawStory);

			State = StoryState.Loaded;
		}
		#endregion

		public virtual void Start()
		{
			State = StoryState.Running;
		}

		#region Story
		/**
		 * Add the next message to the given story line
		 */
		protected virtual ConversationScreen.Message AddMessage(ConversationScreen.IMessageManager messages, int id = 0, int y = 0)
		{
			// The null check below suggests Add may return no message, so later steps must cope
			// with that.
			ConversationScreen.Message message = messages.Add(id, nextMessage, time, y, true);
			// Counts the cleaned text, so markup stripped by CleanMessageContent never adds to
			// charCount.
			addToCharCount(ConversationScreen.MessageManager.CleanMessageContent(nextMessage).Length);
			// Determine the direction of this message
			lastDirection = Utils.WhatDirIsThis(nextMessage);

			// Compute the time before the NEXT message : the animation length plus a little pause to read
			timeBeforeNextMessage = (message?.AnimationTime ?? 0) + (message is ConversationScreen.PictureMessageReceived || message is ConversationScreen.PictureMessageSent ? 3000 : 0);

			// Picture messages get an extra 3000 ms on top of their animation time, so they stay
			// up longer.
			isInWait = false;

			return message;
		}

		protected virtual void addToCharCount(int n)
		{
			charCount += n;
		}
		#endregion

		#region Update & Draw
		/**
		 * Update each components
		 */
		public virtual void Update(GameTime gameTime, ConversationScreen.IMessageManager messages, ConversationScreen.IChoiceManager footer)
		{
			// Nothing advances while Loaded, Waiting or Done; Choose is what brings Waiting back
			// to Running.
			if (State == StoryState.Running)
				updateRunning(gameTime, messages, footer);
		}
    
		/// <summary>
		/// Priority: a pending message first, then continuing the story once the list is fully
		/// scrolled, then showing choices.
		/// </summary>
		protected virtual void updateRunning(GameTime gameTime, ConversationScreen.IMessageManager messages, ConversationScreen.IChoiceManager footer)
		{
			// If there is already a message to display
			// and the time before the next message is elaped
			if (nextMessage != null)
			{
				updateRunningWhenNextMessage(gameTime, messages);
			}
			else if (Story != null)
			{
				// If if the player has reached the last line of previous message
				if (Story.canContinue && messages.IsFullScrolled)
				{
					consumeNextMessage(false);
				}
				// Otherwise, if the player has choices
				else if (Story.currentChoices.Count > 0)
				{
					updateRunningWhenChoices(gameTime, messages, footer);
				}
			}
		}

		/// <summary>
		/// Counts down the delay in milliseconds; e.g. a 2400 ms delay at 16 ms frames takes 150
		/// frames.
		/// </summary>
		protected virtual void updateRunningWhenNextMessage(GameTime gameTime, ConversationScreen.IMessageManager messages)
		{
			timeBeforeNextMessage -= gameTime.ElapsedGameTime.TotalMilliseconds;
			if (timeBeforeNextMessage <= 0)
			{
				// Music changes right when the message it precedes appears, not when the command
				// was read.
				if (nextMusic != null)
				{
					(Game as TheGame).UpdateMusic(nextMusic.Value);
					nextMusic = null;
				}

				// Add the next message now
				if (!Utils.FakeCmdCheck.Match(ConversationScreen.MessageManager.CleanMessageContent(nextMessage)).Success)
					AddMessage(messages);
				else // Just clean
					messages.Clean();

				// The debrief message won't be sent now, so add the next message plz
				if (messages.IsFullScrolled)
					// Consume the next message and wait the user tu touch
					consumeNextMessage(false);
				else
					nextMessage = null;
			}
		}

		/// <summary>
		/// Once the delay runs out, choices are shown and State becomes Waiting, which halts
		/// updateRunning until Choose.
		/// </summary>
		protected void updateRunningWhenChoices(GameTime gameTime, ConversationScreen.IMessageManager messages, ConversationScreen.IChoiceManager footer)
		{
			timeBeforeNextMessage -= gameTime.ElapsedGameTime.TotalMilliseconds;
			if (timeBeforeNextMessage <= 0)
			{
				State = StoryState.Waiting;

				// Clear former choices
				if (footer.HasChoices)
					footer.EmptyAndClose();

				// Add the next message
				currentChoices = new string[Story.currentChoices.Count];
				// The cache for GetChoiceText is reset to empty strings, one per choice, so each
				// is fetched lazily.
				string[] choices = new string[Story.currentChoices.Count];
				for (int i = 0; i < Story.currentChoices.Count; i++)
				{
					currentChoices[i] = "";
					choices[i] = Story.currentChoices[i].text;
				}
				footer.AddChoices(choices);

				// Clear messages
				messages.Clean();

				// Open the footer now
				footer.Open();
			}
		}

		/// <summary>
		/// Returns true only when a real message is queued; commands and blank lines are handled
		/// and skipped by recursion.
		/// </summary>
		protected virtual bool consumeNextMessage(bool isFromChoice = false)
		{
			nextMessage = null;

			if (Story.canContinue)
			{
				// Achievement progess
				if (Story.state.VisitCountAtPathString("alep_FAE") > 0 && Story.state.VisitCountAtPathString("autriche_158") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 0);
				if (Story.state.VisitCountAtPathString("serbie_087") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 1);
				if (Story.state.VisitCountAtPathString("bulgarie_A") > 0 || Story.variablesState["rencontre_yara_1"]?.Equals(1) == true)
					TheGame.AchievementManager?.UnlockAchievement(Game, 2);
				if (Story.state.VisitCountAtPathString("bulgarie_A") > 0 && Story.variablesState["rencontre_yara_1"]?.Equals(1) == true)
					TheGame.AchievementManager?.UnlockAchievement(Game, 3);
				if (Story.state.VisitCountAtPathString("athenes_201") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 4);
				if (Story.state.VisitCountAtPathString("bulgarie_X") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 5);
				if (Story.state.VisitCountAtPathString("patras_226") > 0 || Story.state.VisitCountAtPathString("croatie_056") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 6);
				if (Story.state.VisitCountAtPathString("rustine_Tarek_208") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 7);
				if (Story.state.VisitCountAtPathString("little_syria_C") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 8);
				if (Story.state.VisitCountAtPathString("lecaire_018") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 9);
				if (Story.state.VisitCountAtPathString("hongrie_103") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 10);
				if (Story.state.VisitCountAtPathString("roya_003") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 11);
				if (Story.state.VisitCountAtPathString("idomeni_322_bis") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 12);
				if (Story.state.VisitCountAtPathString("zaatari_006") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 13);
				if (Story.state.VisitCountAtPathString("calais_045") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 14);
				if (Story.state.VisitCountAtPathString("alep_FDA") > 0 || Story.state.VisitCountAtPathString("alep_FDB") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 15);
				if (Story.state.VisitCountAtPathString("alep_J") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 16);
				if (Story.state.VisitCountAtPathString("orestiada_020") > 0 || Story.state.VisitCountAtPathString("orestiada_021") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 17);
				if (Story.state.VisitCountAtPathString("athenes_175") > 0)
					TheGame.AchievementManager?.UnlockAchievement(Game, 18);
				
				// Continue moves the ink state forward, so this runs only under canContinue.
				nextMessage = ConversationScreen.TextMessage.SanitizeText(Story.Continue());

				// Wait one or several seconds before displaying the message
				Match m = Utils.WaitCmdCheck.Match(nextMessage);
				if (m.Success)
				{
					// Group 2 holds the wait amount and group 3 the unit, as read by onWaitCmd.
					onWaitCmd(Convert.ToDouble(m.Groups[2].Value), m);
					// We just skip this message
					return consumeNextMessage(isFromChoice);
				}
				else
				{
					m = Utils.MusicCmdCheck.Match(nextMessage);
					if (m.Success)
					{
						// Choose the music for the next message
						// We just skip this message, choose a new music
						onMusicCmd(m);
						return consumeNextMessage(isFromChoice);
					}
					else
					{
						m = Utils.TcCmdCheck.Match(nextMessage);
						if (m.Success)
						{
							onTimeCodeCmd(m);
							return consumeNextMessage(isFromChoice);
						}
						else
						{
							// Skip empty messages
							if (Utils.EmptyMessageCheck.IsMatch(nextMessage))
								return consumeNextMessage(isFromChoice);
							
							onMessageCmd(isFromChoice);
							
							return true;
						}
					}
				}
			}

			// When the story cannot continue, 500 ms is added so the choice step waits half a
			// second more.
			timeBeforeNextMessage += 500;
			return false;
		}

		/// <summary>
		/// The parameter is cleaned, but the fake check reads the field, which is still uncleaned.
		/// </summary>
		protected virtual double computeTimeBeforeNextMessage(string nextMessage)
		{
			nextMessage = ConversationScreen.MessageManager.CleanMessageContent(nextMessage);
			
			Match m = Utils.FakeCmdCheck.Match(this.nextMessage);
			if (!m.Success)
			{
				// Integer division: 72 / Speed in ms per character, truncated, and it fails if
				// Speed is 0.
				double ttw = 72 / (int)Configuration.Speed;
				int maxCharacterToRead = 150;
				
				// First 150 characters at full rate, the rest at half rate, at least 75
				// characters' worth; e.g. ttw 24, 200 chars: 150*24 + 50*12 = 4200 ms.
				return Math.Max(Math.Min(nextMessage.Length, maxCharacterToRead) * ttw
						+ Math.Max(nextMessage.Length - maxCharacterToRead, 0) * (ttw/2),
						ttw * (maxCharacterToRead/2));
			}
			
			// A fake command's delay is its own number from group 2, used as is.
			return Double.Parse(m.Groups[2].Value);
		}

		protected virtual void onMusicCmd(Match match)
		{
			if (match.Groups[2].Value == Utils.MusicStopCmd)
				nextMusic = (int)MusicManager.OpCode.STOP;
			else if (match.Groups[2].Value == Utils.MusicEvolveCmd)
				nextMusic = (int)MusicManager.OpCode.EVOLVE;
			else
				nextMusic = int.Parse(match.Groups[2].Value);
		}

		/// <summary>
		/// Converts a wait to ms: 2 with unit "m" gives 120000; an unknown unit keeps the raw
		/// number as ms.
		/// </summary>
		protected virtual double onWaitCmd(double timeBeforeNextMessage, Match match)
		{
			// g3 represents the time index in secondes, minutes or hours
			switch(match.Groups[3].Value)
			{
				case "s":
					timeBeforeNextMessage *= 1000;
					break;
				case "m":
					timeBeforeNextMessage *= 60000;
					break;
				case "h":
					timeBeforeNextMessage *= 3600000;
					break;
				default:
					break;
			}

			// Only wait if in normal read mode
			if (Configuration.Time == Configuration.SpeedType.Normal)
				this.timeBeforeNextMessage += timeBeforeNextMessage;

			// And go tho the next message
			isInWait = true;

			return timeBeforeNextMessage;
		}

		protected virtual void onTimeCodeCmd(Match match)
		{
		}

		/// <summary>
		/// Adds to, not replaces, the delay so a wait that came before this message is kept.
		/// </summary>
		protected virtual double onMessageCmd(bool isFromChoice)
		{
			if (isFromChoice)
				// Change original message so that the player can see his/her choice
				nextMessage = string.Format("Majd = {0}", nextMessage);
				
			double timeBeforeNextMessage = computeTimeBeforeNextMessage(nextMessage);
			this.timeBeforeNextMessage += timeBeforeNextMessage;
			
			return timeBeforeNextMessage;
		}
		#endregion

		#region Interaction
		/**
		 * Choose an option and pass the automata in running mode
		 */
		public void Choose(int choiceIndex)
		{
			// Move on
			Story.ChooseChoiceIndex(choiceIndex);
			// Avoid useless add of dance dance
			currentChoices = null;
			// Set below zero so consumeNextMessage starts from a due time; reset to 0 right after
			// so the chosen reply shows at once.
			timeBeforeNextMessage = -1;
			
			State = StoryState.Running;
			consumeNextMessage(true);
			timeBeforeNextMessage = 0;
		}

		/**
		 * Is used to get the text that follows the given choice,
		 * without moving the story forward
		 */
		protected string[] currentChoices;
		/// <summary>
		/// Looks ahead by applying the choice and rolling back through a JSON snapshot; needs
		/// currentChoices filled by updateRunningWhenChoices first.
		/// </summary>
		public string GetChoiceText(int choiceIndex)
		{
			// If we have computed it before
			if (currentChoices[choiceIndex].Length > 0)
				return currentChoices[choiceIndex];

			string beforeState = Story.state.ToJson();

			Story.ChooseChoiceIndex(choiceIndex);
			string choiceText = Story.Continue();
			// Restores the state so peeking never commits the choice.
			Story.state.LoadJson(beforeState);

			currentChoices[choiceIndex] = choiceText;

			return choiceText;
		}
		#endregion
	}
}
