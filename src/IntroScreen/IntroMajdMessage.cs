/*
 * Intro-screen kind of sent message: white text on a transparent background, with its Appearance
 * value taken from the game viewport's width.
 */
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;

namespace EMMA.IntroScreen
{
	class IntroMajdMessage : MessageSent
	{
		public override Color ForegroundColor
		{
			get
			{
				return Color.White;
			}
		}

		public override Color BackgroundColor
		{
			get
			{
				return Color.Transparent;
			}
		}

		public override float Appearance
		{
			get
			{
				return ((TheGame)parent.Game).Viewport.Width;
			}
		}

		public IntroMajdMessage(MajdMessage parent, int containerWidth, int yPos) : base(parent, containerWidth, yPos)
		{
		}
	}
}
