/*
 * Shows layered intro artwork (sky, fortress, ruins and a localized disclaimer) while the next
 * screen is chosen and loaded on a worker thread, once the expansion files are flagged ready.
 * LoadContent builds the layers and renders a gradient fade strip into a render target. Each
 * Update recomputes the visible band above the ruins and starts the load at most once. After
 * loading, a tap slides the fortress and ruins upward, adds the next screen and fades the ruins
 * out before the splash removes itself. If loading throws a ContentLoadException, an error message
 * replaces the disclaimer.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using EMMA.ConversationScreen;
using System.Threading;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using EMMA.IntroScreen;

namespace EMMA.SplashScreen {
	class SplashScreen : Screen {

		/// <summary>
		/// The game passed in here is used by ShowAPKExpansionError, while layout elsewhere goes
		/// through Manager.
		/// </summary>
		TheGame game;
		/// <summary>
		/// Layers by index: 0 sky, 1 fortress, 2 ruins, 3 the disclaimer picked by language. Draw,
		/// Update and HandleInputs address them by these indices.
		/// </summary>
		PictureGameElement[] background;
		SkipButton skip;
		CenteredWrappedTextGameElement expansionText;

		/// <summary>
		/// Gradient strip rendered once in LoadContent. It is set to null when the next screen is a
		/// conversation, so Draw and UnloadContent test it first.
		/// </summary>
		Texture2D fade;
		/// <summary>
		/// True only from the end of LoadNextScreen until the first tap, which clears it so the
		/// exit sequence starts once.
		/// </summary>
		bool canSkip;
		Screen nextScreen;
		Rectangle viewport;
		/// <summary>
		/// Fixed at load as the part of the ruins' Bottom past the 2040/2414 fraction; a Bottom of
		/// 3000 gives 3000 - 2535 = 465 with integer division. Update subtracts it from the ruins'
		/// current Bottom to get the band height.
		/// </summary>
		int bottom;

		public SplashScreen (TheGame game) {
			this.game = game;
		}

		public override void LoadContent () {
			Vector2 topCenter = new Vector2(0.5f, 0f);
			Point centered = new Point (Manager.Viewport.Center.X, 0);

			canSkip = false;
			background = new PictureGameElement[4];
			// Each layer spans the viewport width, anchored at its top center on the horizontal
			// middle.
			background [0] = new PictureGameElement (Manager.Game, "intro/03_ciel", centered, new Point (Manager.Viewport.Width, -1), topCenter);
			background [0].Initialize ();
			background [1] = new PictureGameElement (Manager.Game, "intro/02_forteresse", centered, new Point (Manager.Viewport.Width, -1), topCenter);
			background [1].Initialize ();
			// The ruins start lower by the ratio-scaled 1152 offset, leaving a band above them in
			// which the other layers are cropped.
			background [2] = new PictureGameElement (Manager.Game, "intro/01_ruines", centered + Configuration.ToRatio (new Point(0, 1152)), new Point (Manager.Viewport.Width, -1), topCenter);
			background [2].Initialize ();
			bottom = background[2].Bottom - background[2].Bottom * 2040 / 2414;
			// Any language other than fr, es, de or it falls back to the English disclaimer.
			if (Configuration.CurrentLanguage == "fr")
				background[3] = new PictureGameElement(Manager.Game, "intro/texte_disclaimer_fr", centered, new Point(Manager.Viewport.Width, -1), topCenter);
			else if (Configuration.CurrentLanguage == "es")
				background[3] = new PictureGameElement(Manager.Game, "intro/texte_disclaimer_es", centered, new Point(Manager.Viewport.Width, -1), topCenter);
			else if (Configuration.CurrentLanguage == "de")
				background[3] = new PictureGameElement(Manager.Game, "intro/texte_disclaimer_de", centered, new Point(Manager.Viewport.Width, -1), topCenter);
			else if (Configuration.CurrentLanguage == "it")
				background[3] = new PictureGameElement(Manager.Game, "intro/texte_disclaimer_it", centered, new Point(Manager.Viewport.Width, -1), topCenter);
			else
				background[3] = new PictureGameElement(Manager.Game, "intro/texte_disclaimer_en", centered, new Point(Manager.Viewport.Width, -1), topCenter);
			background [3].Initialize ();

			// While shaders are disabled, LoadEffect returns null and SetEffectParameter passes
			// that null through, so the batch draws PlainColor with no effect.
			var fadeshader = Utils.LoadEffect (Manager.Game.Content, "shaders/credits");
			var spriteBatch = new SpriteBatch(Manager.GraphicsDevice); 
			fade = new RenderTarget2D (Manager.GraphicsDevice, Manager.Viewport.Width, Manager.Viewport.Height);
			fadeshader = Utils.SetEffectParameter (fadeshader, "TextureSize", fade.Bounds.Size.ToVector2());
			fadeshader = Utils.SetEffectParameter (fadeshader, "GlobalAlpha", 1.0f);
			// Draws into the fade target instead of the back buffer; the argumentless
			// SetRenderTargets below restores the back buffer before the batch is disposed.
			Manager.GraphicsDevice.SetRenderTarget (fade as RenderTarget2D);
			Manager.GraphicsDevice.Clear (Color.Transparent);
			spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, effect: fadeshader);
			// With Immediate sort mode each Draw is sent at once, so limits set after Begin still
			// reach the effect for the following Draw.
			fadeshader = Utils.SetEffectParameter (fadeshader, "TopLimits", new Vector2(0, 0));
			fadeshader = Utils.SetEffectParameter (fadeshader, "BottomLimits", new Vector2(fade.Height / 8, fade.Height));
			spriteBatch.Draw (Configuration.PlainColor, fade.Bounds, Color.White);
			spriteBatch.End ();

			Manager.GraphicsDevice.SetRenderTargets ();
			spriteBatch.Dispose ();
		}

		public override void UnloadContent () {
			if (fade != null)
				fade.Dispose ();
		}

		/// <summary>
		/// Restarts the shared batch with alpha blending, then draws back to front: sky, fortress,
		/// disclaimer, fade strip, ruins, skip button, error text.
		/// </summary>
		public override void Draw (GameTime gameTime) {
			Manager.EndSpriteBatch (Manager.SpriteBatch);
			Manager.BeginSpriteBatch (Manager.SpriteBatch, BlendState.AlphaBlend, false);
			// Only the part of each layer inside the band is drawn. The source starts at the
			// layer's negated Top, and its height is the band height scaled by texture height over
			// on-screen height; a 2000-pixel texture shown 1000 tall with a 500 band takes 1000
			// rows.
			Manager.SpriteBatch.Draw (background [0].Texture, viewport, new Rectangle (0, -background [0].Bounds.Top, background [0].Texture.Width, background [0].Texture.Height * viewport.Size.Y / background [0].Bounds.Height), Color.White);
			Manager.SpriteBatch.Draw (background [1].Texture, viewport, new Rectangle (0, -background [1].Bounds.Top, background [1].Texture.Width, background [1].Texture.Height * viewport.Size.Y / background [1].Bounds.Height), Color.White);
			// The disclaimer is hidden once the expansion error text exists.
			if (expansionText == null)
				Manager.SpriteBatch.Draw (background [3].Texture, viewport, new Rectangle (0, -background [3].Bounds.Top, background [3].Texture.Width, background [3].Texture.Height * viewport.Size.Y / background [3].Bounds.Height), Color.White);
			// Placed at the band's lower edge and tinted by the ruins' alpha, so it fades out with
			// them in fadeAndExit.
			if (fade != null)
				Manager.SpriteBatch.Draw (fade, new Rectangle (new Point(0, background [2].Bottom - bottom), fade.Bounds.Size), IntroScreen.IntroScreen.Gradient[0] * background [2].Alpha);
			background [2].Draw (gameTime, Manager.SpriteBatch);
			if (skip != null)
				skip.Draw (gameTime, Manager.SpriteBatch);
			if (expansionText != null)
				expansionText.Draw (gameTime, Manager.SpriteBatch);
		}

		public override void Update (GameTime gameTime) {
			// Clamped at zero because the ruins rise past the band during the exit animation,
			// making Bottom - bottom negative.
			viewport = new Rectangle(0, 0, Manager.Viewport.Width, Math.Max(0, background [2].Bottom - bottom));

			// Assigning nextScreen makes this block run only once, on the first frame the
			// expansion flag is set.
			if (Droid.MainActivity.OBB_READY && nextScreen == null) {
				nextScreen = (Manager.Game as TheGame).IntroOrConversationScreen ();
				// A conversation screen gets no fade strip; nulling the field makes Draw skip it.
				if (nextScreen is ConversationScreen.ConversationScreen && fade != null) {
					fade.Dispose ();
					fade = null;
				}

				// Loading runs off the game thread. A ContentLoadException whose inner exception
				// is UnauthorizedAccessException shows the access message; any other
				// ContentLoadException shows the general one.
				new Thread (() => {
					try {
						LoadNextScreen();
					} catch (ContentLoadException e) {
						if (e.InnerException != null && e.InnerException is System.UnauthorizedAccessException)
							ShowAPKExpansionError(true);
						else
							ShowAPKExpansionError();
					}
				}) { Priority = ThreadPriority.Normal }.Start ();
			}
			background [0].Update (gameTime);
			background [1].Update (gameTime);
			background [2].Update (gameTime);
			background [3].Update (gameTime);
		}

		/// <summary>
		/// Runs on the worker thread started by Update; Initialize must precede LoadContent.
		/// </summary>
		public void LoadNextScreen () {
			nextScreen.Initialize (Manager);
			nextScreen.LoadContent ();
			// Creating the skip button and setting canSkip last means taps are ignored until the
			// next screen has finished loading. The button is published only once initialized,
			// as Draw reads it on the game thread.
			var button = new SkipButton(Manager.Game);
			button.Initialize ();
			skip = button;
			canSkip = true;
		}

		public void ShowAPKExpansionError (bool accessError = false) {
			int fontSize = Configuration.GetFontSize ("header.name");
			float fontScale = Utils.GetFontScale (fontSize);
			// The wrap width is 90% of the viewport in unscaled font units, centered horizontally.
			// A 1080-wide viewport at scale 1.5 gives 648, placed at x 216, 30% of the height
			// down.
			int size = (int)(game.Viewport.Width / fontScale * .9f);
			var text = new CenteredWrappedTextGameElement (game, Constants.Get(accessError ? "android-expansion-access" : "android-expansion"), new Point ((game.Viewport.Width - size) / 2, (int)(game.Viewport.Height * .3f)), size, Color.White, font: game.Fonts["Regular"], fontSize: fontSize);
			text.Initialize ();
			// Assigned only after Initialize, since Draw shows the text as soon as the field is
			// set.
			expansionText = text;
		}

		void fadeAndExit () {
			// Sky, fortress and disclaimer vanish at once. Only the ruins fade, from their current
			// alpha to zero over 1000, and the screen removes itself when that animation ends.
			background [0].Alpha = background [1].Alpha = background [3].Alpha = 0f;
			new Animation (Manager.Game, (value, isDone) => {
				background [2].Alpha = value;
				if (isDone)
					Manager.RemoveScreen (this);
			}, new LinearInterpolator (background [2].Alpha, 0.0f, 1_000f), 0);

		}

		public override void HandleInputs (GameTime gameTime, TouchManager touchManager) {
			// Back sends the app to the background and skips tap handling for this frame.
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed) {
				Microsoft.Xna.Framework.Game.Activity.MoveTaskToBack (true);
				return;
			}
			// Taps are ignored until LoadNextScreen has set canSkip.
			if (canSkip) {
				if (touchManager.IsTapped (Manager.Viewport)) {
					skip._Dispose ();
					skip = null;
					// Both layers rise with quartic ease-in over the same duration: the fortress
					// by two thirds of the viewport height, the ruins by their own Bottom.
					float duration = 3000;
					new Animation (Manager.Game, (value, isDone) => {
						background [1].Move (null, (int)value);
					}, new QuarticInInterpolator (background [1].Location.Y, background [1].Location.Y - Manager.Viewport.Height / 1.5f, duration), 0);
					new Animation (Manager.Game, (value, isDone) => {
						background [2].Move (null, (int)value);
						// && binds tighter than ||, so this fires when the animation ends, or
						// earlier once the ruins pass one viewport height above the top while at
						// full alpha. fadeAndExit zeroes the sky's alpha, so the Alpha > 0 test
						// lets the exit start once.
						if (isDone || value < -Manager.Viewport.Height && background [2].Alpha == 1.0f) {
							if (background [0].Alpha > 0f) {
								fadeAndExit();
								Manager.SetUpdateToEverything ();
							}
						}
					}, new QuarticInInterpolator (background [2].Location.Y, background [2].Location.Y - background [2].Bottom, duration), 0);
					// Cleared together with the button so a second tap cannot restart the
					// animations or add the next screen twice.
					canSkip = false;
					// The next screen is added while this one still animates, and it gets one
					// Update at once with a fresh GameTime.
					Manager.AddScreen (nextScreen, this, false);
					if (nextScreen is ConversationScreen.ConversationScreen)
						(nextScreen as ConversationScreen.ConversationScreen).Start ();
					nextScreen.Update (new GameTime ());
				}
			}
		}
	}
}
