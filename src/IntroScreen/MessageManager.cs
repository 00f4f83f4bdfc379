using System;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;

namespace EMMA.IntroScreen
{
	/// <summary>
	/// The intro chat of one part: its date on top (below the skip hint), then each line below the last, Nour's on the
	/// left and Majd's on the right. The whole column moves up when a line would pass the bottom.
	/// </summary>
	class MessageManager : GameElementContainer, IMessageManager
	{
		private static int margin = Configuration.ToRatio(60);
		private int nextY;
		private Animation scroll;

		/// <summary>
		/// Nobody scrolls the intro by hand, so the newest line is always in view.
		/// </summary>
		public bool IsFullScrolled { get { return true; } }

		public MessageManager(Game game, DateTime date) : base(game, ((TheGame)game).Viewport)
		{
			string text = string.Format("{0} {1}", Utils.DayIDToDayString(Utils.DayID(date)), Utils.TimeString(date));
			Add(new TextGameElement(game, text, new Point(bounds.Width / 2, margin * 2), Color.White, new Vector2(0.5f, 0), Configuration.GetFontSize("message.date")));
		}

		protected override void LoadContent()
		{
			base.LoadContent();

			nextY = Get(0).Bottom + margin;
		}

		public Message Add(int id, string content, DateTime? datetime, int y = 0, bool animate = true)
		{
			Message.Direction direction = Utils.WhatDirIsThis(content);
			content = ConversationScreen.MessageManager.CleanMessageContent(content);
			if (content.Length <= 0)
				return null;

			IntroMessage message;
			if (direction == Message.Direction.In)
				message = new NourMessage(Game, content, nextY + y, bounds.Width);
			else
				message = new MajdMessage(Game, content, nextY + y, bounds.Width);
			Add(message);
			nextY += y + message.Bounds.Height;

			if (animate)
			{
				message.Appears();
				((TheGame)Game).PlaySound(string.Format("snd__message_{0}", direction == Message.Direction.In ? "in" : "out"));
			}
			else
				message.CancelAnimation();

			// Moves the column up so the new line ends one margin above the bottom.
			int bottom = bounds.Height - margin;
			if (nextY + location.Y > bottom)
			{
				if (scroll != null)
					scroll.Cancel();
				scroll = new Animation(Game, (value, isDone) =>
				{
					Move(null, (int)value);
					if (isDone)
						scroll = null;
				}, new CubicOutInterpolator(location.Y, bottom - nextY, message.AnimationTime));
			}

			return message;
		}

		public void Clean()
		{
		}

		protected override void UnloadContent()
		{
			if (scroll != null)
				scroll.Cancel();

			base.UnloadContent();
		}
	}
}
