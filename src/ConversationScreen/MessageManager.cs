/*
 * Lays out a scrollable conversation as a vertical stack: one DayOfMessages per day ID, then an
 * optional status separator, the typebox and the end block. Each Update moves every element to a
 * running y offset, resizes the container to the total height and re-pins it to the bottom if it
 * was already there. Messages arrive through Add, while days are filled lazily through LoadDay and
 * inject as their first or last message scrolls into the viewport. Tapping a day header collapses
 * the open day and opens the tapped one, with canClick blocking new taps until the animation
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EMMA.OptionsScreen;
using EMMA.MapScreen;


namespace EMMA.ConversationScreen
{
	/// <summary>
	/// translation holds the scroll offset, which is zero or negative and moves the content upward.
	/// </summary>
	class MessageManager : ScrollableGameElementContainer, IMessageManager
	{
		// MARK: - Properties

		public Rectangle Viewport {
			get {
				return viewport;
			}
		}

		/// <summary>
		/// Top and Bottom include the scroll offset, so they report where the content actually sits
		/// on screen.
		/// </summary>
		public override int Top {
			get {
				return base.Top + translation.Y;
			}
		}

		public override int Bottom {
			get {
				return base.Bottom + translation.Y;
			}
		}

		ConversationScreen parentScreen;
		/// <summary>
		/// Days are kept by day ID; Update lays them out in the dictionary's enumeration order.
		/// </summary>
		IDictionary<String, DayOfMessages> byDay;
		/// <summary>
		/// The most recently registered day. IsFullScrolled, TickMessages and End all depend on it.
		/// </summary>
		String lastDayID;
		/// <summary>
		/// The day that is open. It is null while an open or collapse animation runs, which also
		/// makes IsFullScrolled false.
		/// </summary>
		DayOfMessages currentDay;

		/// <summary>
		/// Cleared when a day header is tapped and set again only by the animation's completion
		/// callback, so two transitions cannot overlap.
		/// </summary>
		bool canClick;

		Typebox typebox;
		GameElementContainer statusSeparator;
		End end;

		Rectangle viewport;

		/// <summary>
		/// The lowest allowed scroll offset, which is never positive. Example: content 2000 high in
		/// an 800 viewport gives -1200, while content 500 high gives min(300, 0) = 0.
		/// </summary>
		protected override int maxYTranslation {
			get {
				return Math.Min(-(bounds.Height - viewport.Height), 0);
			}
		}

		public bool IsFullScrolled {
			get {
				// True when there are no days, or when the open day is the last one and the scroll
				// offset has reached the bottom.
				return byDay.Count < 1 || (currentDay != null && currentDay.DayID == lastDayID && translation.Y <= maxYTranslation);
			}
		}

		/// <summary>
		/// The width of 1 is temporary; LoadContent replaces it with the game viewport's width.
		/// </summary>
		public MessageManager(Game game, ConversationScreen parentScreen, int y, int height) : base(game, new Rectangle(0, y, 1, height))
		{
			this.parentScreen = parentScreen;
			this.byDay = new Dictionary<String, DayOfMessages>();
			this.viewport = Rectangle.Empty;
			this.canClick = true;
		}

		// MARK: - Functions

		protected override void LoadContent()
		{
			viewport = new Rectangle(0, Bounds.Y, ((TheGame)Game).Viewport.Width, Bounds.Height);
			// The content starts as one empty margin high; days and other elements add their
			// height to it.
			bounds = new Rectangle(0, Bounds.Y, viewport.Width, DayOfMessages.WithMargin(0, false));
			typebox = new Typebox(Game, viewport.Width, 0);
			ScrollToBottom(true);
		}

		/// <summary>
		/// Loads a window of at most DayOfMessages.MaxLoaded messages from the database. By default
		/// the window is the newest messages, so with 50 messages and MaxLoaded 20 it covers
		/// indices 30 to 49.
		/// </summary>
		public void LoadDay(String dayID, bool loadTop = false)
		{
			if(dayID == null || !byDay.ContainsKey(dayID)) {
				return;
			}

			var messages = Database.GetDB().GetMessagesForDay(dayID);
			int min = loadTop ? 0 : Math.Max(0, messages.Count - DayOfMessages.MaxLoaded);
			int max = loadTop ? Math.Min(DayOfMessages.MaxLoaded - 1, messages.Count) : messages.Count;

			IList<Message> newMessages = new List<Message>();
			// Add scrolls to the bottom, so the offset is saved here and restored after the loop
			// to avoid a jump.
			Point translationBackup = translation;
			for(int i = min ; i < max ; ++i) {
				// animate is false, so Add skips the full-scroll check, the sender text and the
				// sound.
				Message added = Add(Int32.Parse(messages[i]["ID"]), messages[i]["Content"], messages[i]["Time"], dayID, 0, false);
				if(added != null) {
					added.CancelAnimation();
					if(Utils.WhatDirIsThis(messages[i]["Content"]) == Message.Direction.Out) {
						newMessages.Add(added);
					} else {
						// An incoming message resets the list, so afterwards it holds only the
						// outgoing messages after the last incoming one.
						newMessages.Clear();
					}
				}
			}
			if(dayID == lastDayID && !loadTop) {
				// Considerer uniquement les out comme lus
				foreach(Message nm in newMessages) {
					Utils.UnTickMessage(nm);
				}
			}
			translation = translationBackup;

			byDay[dayID].Update(new GameTime(), translation + location);
			// After a load from the bottom, older messages can still be fetched above. After a
			// load from the top, newer ones can be fetched below.
			byDay[dayID].CanLoadTop = !loadTop;
			byDay[dayID].CanLoadBottom = loadTop;
		}

		/// <summary>
		/// Returns false for a day ID that is already registered; otherwise it places the new day
		/// at the bottom.
		/// </summary>
		public bool AddDay(string dayID, bool shouldFade = true)
		{
			if (byDay.ContainsKey(dayID)) {
				return false;
			}

			bool wasFullScrolled = IsFullScrolled;
			int animationTime = 0;
			if (wasFullScrolled) {
				// When the view is at the bottom, every existing day is collapsed. The wait is the
				// longest collapse time plus one AnimationTime, and the screen pauses for that
				// long.
				animationTime = byDay.Values.Aggregate(0, (m, x) => Math.Max(m, x.AnimatedEmpty(null))) + DayOfMessages.AnimationTime;
				parentScreen.PauseFor(animationTime);
				if (typebox.Active) {
					RemoveTypebox();
					// The typebox is taken away during the collapse and put back after the wait
					// plus one more AnimationTime.
					new Animation(Game, (value, isDone) => {
						if (isDone) {
							AddTypebox();
						}
					}, new LinearInterpolator(0f, 1f, animationTime + DayOfMessages.AnimationTime), 0);
				}
			}

			// The new day starts one margin below the current content. With shouldFade its
			// appearance is given the collapse time computed above.
			byDay[dayID] = new DayOfMessages(Game, this, dayID, DayOfMessages.WithMargin(bounds.Height, false), shouldFade ? animationTime : 0);
			byDay[dayID].Initialize();
			Resize(null, bounds.Height + DayOfMessages.WithMargin(byDay[dayID].Bounds.Height, false));
			lastDayID = dayID;

			if (wasFullScrolled) {
				ScrollToBottom(true); // Pour Ã©viter le saut visuel
				// The new day becomes the open one only if the reader was already at the bottom;
				// otherwise the current scroll position and open day stay as they are.
				currentDay = byDay[dayID];
			}

			return true;
		}

		public void AddTypebox()
		{
			RemoveStatusSeparator();
			// Removing and re-adding keeps the typebox as the last element at the current bottom.
			RemoveTypebox(); // cancel current typebox to replace it at the bottom

			typebox.Move(null, bounds.Height);
			typebox.Activate();
			Resize(null, bounds.Height + DayOfMessages.WithMargin(typebox.Bounds.Height, false));

			ScrollToBottom(true);
		}

		/// <summary>
		/// Returns the height removed, including margin, or 0 when the typebox was not active. Add
		/// uses this value to shift the new message's y.
		/// </summary>
		public int RemoveTypebox()
		{
			int thisHeight = 0;
			if (typebox.Active) {
				bool wasFullScrolled = IsFullScrolled;
				typebox.Deactivate();
				thisHeight = DayOfMessages.WithMargin(typebox.Bounds.Height, false);
				Resize(null, bounds.Height - thisHeight);
				if (wasFullScrolled) {
					ScrollToBottom(true);
				}
			}
			return thisHeight;
		}

		public void AddStatusSeparator(NourState state)
		{
			RemoveStatusSeparator();

			String text = Constants.Get("status-change") + Utils.GetNourStateText(state).ToLower();
			TextGameElement label = new TextGameElement(Game, text, new Point(bounds.Width / 2, 0), Configuration.DarkGrey, new Vector2(0.5f, 0f), Configuration.GetFontSize("message"));
			label.Initialize();

			// Create the container
			statusSeparator = new GameElementContainer(Game, new Rectangle(0, bounds.Height, bounds.Width, label.Bounds.Height));

			// Add the label
			statusSeparator.Add(label);
			statusSeparator.Initialize();

			// Add the 2 lines
			int length = label.Bounds.Left - label.Bounds.Height;
			int height = 2;
			// Centres the 2-pixel line vertically. Example: a height of 30 gives 15 - 1 = 14.
			int yPos = statusSeparator.Bounds.Height / 2 - height / 2;

			statusSeparator.Add(new RectangleGameElement(Game, 0, yPos, length, height, Configuration.DarkGrey * 0.5f));
			statusSeparator.Add(new RectangleGameElement(Game, bounds.Width - length, yPos, length, height, Configuration.DarkGrey * 0.5f));

			// Resize the conversation to contain the separator
			Resize(null, bounds.Height + DayOfMessages.WithMargin(statusSeparator.Bounds.Height, false));
			ScrollToBottom(true);

			statusSeparator.Alpha = 0f;
			new Animation(Game, (value, isDone) => {
				// The separator may already have been removed when the fade runs, so the callback
				// checks for null.
				if (statusSeparator != null) {
					statusSeparator.Alpha = value;
				}
			}, new LinearInterpolator(0f, 1f, DayOfMessages.AnimationTime), 1000);

			((TheGame)Game).PlaySound(String.Format("snd__statut_{0}", state == NourState.Away ? "away" : "busy"));
		}

		public void RemoveStatusSeparator()
		{
			if (statusSeparator != null) {
				bool wasFullScrolled = IsFullScrolled;
				Resize(null, bounds.Height - DayOfMessages.WithMargin(statusSeparator.Bounds.Height, false));
				if (wasFullScrolled) {
					ScrollToBottom(true); // stopper une potentielle animation pour Ã©viter le saut visuel
				}
				statusSeparator = null;
			}
		}

		public void Clean()
		{
			RemoveTypebox();

			((TheGame)Game).ConversationScreen.SetTextInSender(null);
		}

		/// <summary>
		/// A null datetime gives a null time and day ID, which the other overload then passes on.
		/// </summary>
		public Message Add(int id, String content, DateTime? datetime, int y = 0, bool animate = true)
		{
			return Add(id, content, datetime != null ? Utils.TimeString(datetime.Value) : null, datetime != null ? Utils.DayID(datetime.Value) : null, y, animate);
		}

		public Message Add(int id, String content, String time, String dayID, int y = 0, bool animate = true)
		{
			// While the reader is scrolled up, a live message is not shown. The day is instead
			// flagged so inject fetches the message from the database when the bottom scrolls into
			// view.
			if (animate && !IsFullScrolled) {
				HasNewMessage(dayID);
				return null;
			}

			// The space freed by the typebox and the sender text is added to y.
			y += RemoveTypebox();
			// A day loaded again from the database leaves the sender alone: Majd's line may wait
			// there.
			if (animate)
				y += parentScreen.SetTextInSender(null);

			RemoveStatusSeparator();

			Message.Direction direction = Message.Direction.In;
			// The direction prefix is read and stripped only when both content and time are
			// present. A message that is empty after cleaning is dropped and null is returned.
			if(content != null && time != null) {
				direction = Utils.WhatDirIsThis(content);
				content = CleanMessageContent(content);
				if(content.Length <= 0) {
					return null;
				}
			}

			int heightDelta = 0;
			AddDay(dayID);

			// The message's height contribution is the day's height after the add minus its height
			// before it.
			heightDelta = -byDay[dayID].Bounds.Height;
			var message = byDay[dayID].Add(id, content, time, direction, y, animate);
			heightDelta += byDay[dayID].Bounds.Height;

			Resize(null, bounds.Height + heightDelta);
			ScrollToBottom(true);

			if(animate) {
				((TheGame)Game).PlaySound(String.Format("snd__message_{0}", direction == Message.Direction.In ? "in" : "out"));
			}

			return message;
		}

		/// <summary>
		/// Fetches the message just before or after the reference from the database for the open
		/// day. The caller must ensure currentDay is not null.
		/// </summary>
		void inject(Message reference, bool isBefore)
		{
			var db = Database.GetDB();
			var injected = isBefore ? db.GetMessageBefore(reference.Id, currentDay.DayID) : db.GetMessageAfter(reference.Id, currentDay.DayID);
			if(injected != null) {
				int old = reference.Location.Y;
				Message added;
				if(isBefore) {
					added = currentDay.Insert(Int32.Parse(injected["ID"]), CleanMessageContent(injected["Content"]), injected["Time"], Utils.WhatDirIsThis(injected["Content"]));
				} else {
					added = currentDay.Add(Int32.Parse(injected["ID"]), CleanMessageContent(injected["Content"]), injected["Time"], Utils.WhatDirIsThis(injected["Content"]), 0, false);
				}
				added.CancelAnimation();
				// Keeps the reference on screen. Example: if it moves from y 300 to 420, the
				// offset drops by 120.
				translation.Y -= reference.Location.Y - old;
			} else {
				// When there is no neighbour, loading in that direction stops for this day.
				if(isBefore) {
					currentDay.CanLoadTop = false;
				} else {
					currentDay.CanLoadBottom = false;
				}
			}
		}

		public void Clear()
		{
			if (end != null) {
				end.Dispose();
				end = null;
			}
			currentDay = null;
			foreach (DayOfMessages day in byDay.Values) {
				day.Dispose();
			}
			byDay.Clear();
			// Everything is disposed and the height becomes zero; RemoveTypebox and
			// RemoveStatusSeparator then shrink the content only if those elements are present.
			bounds.Size = new Point(bounds.Width, 0);

			RemoveTypebox();
			RemoveStatusSeparator();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Si on a scrollÃ© jusque tout bas on veut rester tout bas lors de futures mises Ã  jours (i.e. arrivÃ©e de messages)
			bool scrollToBottom = translation.Y == maxYTranslation;

			if (currentDay != null) {
				// charger des messages avant ou aprÃ¨s le dernier message si le dernier message est visible Ã  l'Ã©cran
				GameElement last;
				// Loading below takes priority. Loading above happens only when the edge message
				// is inside the viewport and the reader is not at the bottom.
				if (currentDay.CanLoadBottom && (last = currentDay.LastMessage) != null && last.Bounds.Intersects(viewport)) {
					inject(last as Message, false);
				} else if (currentDay.CanLoadTop && (last = currentDay.FirstMessage) != null && last.Bounds.Intersects(viewport) && !IsFullScrolled) {
					inject(last as Message, true);
				}
			}

			Point childTranslation = translation + location;
			// The stack starts one empty margin from the top, the same as the initial height set
			// in LoadContent.
			int newHeight = DayOfMessages.WithMargin(0, false);
			foreach(var day in byDay.Values) {
				newHeight += updateElement(gameTime, childTranslation, day, newHeight);
			}
			if (statusSeparator != null) {
				// The separator gets an extra margin above it on top of its own.
				newHeight += DayOfMessages.WithMargin(0, false);
				newHeight += updateElement(gameTime, childTranslation, statusSeparator, newHeight);
			}
			if (typebox != null && typebox.Active) {
				newHeight += updateElement(gameTime, childTranslation, typebox, newHeight);
			}
			if (end != null) {
				// One MessageMargin.Y is taken back after the end block, making the space below it
				// smaller.
				newHeight += updateElement(gameTime, childTranslation, end, newHeight) - DayOfMessages.MessageMargin.Y;
			}
			Resize(null, newHeight);

			if (scrollToBottom) {
				translation.Y = maxYTranslation;
			}
		}

		/// <summary>
		/// Moves an element to y, updates it and returns its height plus margin, which is the next
		/// element's offset.
		/// </summary>
		int updateElement(GameTime gameTime, Point childTranslation, GameElement e, int y)
		{
			e.Move(null, y);
			e.Update(gameTime, childTranslation);
			return DayOfMessages.WithMargin(e.Bounds.Height, false);
		}

		public override void HandleInput(TouchManager touchManager)
		{
			base.HandleInput(touchManager);

			foreach (var day in byDay.Values) {
				// Only a tap on a day's header counts here, and only while no open or collapse
				// animation is running.
				if (canClick && touchManager.IsTapped(day.Day)) {
					((TheGame)Game).Vibrate(false);
					canClick = false;

					// Tapping the open day that has messages collapses it. Tapping any other day
					// collapses the open one and then loads and opens the tapped day.
					if (day == currentDay && currentDay.FirstMessage != null) {
						currentDay.AnimatedEmpty(() => {
							canClick = true;
						});
					} else {
						VoidVoidDelegate toOpen = () => {
							LoadDay(day.DayID);
							day.AnimatedOpen(() => {
								currentDay = day;
								canClick = true;
							});
						};
						if (currentDay != null) {
							currentDay.AnimatedEmpty(toOpen);
						} else {
							toOpen();
						}
					}

					// The open day is cleared at once, so IsFullScrolled and the lazy loading in
					// Update stay off until the animation completes.
					currentDay = null;
					touchManager.ConsumeGestures();

					// Only one tap is handled per frame, so the days after it get no input this
					// frame.
					break;
				} else if(((TheGame)Game).Viewport.Intersects(day.Bounds)) {
					day.HandleInput(touchManager);
				}
			}

			if(end != null) {
				end.HandleInput(touchManager);
			}
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			foreach (var day in byDay.Values) {
				// Days outside the game viewport are skipped.
				if (((TheGame)Game).Viewport.Intersects(day.Bounds)) {
					day.Draw(gameTime, spriteBatch);
				}
			}

			if (typebox.Active) {
				typebox.Draw(gameTime, spriteBatch);
			}

			if (statusSeparator != null) {
				statusSeparator.Draw(gameTime, spriteBatch);
			}

			if(end != null) {
				end.Draw(gameTime, spriteBatch);
			}
		}

		/// <summary>
		/// Removes NUL characters, turns tabs into spaces and strips a leading capitalised word
		/// followed by " = ". Example: "Abc = hi" becomes "hi". Because . does not match a newline,
		/// any text after the first line break is lost when the prefix matches.
		/// </summary>
		public static String CleanMessageContent(String str)
		{
			str = str.Replace(Char.ConvertFromUtf32(0), "").Replace('\t', ' ');
			Match m = cleanMessageFromDirection.Match(str);
			if(m.Success) {
				str = m.Groups[2].Value;
			}
			return str;
		}

		/** PUBLIC INTERACTION FUNCTIONS **/

		public void OpenLastDayAndScrollToBottom(bool instant = false)
		{
			// Acts only when the last day is not already open: every day is emptied, the last
			// day's newest messages are loaded and that day becomes the open one.
			if(lastDayID != null && (currentDay == null || lastDayID != currentDay.DayID)) {
				foreach(var day in byDay.Values) {
					day.Empty();
				}
				LoadDay(lastDayID);
				if(byDay.ContainsKey(lastDayID)) {
					currentDay = byDay[lastDayID];
				}
			}
			ScrollToBottom(instant);
		}

		public void ScrollToBottom(bool instant = true)
		{
			if(instant) {
				translation.Y = maxYTranslation;
			} else {
				scrollTo(maxYTranslation);
			}
		}

		public void ResizeViewportOnY(int height)
		{
			// The bottom check is made before the resize, so the view stays pinned to the bottom
			// after it.
			bool wasFullScrolled = IsFullScrolled;
			viewport.Size = new Point(viewport.Width, height);
			if (wasFullScrolled) {
				ScrollToBottom(true); // stopper une potentielle animation pour Ã©viter le saut visuel
			}
		}

		public void HasNewMessage(String dayID)
		{
			// Marks the day so newer messages are fetched when its bottom becomes visible, then
			// clears the typebox and the sender text.
			if (byDay.ContainsKey(dayID)) {
				byDay[dayID].CanLoadBottom = true;
			}

			// Clear current
			Clean();
		}

		public void TickMessages()
		{
			if (lastDayID != null && byDay.ContainsKey(lastDayID)) {
				byDay[lastDayID].TickMessages();
			}
		}

		public int LastDayMessagesN {
			get {
				// Returns 0 when no day has been registered.
				return lastDayID != null && byDay.ContainsKey(lastDayID) ? byDay[lastDayID].N : 0;
			}
		}

		/// <summary>
		/// Runs only once. It needs lastDayID set and a last message in that day. Example: a
		/// viewport of 1000, a last message 150 high and a margin of 20 give an end block
		/// 1000-150-40 = 810 high.
		/// </summary>
		public void End(bool immediate = false)
		{
			if (end == null) {
				end = new End(Game, bounds.Width, viewport.Height - byDay[lastDayID].LastMessage.Bounds.Height - DayOfMessages.MessageMargin.Y*2, Bounds.Height);
				end.Initialize();
				Resize(null, bounds.Height + end.Bounds.Height);
				ScrollToBottom(true);
				end.Appears(immediate);
			}
		}

		/// <summary>
		/// Group 1 is the capitalised word before " = ", and group 2 is the rest of the line.
		/// </summary>
		static Regex cleanMessageFromDirection = new Regex(@"^([A-Z][a-z]+)\s+=\s+?(.*)");
	}
}
