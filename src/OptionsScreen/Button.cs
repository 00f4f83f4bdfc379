using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.OptionsScreen
{
	/// <summary>
	/// A plain coloured button of a given width: its text, and an optional icon either beside the
	/// text or above it, centred. Its height follows its content and is known from the
	/// constructor on, so callers may measure or resize it before it is initialized.
	/// </summary>
	internal class Button : GameElementContainer
	{
		protected static Point padding = Configuration.ToRatio(new Point(40, 30));

		protected Color background;
		protected Color foreground;
		protected TextGameElement label;
		protected PictureGameElement icon;
		protected bool iconAsideText;
		protected bool pressed;

		public Button(Game game, string text, string iconTextureName, Color background, Color foreground, Point pos, int width, bool iconAsideText = false)
			: base(game, new Rectangle(pos, new Point(width, 0)))
		{
			this.background = background;
			this.foreground = foreground;
			this.iconAsideText = iconAsideText;

			// Children are loaded here so their sizes are known to size the button.
			label = new TextGameElement(Game, text, Point.Zero, foreground, Vector2.Zero, Configuration.GetFontSize("options.button"));
			label.Initialize();
			Add(label);

			int height = label.Bounds.Height;
			if (iconTextureName != null)
			{
				icon = new PictureGameElement(Game, iconTextureName, Point.Zero, new Point(0, label.Bounds.Height));
				icon.Initialize();
				Add(icon);
				height = iconAsideText ? Math.Max(height, icon.Bounds.Height) : height + padding.Y + icon.Bounds.Height;
			}

			bounds.Height = height + 2 * padding.Y;
			shift();
		}

		/// <summary>
		/// Lays the text and the icon out in the middle of the button.
		/// </summary>
		protected void shift()
		{
			Point middle = bounds.Size / new Point(2);
			if (icon == null)
				label.Move(middle - label.Bounds.Size / new Point(2));
			else if (iconAsideText)
			{
				int left = middle.X - (icon.Bounds.Width + padding.X + label.Bounds.Width) / 2;
				icon.Move(new Point(left, middle.Y - icon.Bounds.Height / 2));
				label.Move(new Point(left + icon.Bounds.Width + padding.X, middle.Y - label.Bounds.Height / 2));
			}
			else
			{
				int top = middle.Y - (icon.Bounds.Height + padding.Y + label.Bounds.Height) / 2;
				icon.Move(new Point(middle.X - icon.Bounds.Width / 2, top));
				label.Move(new Point(middle.X - label.Bounds.Width / 2, top + icon.Bounds.Height + padding.Y));
			}
			// Children only: a subclass's Update may need fields its constructor has not set yet.
			foreach (GameElement child in children)
				child.Update(new GameTime(), bounds.Location);
		}

		/// <summary>
		/// Gives the button another size and centres its content again.
		/// </summary>
		public void ResizeAndShift(Point size)
		{
			Resize(size);
			shift();
		}

		/// <summary>
		/// Only shows the press; the tap itself is read by the caller.
		/// </summary>
		public override void HandleInput(TouchManager touchManager)
		{
			pressed = touchManager.IsTouchDownOn(Bounds);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(Configuration.PlainColor, Bounds, (pressed ? Color.Lerp(background, Color.Black, 0.2f) : background) * Alpha);
			base.Draw(gameTime, spriteBatch);
		}
	}
}
