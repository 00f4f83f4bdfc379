using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;

namespace EMMA.IntroScreen
{
	/// <summary>
	/// A received message shown as white text with no bubble, for the intro chat.
	/// </summary>
	class IntroNourMessage : MessageReceived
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
				// One screen width away on the left, as Majd's lines come from the right.
				return -((TheGame)parent.Game).Viewport.Width;
			}
		}

		public IntroNourMessage(NourMessage parent, int yPos) : base(parent, yPos)
		{
		}
	}
}
