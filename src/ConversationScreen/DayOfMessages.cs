/*
 * Lays out one day of a conversation as a vertical block: a centred date header with a chevron,
 * two thin rules either side of it, and the day's messages stacked below. The child order is
 * fixed, with the header at index 0, the rules at 1 and 2, and messages from index 3 on, so most
 * index arithmetic here offsets by 3. totalHeight is the target height: Add, Insert and the Remove
 * methods update it, and Resize either jumps to it or tweens toward it. Add appends at the bottom
 * and Insert at the top, each trimming the opposite end once more than MaxLoaded messages are
 * loaded. To collapse or expand, flatten first renders the whole block into a texture, and Draw
 * shows that texture while the height animates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;

namespace EMMA.ConversationScreen
{

	class DayOfMessages : GameElementContainer
	{
		/// <summary>
		/// Date header: the day string centred over a dark background, plus a chevron that Open and
		/// Close flip vertically.
		/// </summary>
		public class DayCartel : GameElementContainer {
			
			string dayID;
			/// <summary>
			/// Created in Initialize, so Open and Close only work after Initialize has run.
			/// </summary>
			PictureGameElement caret;

			public DayCartel(Game game, Rectangle bounds, string dayID) : base(game, bounds) {
				
				this.dayID = dayID;
			}

			public override void Initialize () {
				base.Initialize ();

				int margin = Configuration.ToRatio(30);

				// The origin of (0.5, 0) centres the text on bounds.Width/2, and its top sits one
				// margin down.
				GameElement text = new TextGameElement(Game, Utils.DayIDToDayString(dayID), new Point(bounds.Width/2, margin), Configuration.LightLightGrey, new Vector2(0.5f, 0), Configuration.GetFontSize("message"));
				Add(text);
				// The header's height becomes the text height plus one margin above and one below.
				Resize(null, text.Bounds.Height + margin*2);
				// Inserted at index 0 after resizing, so the background fills the final header
				// size and is drawn behind the text.
				Insert(new RectangleGameElement(Game, 0, 0, Bounds.Width, Bounds.Height, Configuration.DarkGrey), 0);

				// The chevron sits one margin to the right of the text and is centred vertically
				// on the header.
				caret = new PictureGameElement(Game, "pictos/conv_date-chevron", new Point(text.Right+margin, bounds.Height/2), new Point(margin, -1), new Vector2(0, 0.5f));

				Open();
				Add(caret);
			}


			public void Close() {
				caret.VFlip(false);
			}

			public void Open() {
				caret.VFlip(true);
			}

		}

		//--

		public static int AnimationTime = 500;
		/// <summary>
		/// Trimming starts when children exceed MaxLoaded+3, that is, at 12 messages, since the
		/// first three children are not messages.
		/// </summary>
		public static int MaxLoaded = 11;
		/// <summary>
		/// The normal gap below a message; a message that joins the previous one uses the small gap
		/// WithMargin gives instead.
		/// </summary>
		public static Point MessageMargin = Configuration.ToRatio(new Point(46, 46));

		public bool CanLoadTop;
		public bool CanLoadBottom;

		MessageManager parent;

		string dayID;

		/// <summary>
		/// Target height of the block; during a tween, bounds.Height lags behind it.
		/// </summary>
		int totalHeight;
		Point lastTranslation; // WTf, because the translations get de-synced, and we can't have only one translation sent along, for separate cartel, messages, weird shit.

		/// <summary>
		/// Snapshot made by flatten; while it is set, Draw draws only this texture.
		/// </summary>
		Texture2D flat;

		/// <summary>
		/// The current height tween, held so cancelAnimation can stop it before the height changes
		/// again.
		/// </summary>
		Animation animation;

		public string DayID { get { return dayID; } }

		public DayCartel Day { 
			get { return children[0] as DayCartel; }
		}

		public GameElement FirstMessage {
			get {
				// With three or fewer children there is only the header and its rules, so there
				// are no messages.
				if(children.Count <= 3) {
					return null;
				}
				return children[3];
			}
		}

		public GameElement LastMessage {
			get {
				if(children.Count <= 3) {
					return null;
				}
				return children[children.Count-1];
			}
		}

		public int N { get { return Math.Max(0, children.Count - 3); } }

		bool shouldRemoveAMessage { get { return children.Count > MaxLoaded+3; } }

		/// <summary>
		/// Width and height start at zero; LoadContent sets the width to the viewport width and
		/// adds the header's height.
		/// </summary>
		public DayOfMessages(Game game, MessageManager parent, string dayID, int yPos, int fadeInDelay = 0) : base(game, new Rectangle(0, yPos, 0, 0)) {
			CanLoadTop = true;
			CanLoadBottom = true;

			this.parent = parent;
			location = bounds.Location;
			this.dayID = dayID;
			if(fadeInDelay > 0) {
				Alpha = 0.0f;
				// The fade-in is not kept in animation, so cancelAnimation leaves it running.
				new Animation(Game, (value, isDone) => { Alpha = value; }, new LinearInterpolator(0f, 1.0f, AnimationTime), fadeInDelay);
			}
			lastTranslation = Point.Zero;
		}

		protected override void LoadContent () {
			base.LoadContent ();

			bounds = new Rectangle(bounds.Location, new Point((Game as TheGame).Viewport.Width, 0));

			int cartelWidth = bounds.Width/2;
			// The header is half the width and centred. With a width of 1000, cartelWidth is 500
			// and x is 0 + 500 - 250 = 250.
			GameElement cartel = new DayCartel(Game, new Rectangle(new Point(bounds.Left + cartelWidth - cartelWidth/2, bounds.Height), new Point(cartelWidth, 0)), dayID);
			// Initialized before Add so its final height is known when the block grows on the next
			// line.
			cartel.Initialize();
			Add(cartel);
			bounds.Size += new Point(0, cartel.Bounds.Height);
			totalHeight = bounds.Height;


			// Each rule leaves a gap equal to the header height on its side. With the header left
			// at 250 and a height of 80, the rules span 0–170 and 830–1000.
			int cartelMargin = cartel.Bounds.Left - cartel.Bounds.Height;
			int cartelLineHeight = 2;
			int cartelLineTop = cartel.Bounds.Top + cartel.Bounds.Height/2 - cartelLineHeight/2;
			Add(new RectangleGameElement(Game, 0, cartelLineTop, cartelMargin, cartelLineHeight, Configuration.DarkGrey * 0.5f));
			Add(new RectangleGameElement(Game, bounds.Width - cartelMargin, cartelLineTop, cartelMargin, cartelLineHeight, Configuration.DarkGrey * 0.5f));
		}

		protected override void UnloadContent ()
		{
			base.UnloadContent ();
		}

		/// <summary>
		/// Only Message children are hit-tested, against the parent's viewport, and a hit calls
		/// Tapped on that message.
		/// </summary>
		public override void HandleInput (TouchManager touchManager) {
			foreach(GameElement child in children) {
				if(child is Message) {
					Message message = child as Message;
					if(touchManager.IsTapped(message, parent.Viewport)) {
						message.Tapped();
					}
				}
			}
		}

		public bool IsDayTapped(TouchManager touchManager) {
			return touchManager.IsTapped(children[0]);
		}

		/// <summary>
		/// Appends a message at the bottom. If it comes within 5 of the previous message's time (by
		/// Utils.TimeDifference) and goes the same direction, the touching corners are squared off
		/// and the gap shrinks. Corner indices follow defineMaskLocations: 0 top-left, 1 top-right,
		/// 2 bottom-right, 3 bottom-left.
		/// </summary>
		public Message Add(Message message, int y = 0, bool animate = true) {
			// Snaps the height to totalHeight first, so the new tween starts from a settled
			// height.
			cancelAnimation();
			int outOffset = 0;
			bool hasShorterMargin = false;

			if(LastMessage != null && LastMessage is Message) {
				Message lastMessage = LastMessage as Message;
				string lastTime = lastMessage.Time;
				if(lastTime != null && Utils.TimeDifference(lastTime, message.Time) < 5 && lastMessage.MessageDirection == message.MessageDirection) {
					message.SetMaskCorner(message.MessageDirection == Message.Direction.In ? (short)0 : (short)1, 0);
					lastMessage.SetMaskCorner(message.MessageDirection == Message.Direction.In ? (short)3 : (short)2, 0);
					hasShorterMargin = true;
					// The Add overload placed the message one full margin below the content, so it
					// moves up by the difference between the two margins.
					message.MoveBy(new Point(0, -(WithMargin(0) - WithMargin(0, true))));
				}
			}
			base.Add(message);
			if(shouldRemoveAMessage) {
				// RemoveFromTop shifts every remaining message up, including this new one, and
				// subtracts the removed height from totalHeight.
				RemoveFromTop();
			}
			outOffset += WithMargin(message.Bounds.Height, hasShorterMargin);
			totalHeight += outOffset;

			if(animate) {
				// The height first jumps by y and then tweens to totalHeight over half the
				// message's AnimationTime (200 ms). The bubble's slide-in is delayed by the same
				// 200 ms, so it starts as the growth ends.
				Resize(null, bounds.Height + y);
				animation = new Animation(Game, (value, isDone) => {
					Resize(null, (int)value);
					if(isDone) {
						animation = null;
					}
				}, new CubicOutInterpolator(bounds.Height, totalHeight, message.AnimationTime/2f));
				message.Appears(message.AnimationTime/2f);
			} else {
				Resize(null, totalHeight);
			}
			return message;
		}

		public Message Add(int id, string content, string time, Message.Direction direction, int y = 0, bool animate = true) {
			// One full margin below the current content; Add may pull the message back up if it
			// joins the previous one.
			int startY = WithMargin(totalHeight);

			Message message = Message.Create(Game, id, direction, content, time, bounds.Width, startY);
			return Add(message, y, animate);
		}

		/// <summary>
		/// Prepends a message at index 3 and pushes the earlier messages (from index 4) down by its
		/// height plus a margin. The new message is above the old first one, so the grouping uses
		/// the new message's bottom corner and the old one's top corner.
		/// </summary>
		public Message Insert(Message message) {
			cancelAnimation();
			Point movement = new Point(0, WithMargin(message.Bounds.Height));

			if(FirstMessage != null && FirstMessage is Message) {
				Message firstMessage = FirstMessage as Message;
				string firstTime = firstMessage.Time;
				if(firstTime != null && Utils.TimeDifference(firstTime, message.Time) < 5 && firstMessage.MessageDirection == message.MessageDirection) {
					message.SetMaskCorner(message.MessageDirection == Message.Direction.In ? (short)3 : (short)2, 0);
					firstMessage.SetMaskCorner(message.MessageDirection == Message.Direction.In ? (short)0 : (short)1, 0);
					movement = new Point(0, WithMargin(message.Bounds.Height, true));
				}
			}

			Insert(message, 3);
			if(shouldRemoveAMessage) {
				// Trimming happens before the shift, so the removed bottom message is not moved.
				RemoveFromBottom();
			}
			moveMessagesBy(movement, 4, children.Count);
			totalHeight += movement.Y;
			Resize(null, totalHeight);

			return message;
		}

		public Message Insert(int id, string content, string time, Message.Direction direction) {
			cancelAnimation();
			// Placed in the top slot, one margin below the header.
			Message message = Message.Create(Game, id, direction, content, time, bounds.Width, WithMargin(children[0].Bounds.Height));

			return Insert(message);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
			if(flat != null) {
				// The source rectangle has the block's current size, so while the height animates,
				// only the top slice of the snapshot shows.
				spriteBatch.Draw(
					flat,
					bounds,
					new Rectangle(Point.Zero, bounds.Size),
					Color.White
				);
				return;
			}
			// Messages are drawn only where they intersect both the viewport and this block, which
			// clips them during collapse.
			for(int i = 3; i < children.Count; i++) {
				if(parent.Viewport.Intersects(children[i].Bounds)) {
					if(Bounds.Intersects(children[i].Bounds)) {
						children[i].Draw(gameTime, spriteBatch);
					}
				}
			}
			(Game as TheGame).ScreenManager.ResetMask();
			// The header and rules are drawn after the messages and the mask reset, so the header
			// sits over any message it overlaps.
			if(parent.Viewport.Intersects(Day.Bounds)) {
				if(Bounds.Intersects(Day.Bounds)) {
					for(int i = 0; i < 3; i++) {
						children[i].Draw(gameTime, spriteBatch);
					}
				}
			}
		}

		bool specialDayUpdate {
			get {
				// True when the day has messages, the parent is not fully scrolled, and the
				// block's top-left has left the viewport. In that case the header is positioned by
				// Update instead of the normal child update.
				return FirstMessage != null && !parent.IsFullScrolled && !parent.Viewport.Contains(bounds.Location);
			}
		}

		protected override bool mustUpdateThisChild (GameElement child) {
			// flatten sets location to zero, and in that state every child, the header included,
			// updates normally.
			if(location == Point.Zero) {
				return true;
			}
			if(child == Day) {
				if(specialDayUpdate) {
					return false;
				}
			}
			return true;
		}

		public override void Update (GameTime gameTime, Point translation) {
			base.Update(gameTime, translation);
			lastTranslation = translation;

			// The header's translation works out to viewport.Y + yMargin - header height, one
			// margin below the viewport top. When CanLoadBottom is false, yMargin is capped by the
			// gap between the block's bottom and the viewport's bottom. For example, with a header
			// of 80 and a gap of 20, the translation is viewport.Y - 60, so the header is pushed
			// up as the day ends.
			if(location != Point.Zero && specialDayUpdate) {
				int yMargin = Day.Bounds.Height + MessageMargin.Y;
				yMargin = CanLoadBottom ? yMargin : Math.Min(bounds.Bottom - parent.Viewport.Bottom, yMargin);
				Day.Update(
					new GameTime(),
					new Point(0, bounds.Location.Y + (parent.Viewport.Y-bounds.Location.Y) - Day.Bounds.Height + yMargin)
				);
			}
		}

		/// <summary>
		/// Keeps the header and rules, drops all messages, and goes back to header height with the
		/// chevron closed.
		/// </summary>
		public void Empty() {
			while(children.Count > 3) {
				children.RemoveAt(3);
			}
			totalHeight = children[0].Bounds.Height;
			Resize(null, totalHeight);

			Day.Close();
		}

		public int AnimatedEmpty(VoidVoidDelegate after = null) {
			cancelAnimation();
			Day.Close();

			flatten();

			// The duration scales with the block's height relative to the viewport. For example,
			// 500 × 1200 / 800 gives 750 ms.
			int animTime = AnimationTime*bounds.Height/parent.Viewport.Height;

			// During the collapse the snapshot is shown. At the end it is disposed, the messages
			// are removed and the callback runs; the duration is returned so callers can line up
			// with it.
			animation = new Animation(Game, (value, isDone) => {
				totalHeight = (int)value;
				Resize(null, totalHeight);
				if(isDone) {
					disposeOfFlat();
					Empty();
					if(after != null) {
						after();
					}
				}
			}, new CubicOutInterpolator(totalHeight, children[0].Bounds.Height, animTime));
			return animTime;
		}

		public void AnimatedOpen(VoidVoidDelegate after = null) {
			cancelAnimation();
			Day.Open();
			// The snapshot is taken at full height, before the block drops to header height below,
			// so the expansion reveals it from the top.
			flatten();

			int oldTotalHeight = totalHeight;
			totalHeight = Day.Bounds.Height;
			Resize(null, totalHeight);
			animation = new Animation(Game, (value, isDone) => {
				totalHeight = (int)value;
				Resize(null, totalHeight);
				if(isDone) {
					Day.Open();
					disposeOfFlat();
					if(after != null) {
						after();
					}
				}
			}, new CubicOutInterpolator(totalHeight, oldTotalHeight, AnimationTime*oldTotalHeight/parent.Viewport.Height));
		}

		void cancelAnimation() {
			if(animation != null) {
				animation.Cancel();
				animation = null;
			}
			// Ends at the current target. During AnimatedEmpty, totalHeight follows the tween, so
			// cancelling there keeps the height reached so far.
			Resize(null, totalHeight);
		}

		public void RemoveFromTop() {
			GameElement toRemove = children[3];
			// Takes the small margin when the next message joins it (same side, under 5 minutes
			// apart, as in Add). This assumes at least two children after index 3; with only one,
			// children[4] throws.
			bool hasShorterMargins = children.Count > 3 && children[3] is Message && children[4] is Message;
			if(hasShorterMargins) {
				Message firstMessage = children[3] as Message;
				Message secondMessage = children[4] as Message;
				hasShorterMargins = hasShorterMargins && firstMessage.MessageDirection == secondMessage.MessageDirection && firstMessage.Time != null && Utils.TimeDifference(firstMessage.Time, secondMessage.Time) < 5;
			}
			Point translation =  new Point(0, -WithMargin(toRemove.Bounds.Height, hasShorterMargins));
			children.Remove(toRemove);
			// Every remaining message moves up by the removed height and margin; CanLoadTop then
			// reports that something above can be loaded again.
			moveMessagesBy(translation, 3, children.Count);
			totalHeight += translation.Y;
			Resize(null, totalHeight);

			CanLoadTop = true;
		}

		public void RemoveFromBottom() {
			GameElement toRemove = children[children.Count - 1];
			children.Remove(toRemove);
			// The removed message's margin is the one Add gave it: small when it joined the
			// message before it.
			bool hasShorterMargins = children.Count > 3 && toRemove is Message && children[children.Count-1] is Message;
			if(hasShorterMargins) {
				Message lastMessage = toRemove as Message;
				Message secondLastMessage = children[children.Count-1] as Message;
				hasShorterMargins = hasShorterMargins && lastMessage.MessageDirection == secondLastMessage.MessageDirection && secondLastMessage.Time != null && Utils.TimeDifference(secondLastMessage.Time, lastMessage.Time) < 5;
			}
			// Nothing needs moving, because the messages above a removed bottom message stay put;
			// only the height shrinks.
			totalHeight -= WithMargin(toRemove.Bounds.Height, hasShorterMargins);
			Resize(null, totalHeight);

			CanLoadBottom = true;
		}

		void moveMessagesBy(Point movement, int start, int end) {
			for(int i = start; i < end; i++) {
				children[i].MoveBy(movement);
			}
		}

		/// <summary>
		/// The result is height plus MessageMargin.Y, or height plus ToRatio(5) when small is true.
		/// WithMargin(0) - WithMargin(0, true) is the gap difference that Add uses.
		/// </summary>
		public static int WithMargin(int height = 0, bool small = false) {
			return small ? height + Configuration.ToRatio(5) : height + MessageMargin.Y;
		}

		public void TickMessages() {
			// Only Message children are passed to Utils.TickMessage; the header and rules are
			// skipped.
			foreach(GameElement child in children) {
				if(child is Message) {
					Utils.TickMessage(child as Message);
				}
			}
		}

		void flatten() {
			disposeOfFlat();
			// Place, such that everything is visible
			GameTime blank = new GameTime();
			SpriteBatch batch = new SpriteBatch(Game.GraphicsDevice);
			// The Update below overwrites lastTranslation, so it is saved here and reapplied at
			// the end.
			Point oldLastTranslation = lastTranslation;
			Point oldLocation = location;
			// With location at zero, the header updates normally and the children lay out without
			// the scroll translation, matching the render target's origin.
			location = Point.Zero;
			Update(blank, Point.Zero);

			// Create RenderTarget
			flat = new RenderTarget2D(Game.GraphicsDevice, bounds.Width, bounds.Height);
			Game.GraphicsDevice.SetRenderTarget(flat as RenderTarget2D);
			Game.GraphicsDevice.Clear(Color.Transparent);
			batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

			// Render all
			foreach(GameElement child in children) {
				child.Draw(blank, batch);
			}

			// Conclude
			batch.End();
			batch.Dispose();
			// Drawing goes back to the back buffer before the location and translation are
			// restored.
			Game.GraphicsDevice.SetRenderTargets(null);
			location = oldLocation;
			Update(blank, oldLastTranslation);
		}

		void disposeOfFlat() {
			if(flat != null) {
				flat.Dispose();
				flat = null;
			}
		}

		/// <summary>
		/// Child disposal, including the snapshot texture, happens before UnloadContent and the
		/// base disposal. The finalizer (disposing false) does none of them, as GameElement.
		/// </summary>
		protected override void Dispose (bool disposing) {
			if(!disposing)
				return;
			disposeOfFlat();
			foreach(GameElement child in children) {
				child.Dispose();
			}

			UnloadContent();
			base.Dispose(disposing);
		}
	}
}
