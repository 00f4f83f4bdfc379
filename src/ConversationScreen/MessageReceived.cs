/*
 * Gives incoming messages their look: dark text on a coloured background, sliding in from one
 * parent-width off the left edge to a fixed scaled offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
	class MessageReceived : MessageDirection
	{
		public override Color ForegroundColor {
			get {
				return Configuration.DarkGrey;
			}
		}

		public override Color BackgroundColor {
			get {
				return Configuration.NourColor;
			}
		}

		/// <summary>
		/// Starts the bubble a full parent width to the left, so it begins entirely off screen.
		/// </summary>
		public override float Appearance {
			get {
				return -parent.Bounds.Width;
			}
		}

		public override float AppearanceDone {
			get {
				return Configuration.ToRatio(46);
			}
		}

		public MessageReceived(Message parent, Int32 yPos) : base(parent, new Point(0, yPos))
		{
		}
	}
}
