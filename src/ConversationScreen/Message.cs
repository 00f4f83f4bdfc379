/*
 * Base for a single chat bubble. The bubble's content, time and length come from a MessageType
 * object, and its colours and slide-in positions come from a MessageDirection object, both set by
 * the subclasses. Create is the factory: it sanitizes the text, picks a picture, incoming-vocal or
 * text subclass from the command regexes and the direction, then sets Id and MessageDirection.
 * Four corner masks are drawn over the bubble in a separate masked batch; SetMaskCorner swaps a
 * corner's mask texture and recomputes where the corners go. Appears slides the bubble
 * horizontally into place.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Text.RegularExpressions;

using EMMA;

namespace EMMA.ConversationScreen
{
	abstract class Message : GameElement { 

		public enum Direction { In, Out }

		public static float MessageWidthRatio = 0.66f;

		// Animation
		protected Animation animationX;

		// Type
		protected MessageType messageType;
		/// <summary>
		/// Supplies the colours and the X positions used by Appears and CancelAnimation.
		/// </summary>
		protected MessageDirection messageDirection;

		// Message object properties
		public int Id { get; private set; }
		public virtual Color ForegroundColor { get { return messageDirection.ForegroundColor; } }
		public virtual Color BackgroundColor { get { return messageDirection.BackgroundColor; } }
		public string Time { get { return messageType.Time; } }
		/// <summary>
		/// Set by Create. DayOfMessages compares it between neighbours to decide whether they join.
		/// </summary>
		public Direction MessageDirection;
		public int Length { get { return messageType.Length; } }

		// Dimensions
		protected static int shadowHeight = Configuration.ToRatio(10);

		// Masks
		short[] mask;
		/// <summary>
		/// Offsets from Bounds.Location for corners 0 to 3 (top-left, top-right, bottom-right,
		/// bottom-left), derived from the mask textures' scaled sizes. Draw skips the masks while
		/// this is null.
		/// </summary>
		Point[] maskLocations;

		// Regex
		public static Regex PictureCommandCheck = new Regex(@"^(IMAGE|PICTURE)\s+(.*(@.*)?)");
		public static Regex VocalCommandCheck = new Regex(@"^VOCAL\s+(.*)");

		public Message(Game game, int width) : base(game, new Rectangle(Point.Zero, new Point(width, 0))) {
			// Every corner starts with mask 1; grouping sets touching corners to 0.
			mask = new short[]{ 1, 1, 1, 1 };
		}

		public override void Initialize() {
			base.Initialize();

			defineMaskLocations();
		}

		/// <summary>
		/// An index outside 0–3 or a value other than 0 or 1 is ignored, but the locations are
		/// recomputed either way.
		/// </summary>
		public void SetMaskCorner(short idx, short mask) {
			if(idx >= 0 && idx < this.mask.Length) {
				if(mask == 0 || mask == 1) {
					this.mask[idx] = mask;
				}
			}
			defineMaskLocations();
		}

		/// <summary>
		/// The offsets depend on the current Bounds size, so they must be recomputed after a size
		/// change; Initialize computes them once.
		/// </summary>
		protected void defineMaskLocations() {
			maskLocations = new Point[]{ 
				new Point(0, -1),
				new Point(Bounds.Width - Configuration.ToRatio(Configuration.MessageMasks[mask[1]].Bounds.Width), 0),
				Bounds.Size - Configuration.ToRatio(Configuration.MessageMasks[mask[2]].Bounds.Size),
				new Point(0, Bounds.Height - Configuration.ToRatio(Configuration.MessageMasks[mask[3]].Bounds.Height)),
			};
		}

		public override void Update (GameTime gameTime, Point translation) {
			base.Update(gameTime, translation);

			messageType.Update(gameTime, translation);
		}

		public void CancelAnimation() {
			if(animationX != null) {
				animationX.Cancel();
				animationX = null;
			}
			// Snaps X to the slide's end position, as if the animation had finished.
			location.X = (int)messageDirection.AppearanceDone;
		}

		public override void Draw (GameTime gameTime, SpriteBatch spriteBatch)
		{
			ScreenManager screenManager = (Game as TheGame).ScreenManager;

			// mask shit
			if(maskLocations != null) {
				// The current batch is ended and restarted with the mask flag to draw the four
				// corners, each with its own flip effect, then a normal batch resumes.
				// DayOfMessages resets the mask after drawing its messages.
				screenManager.EndSpriteBatch(spriteBatch);
					screenManager.BeginSpriteBatch(spriteBatch, null, true);
					for(short i = 0; i < 4; i++ ) {
						Texture2D mask = Configuration.MessageMasks[this.mask[i]];
						spriteBatch.Draw(
							mask,
							new Rectangle(Bounds.Location + maskLocations[i], Configuration.ToRatio(mask.Bounds.Size)),
							mask.Bounds,
							Color.White,
							0,
							Vector2.Zero,
							Configuration.MaskEffects[i],
							0
						);
					}
				screenManager.EndSpriteBatch(spriteBatch);
				screenManager.BeginSpriteBatch(spriteBatch, null, false);
			}

			// Message stuff
			spriteBatch.Draw(Configuration.PlainColor, Bounds.Location.ToVector2(), bounds, BackgroundColor * Alpha);
			messageType.Draw(gameTime, spriteBatch);
		}

		public void Tapped() {
			messageType.Tapped();
		}

		public static bool IsEmoji(string text) {
			int emojiCode = Emoji.EmojiCode(text);
			// True when the code from Emoji.EmojiCode equals one of three listed values or falls
			// inside one of the four inclusive ranges.
			return emojiCode == 12336 // [WAVY DASH] &#12336;
				|| emojiCode == 174 // [REGISTERED SIGN] &#174;
				|| emojiCode == 169 // [COPYRIGHT SIGN] &#169;

				|| (118784 <= emojiCode && emojiCode <= 128895) // “Various symbols” + “emoticons” + “transport & map symbols”
				|| (8448 <= emojiCode && emojiCode <= 10175) // “letterlike symbols” + “miscellaneous technical symbols” + “miscellaneous symbols” + dingbats
				|| (65024 <= emojiCode && emojiCode <= 65039) // “variation selectors”
				|| (129280 <= emojiCode && emojiCode <= 129535); // “supplemental symbols”
		}

		public static string IsPicture(string text) {
			var match =  PictureCommandCheck.Match(text);
			if (match.Success) {
				return match.Groups[2].Value;
			}
			else {
				return null;
			}
		}

		public static string IsVocal(string text) {
			var match =  VocalCommandCheck.Match(text);
			if (match.Success) {
				return match.Groups[1].Value;
			}
			else {
				return null;
			}
		}

		public static Message Create(Game game, int id, Direction direction, string text, string time, int containerWidth, int yPos)
		{
			Message message = null;

			// Sanitize
			text = TextMessage.SanitizeText(text); 

			string contentIfInferred;
			// The picture check runs first and applies to both directions. The vocal check applies
			// only to incoming text, so an outgoing "VOCAL …" becomes a text message with its full
			// text.
			if ((contentIfInferred = IsPicture(text)) != null) {
				if (direction == Direction.In) {
					message = new PictureMessageReceived (game, contentIfInferred, time, containerWidth, yPos);
				} 
				else if (direction == Direction.Out) {
					message = new PictureMessageSent (game, contentIfInferred, time, containerWidth, yPos);
				}
			} 
			else if (direction == Direction.In && (contentIfInferred = IsVocal(text)) != null) {
				message = new VocalMessageReceived (game, contentIfInferred, time, containerWidth, yPos);
			} 
			else {
				if (direction == Direction.In) {
					message = new TextMessageReceived (game, text, time, containerWidth, yPos);
				} 
				else if (direction == Direction.Out) {
					message = new TextMessageSent (game, text, time, containerWidth, yPos);
				} 
			}
			message.Id = id;
			message.MessageDirection = direction;

			return message;
		}

		public virtual void Appears(float delay = 0f) {
			// Jumps to the start X, then tweens to AppearanceDone over 400 ms, after the given
			// delay.
			location.X = (int)messageDirection.Appearance;
			animationX = new Animation(
				Game,
				(value, isDone) => { location.X = (int)value; },
				new CubicOutInterpolator(location.X, messageDirection.AppearanceDone, AnimationTime),
				delay
			);
		}

		/// <summary>
		/// DayOfMessages uses half of this (200 ms) both as its growth time and as the slide delay.
		/// </summary>
		public float AnimationTime { get { return 400.0f; } }

		/// <summary>
		/// Adds the shadow height to the input.
		/// 
		/// Input is the size before adding the shadow
		/// </summary>
		public static int WithShadow(int n) {
			return n + shadowHeight;
		}

		/// <summary>
		/// Minus shadowHeight
		/// </summary>
		public static int WithoutShadow(int n) {
			return n - shadowHeight;
		}

		protected override void UnloadContent() {
			// The message type's content is unloaded before the base element's.
			messageType.UnloadContent();

			base.UnloadContent();
		}

	}
}
