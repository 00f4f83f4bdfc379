/*
 * Intro-screen message types: a text body with no horizontal padding and an intro font scale, plus
 * Nour and Majd messages that each build their own direction element from the given vertical
 * position.
 */
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.IntroScreen
{
	class IntroMessageType : TextMessage
	{
		public IntroMessageType(IntroMessage parent, string text) : base(parent, text)
		{
			padding = new Point(0, padding.Y);

			scale = Utils.GetFontScale(Configuration.GetFontSize("message.intro"));
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			base.Draw(gameTime, spriteBatch);
		}

		public override void Update(GameTime gameTime, Point translation)
		{
			// The vertical padding copies the parent IntroMessage's Shift.Y on every update,
			// before the base update runs, so the text follows the parent's shift.
			padding.Y = (parent as IntroMessage).Shift.Y;

			base.Update(gameTime, translation);
		}
	}

	class NourMessage : IntroMessage
	{
		public NourMessage(Game game, string text, int yPos, int containerWidth) : base(game, text, containerWidth, "Nour")
		{
			messageDirection = new IntroNourMessage(this, yPos);
		}
	}

	internal class MajdMessage : IntroMessage
	{
		public MajdMessage(Game game, string text, int yPos, int containerWidth) : base(game, text, containerWidth, "Majd")
		{
			messageDirection = new IntroMajdMessage(this, containerWidth, yPos);
		}
	}
}
