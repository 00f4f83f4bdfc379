/*
 * Shows the closing block of the conversation and the buttons that lead on from it. Appears either
 * builds everything at once or starts a chain of Animations, where each stage's finishing callback
 * adds the next elements and starts the next stage. The text and buttons are children of the
 * container. The picture is not: Update moves it by hand, and Draw renders it in its own shader
 * batch. Update also counts down evolveIn to trigger the music change.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.Content.Res;
using EMMA.CreditsScreen;
using EMMA.OptionsScreen;
using EMMA.MapScreen;
using System.Linq;

namespace EMMA.ConversationScreen
{
	/// <summary>
	/// The header text added in Initialize must stay children[0], because the later text is placed
	/// under it by index.
	/// </summary>
	class End : GameElementContainer
	{
		/// <summary>
		/// The map and credits buttons stay null until the third stage finishes, so input handling
		/// checks for null.
		/// </summary>
		Button map;
		Button credits;
		/// <summary>
		/// The picture is kept out of children, so Update and Draw handle it themselves.
		/// </summary>
		PictureGameElement nour;
		Effect shader;
		/// <summary>
		/// Milliseconds left before evolveMusic runs. Any negative value means no countdown is
		/// active, and -1 is set both at construction and after the countdown fires.
		/// </summary>
		double evolveIn;

		public End(Game game, int width, int height, int y) : base(game, new Rectangle(0, y, width, height))
		{
			evolveIn = -1;
		}

		public override void Initialize()
		{
			base.Initialize();
			Add(new TextGameElement(Game, Constants.Get("end"), new Point(bounds.Width / 2, 0), Color.Black, new Vector2(0.5f, 0f), Configuration.GetFontSize("header.name"), ((TheGame)Game).Fonts["End"]));
			Utils.AddLines((TheGame)Game, this, children[0], Color.Black);
			// The container starts fully transparent, so nothing shows until Appears raises Alpha.
			Alpha = 0f;
		}

		/// <summary>
		/// Returns the value from UpdateMusic, which Appears stores in evolveIn as the countdown in
		/// milliseconds.
		/// </summary>
		int startMusic()
		{
			int duration = ((TheGame)Game).UpdateMusic(5);
			((TheGame)Game).ConversationScreen.RemoveFocusHandler(null, () => startMusic());
			return duration;
		}

		public void evolveMusic()
		{
			((TheGame)Game).UpdateMusic((int)MusicManager.OpCode.EVOLVE);
			((TheGame)Game).ConversationScreen.RemoveFocusHandler(null, evolveMusic);
		}

		/// <summary>
		/// With immediate set, every stage's setup runs at once in order; the picture's alpha is
		/// set explicitly because it is not a child.
		/// </summary>
		public void Appears(bool immediate = false)
		{
			if (immediate) {
				startMusic();
				evolveMusic();
				appearanceStepOneDone();
				appearanceStepTwoDone();
				appearanceStepThreeDone();
				Alpha = 1f;
				nour.Alpha = Alpha;
			} else {
				evolveIn = startMusic();

				// Only the first stage is started here; each later stage is started from the
				// callback of the one before it.
				new Animation(Game, appearanceStepOne, new LinearInterpolator(0f, 1f, 1000), 0);
			}

		}

		/// <summary>
		/// Stage one fades the whole container from 0 to 1. On completion it adds the body text and
		/// starts stage two.
		/// </summary>
		void appearanceStepOne(float value, bool isDone)
		{
			Alpha = value;
			if (isDone) {
				appearanceStepOneDone();
				new Animation(Game, appearanceStepTwo, new LinearInterpolator(0f, 1f, 1000), 1000);
			}
		}

		void appearanceStepOneDone()
		{
			var highFont = ((TheGame)Game).Fonts["Credits"];
			// The shared font's line spacing is raised by 30% while the text is laid out, then put
			// back for the font's other users.
			var lineSpacing = highFont.LineSpacing;
			// Example: a LineSpacing of 40 becomes (Int32)(40 * 1.3f) = 52 while the text element
			// is built.
			highFont.LineSpacing = (Int32)(highFont.LineSpacing * 1.3f);
			// The text starts one margin below the bottom edge of the header in children[0], and
			// it spans the width minus one message margin on each side.
			Add(new CenteredWrappedTextGameElement(Game, Constants.Get("end-text-alt"), new Point(DayOfMessages.WithMargin(0, false), DayOfMessages.WithMargin(children[0].Location.Y + children[0].Bounds.Height, false)), bounds.Width - 2 * DayOfMessages.MessageMargin.X, Configuration.DarkGrey, null, highFont, Configuration.GetFontSize("credits")));
			highFont.LineSpacing = lineSpacing;
			// Hides the element just added, so stage two can fade it in.
			children.Last().Alpha = 0f;
		}

		/// <summary>
		/// Stage two fades in the body text. On completion it creates the picture and starts stage
		/// three.
		/// </summary>
		void appearanceStepTwo(float value, bool isDone)
		{
			children.Last().Alpha = value;
			if (isDone) {
				appearanceStepTwoDone();
				new Animation(Game, appearanceStepThree, new LinearInterpolator(0f, 1f, 1000), 2000);
			}
		}

		void appearanceStepTwoDone()
		{
			// Show Nour
			nour = new PictureGameElement(Game, "selfies/fg/nour", new Point(bounds.Width / 2, bounds.Height / 3), new Point(((TheGame)Game).Viewport.Width, -1), new Vector2(0.5f, 0.5f));
			// The picture is updated once with the container's location, so it has a position
			// before its first Draw.
			nour.Initialize();
			nour.Update(new GameTime(), bounds.Location);

			// Shader
			shader = Utils.LoadEffect(Game.Content, "shaders/credits");

			// Kept invisible until stage three raises its alpha; Draw uses this alpha as the
			// shader's GlobalAlpha.
			nour.Alpha = 0f;
		}

		void appearanceStepThree(float value, bool isDone)
		{
			nour.Alpha = value;
			if (isDone) {
				appearanceStepThreeDone();
				new Animation(Game, appearanceStepFour, new LinearInterpolator(0f, 1f, 1000), 4000);
			}
		}

		/// <summary>
		/// Stacks the two buttons up from the bottom edge. Example: with height 1000, margin 60 and
		/// button height 100, credits sits at y 940-100 = 840 and map at 840-(100+60) = 680.
		/// </summary>
		void appearanceStepThreeDone()
		{
			// Show the buttons
			Int32 margin = Configuration.ToRatio(60);
			Int32 width = bounds.Width - 2 * margin;
			credits = new Button(Game, Constants.Get("options-restart"), null, Configuration.MainColor, Color.White, new Point(margin, bounds.Height - margin), width, false);
			Add(credits);
			credits.MoveBy(new Point(0, -credits.Bounds.Height));
			credits.Alpha = 0f;

			map = new Button(Game, Constants.Get("end-map"), "pictos/header_map", Color.White, Configuration.DarkGrey, credits.Location, width, true);
			// The map button is given the credits button's size, so both have the same footprint
			// before being stacked.
			map.ResizeAndShift(credits.Bounds.Size);
			Add(map);
			map.MoveBy(new Point(0, -(map.Bounds.Height + margin)));
			map.Alpha = 0f;
		}

		/// <summary>
		/// Stage four fades in both buttons together, and the music changes when the fade
		/// completes.
		/// </summary>
		void appearanceStepFour(float value, bool isDone)
		{
			credits.Alpha = value;
			map.Alpha = value;
			if (isDone) {
				evolveMusic();
			}
		}

		// MARK: - InGameElement

		public override void HandleInput(TouchManager touchManager)
		{
			// Buttons are checked for null because they do not exist until the third stage has
			// run.
			if (credits != null) {
				credits.HandleInput(touchManager);
				if (touchManager.IsTapped(credits)) {
					((TheGame)Game).Vibrate(true);
					((TheGame)Game).ScreenManager.AddScreen(new CreditsScreen.CreditsScreen(true), true, true);
				}
			}
			if (map != null) {
				map.HandleInput(touchManager);
				if (touchManager.IsTapped(map)) {
					((TheGame)Game).Vibrate(true);
					((TheGame)Game).ScreenManager.AddScreen(new MapScreen.MapScreen(), true, true);
				}
			}
		}

		public override void Update(GameTime gameTime, Point translation)
		{
			base.Update(gameTime, translation);
			// The countdown fires only once: evolveIn returns to -1 after it reaches zero.
			if (evolveIn >= 0) {
				evolveIn -= gameTime.ElapsedGameTime.TotalMilliseconds;
				if (evolveIn <= 0) {
					evolveIn = -1;
					evolveMusic();
				}
			}
			// The picture is not a child, so base.Update does not move it; it follows the
			// container's location here.
			if (nour != null) {
				nour.Update(gameTime, bounds.Location);
			}
		}

		/// <summary>
		/// The picture is drawn first, so the container's children are drawn over it.
		/// </summary>
		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (nour != null) {
				shader = Utils.SetEffectParameter(shader, "GlobalAlpha", nour.Alpha);
				shader = Utils.SetEffectParameter(shader, "TexturePosition", location.ToVector2() - location.ToVector2());
				shader = Utils.SetEffectParameter(shader, "TextureSize", bounds.Size.ToVector2());
				// Example: a height of 800 gives TopLimits (200, 800) and BottomLimits (800, 800).
				shader = Utils.SetEffectParameter(shader, "TopLimits", new Vector2(bounds.Height / 4, bounds.Height));
				shader = Utils.SetEffectParameter(shader, "BottomLimits", new Vector2(bounds.Height, bounds.Height));
				((TheGame)Game).ScreenManager.EndSpriteBatch(spriteBatch);
				// The shared batch is closed so the picture can be drawn in its own Immediate
				// batch with the shader. The shared batch is reopened afterwards for the children.
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, shader);
				nour.Draw(gameTime, spriteBatch);
				spriteBatch.End();
				((TheGame)Game).ScreenManager.BeginSpriteBatch(spriteBatch);
			}

			base.Draw(gameTime, spriteBatch);
		}
	}
}
