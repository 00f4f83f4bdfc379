using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.IntroScreen
{
	/// <summary>
	/// A line of the intro chat: the sender's name, then the text below it, with no bubble. Shift
	/// is where the text starts under the name.
	/// </summary>
	abstract class IntroMessage : Message
	{
		private TextGameElement name;

		public Point Shift { get; private set; }

		public IntroMessage(Game game, string text, int containerWidth, string name) : base(game, (int)(containerWidth * MessageWidthRatio))
		{
			this.name = new TextGameElement(game, name, Point.Zero, Color.White * 0.6f, null, Configuration.GetFontSize("message.time"));
			this.name.Initialize();
			Shift = new Point(0, this.name.Bounds.Height);

			messageType = new IntroMessageType(this, text);
			// The text's own height, plus the name above it.
			Resize(null, Bounds.Height + Shift.Y);
		}

		public override void Update(GameTime gameTime, Point translation)
		{
			base.Update(gameTime, translation);

			name.Update(gameTime, Bounds.Location);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// No bubble nor corner masks: only the name and the text.
			name.Alpha = Alpha;
			name.Draw(gameTime, spriteBatch);
			messageType.Draw(gameTime, spriteBatch);
		}
	}
}
