/*
 * An incoming text message with a dated body whose time text uses the same foreground colour as
 * the message.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
	class TextMessageReceived : Message
	{
		public TextMessageReceived(Game game, String text, String time, Int32 containerWidth, Int32 yPos) : base(game, (Int32)(containerWidth * MessageWidthRatio))
		{
			messageType = new DatedTextMessage(this, text, time);
			messageDirection = new MessageReceived(this, yPos);

			(messageType as DatedTextMessage).ChangeTimeTextColor(ForegroundColor);
		}
	}
}
