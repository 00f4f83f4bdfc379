/*
 * Draws a button with a mask sprite at each of its four corners before the ordinary button
 * drawing. The mask texture is chosen by ID from Configuration in the constructor. Its corner
 * offsets, relative to the bounds, are computed there and again on every resize. Update turns
 * those offsets into screen rectangles after the base class has moved the button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.OptionsScreen
{
	internal class RoundButton : Button
	{
		private short maskID;
		private Texture2D mask;
		private Point[] maskOffsets;
		private Rectangle[] masks;

		public RoundButton(Game game, short maskID, string text, string iconTextureName, Color background, Color foreground, Point pos, int width, bool iconAsideText = false)
			: base(game, text, iconTextureName, background, foreground, pos, width, iconAsideText)
		{
			this.maskID = maskID;
			mask = Configuration.MessageMasks[this.maskID];
			defineMaskOffsets();
		}

		private void defineMaskOffsets()
		{
			if (mask == null)
				return;

			Point maskSize = Configuration.ToRatio(mask.Bounds.Size);

			// The order is top-left, top-right, bottom-right, bottom-left, and Draw uses the same
			// index for Configuration.MaskEffects; e.g. bounds 200x50 with a 10x10 scaled mask
			// gives (0,0), (190,0), (190,40), (0,40).
			maskOffsets = new Point[4]
			{
				Point.Zero,
				new Point(bounds.Width - maskSize.X, 0),
				bounds.Size - maskSize,
				new Point(0, bounds.Height - maskSize.Y)
			};

			defineMasks();
		}

		private void defineMasks()
		{
			if (mask == null)
				return;

			Point maskSize = Configuration.ToRatio(mask.Bounds.Size);

			masks = new Rectangle[4]
			{
				new Rectangle(maskOffsets[0] + bounds.Location, maskSize),
				new Rectangle(maskOffsets[1] + bounds.Location, maskSize),
				new Rectangle(maskOffsets[2] + bounds.Location, maskSize),
				new Rectangle(maskOffsets[3] + bounds.Location, maskSize)
			};
		}

		public override void Resize(Point size)
		{
			base.Resize(size);
			defineMaskOffsets();
		}

		public override void Update(GameTime gameTime, Point translation)
		{
			base.Update(gameTime, translation);

			// masks stays null when no mask texture was found, so the loop is skipped.
			for (short i = 0; masks != null && i < masks.Length; i++)
			{
				masks[i].Location = maskOffsets[i] + Bounds.Location;
			}
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (Game is TheGame && mask != null)
			{
				TheGame game = Game as TheGame;

				// The corners are drawn in their own batch, begun with the true flag, and a normal
				// batch is then restarted for the base drawing.
				game.ScreenManager.EndSpriteBatch(spriteBatch);
				game.ScreenManager.BeginSpriteBatch(spriteBatch, null, true);
				for (short i = 0; i < masks.Length; i++)
				{
					spriteBatch.Draw(mask, masks[i], mask.Bounds, Color.Red, 0f, Vector2.Zero, Configuration.MaskEffects[i], 0f);
				}
				game.ScreenManager.EndSpriteBatch(spriteBatch);
				game.ScreenManager.BeginSpriteBatch(spriteBatch, null, false);
			}

			base.Draw(gameTime, spriteBatch);

			(Game as TheGame).ScreenManager.ResetMask();
		}
	}
}
