using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.SplashScreen
{
	/// <summary>
	/// The hint at the bottom of the splash and title screens, shown once the next screen has
	/// loaded: a tap now moves on. It pulses gently while it is up.
	/// </summary>
	class SkipButton : TextGameElement
	{
		public SkipButton(Game game) : base(game, Constants.Get("skip-button"), new Point(((TheGame)game).Viewport.Width / 2, ((TheGame)game).Viewport.Height - Configuration.ToRatio(60)), Color.White, new Vector2(0.5f, 1), Configuration.ToRatio(35))
		{
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// One pulse every two seconds, between 0.4 and 1.
			Alpha = 0.7f + 0.3f * (float)Math.Cos(gameTime.TotalGameTime.TotalMilliseconds * Math.PI / 1000);
			base.Draw(gameTime, spriteBatch);
		}

		/// <summary>
		/// Removes the hint once the tap has been taken.
		/// </summary>
		public void _Dispose()
		{
			Dispose();
		}
	}
}
