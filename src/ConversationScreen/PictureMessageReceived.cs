/*
 * An incoming picture message: a PictureMessage body with the incoming direction, sized from the
 * container width times MessageWidthRatio.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
	class PictureMessageReceived : Message
	{
		public Boolean IsLoaded
		{
			get
			{
				return (messageType as PictureMessage).IsLoaded;
			}
		}

		public PictureMessageReceived(Game game, String text, String time, Int32 containerWidth, Int32 yPos) : base(game, (Int32)(containerWidth * MessageWidthRatio))
		{
			messageType = new PictureMessage(this, text, time);
			messageDirection = new MessageReceived(this, yPos);
		}

		/// <summary>
		/// Loads the picture, marks it open and skips the appearance animation, so it is shown in
		/// its final state at once.
		/// </summary>
		public void InstantLoadAndOpen()
		{
			(messageType as PictureMessage).Load(true);
			(messageType as PictureMessage).Open = true;
			CancelAnimation();
		}
	}
}
