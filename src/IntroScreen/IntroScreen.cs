/*
 * Runs the intro: two story parts of chat messages, each followed by a logo card, then a title
 * image while the conversation screen loads on a worker thread. LoadContent starts the chain with
 * nextStep. Update plays the story into the MessageManager and calls nextStep 2000 ms after the
 * story ends. Fade animations then carry control through fadeToInter and inter back to nextStep,
 * and idx, messages, story and fade together pick the next phase. A tap during a part jumps to the
 * title; on the title, once loading is done, a tap hands over to the conversation screen.
 */
using System;
using System.IO;
using EMMA.ConversationScreen;
using EMMA.SplashScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EMMA.IntroScreen
{
	class IntroScreen : Screen
	{
		private StoryManager story;
		/// <summary>
		/// Set from the start of a part until inter disposes it, which is how nextStep tells a part
		/// that just ended from a card that just ended.
		/// </summary>
		private MessageManager messages;
		private FakeFooter footer;
		private GameElementContainer container;
		private GameElement skip;
		/// <summary>
		/// True while the skip hint pulses and once the title is shown; a tap then skips instead of
		/// starting the hint.
		/// </summary>
		private bool canSkip;
		private SkipButton skipButton;
		/// <summary>
		/// Set by the worker thread once the conversation screen and skip button are ready; it
		/// allows the tap that leaves the intro.
		/// </summary>
		private bool canSkipToNext = false;
		private double nextIn;
		/// <summary>
		/// fade drives the phases, and nextStep does nothing while it is set; skipFade drives only
		/// the skip hint.
		/// </summary>
		private Animation fade, skipFade;
		private Texture2D gradientTexture;
		public static Color[] Gradient = {
			new Color(116, 56, 60), new Color(114, 70, 90)
		};
		/// <summary>
		/// Set to Transparent at hand-off, so Draw stops painting the opaque background over the
		/// next screen.
		/// </summary>
		private Color clearColor = Gradient[0];
		private ConversationScreen.ConversationScreen nextScreen;
		// steps list : id of part to be displayed, then the date and time shown with its messages
		private static Pair<short, System.DateTime>[] steps = new[] {
			new Pair<short, System.DateTime>(1, new System.DateTime(2015, 9, 30, 10, 32, 1)),
			new Pair<short, System.DateTime>(2, new System.DateTime(2015, 10, 1, 11, 27, 1)),
		};
		/// <summary>
		/// Starts at -1 so the first nextStep reaches 0; values at or past steps.Length mean the
		/// title phase, and a skip sets it to 10.
		/// </summary>
		private short idx = -1;
		public IntroScreen() : base()
		{
			canSkip = false;
			footer = new FakeFooter();
			nextIn = double.NaN;
		}

		public override void LoadContent()
		{
			if (story == null)
			{
				story = new StoryManager(Manager.Game);

				skip = new TextGameElement(Manager.Game, Constants.Get("intro-skip"), new Microsoft.Xna.Framework.Point(Manager.Viewport.Width / 2, Configuration.ToRatio(30)), Color.White, new Vector2(0.5f, 0), Configuration.ToRatio(35));
				skip.Initialize();
				skip.Alpha = 0f;

				Manager.Game.Content.Load<Texture2D>("intro/EvneVel");
				Manager.Game.Content.Load<Texture2D>("intro/Logo_FIGS");
				Manager.Game.Content.Load<Texture2D>("intro/arte_logo");

				nextStep();
			}
		}

		/// <summary>
		/// Renders the credits shader once into a viewport-sized render target, which Draw lays
		/// over the background during the parts; SetRenderTargets() returns drawing to the back
		/// buffer.
		/// </summary>
		private void createGradientTexture()
		{
			Effect shader = Utils.LoadEffect(Manager.Game.Content, "shaders/credits");
			SpriteBatch spriteBatch = new SpriteBatch(Manager.GraphicsDevice);
			gradientTexture = new RenderTarget2D(Manager.Game.GraphicsDevice, Manager.Viewport.Width, Manager.Viewport.Height);

			shader = Utils.SetEffectParameter(shader, "TextureSize", gradientTexture.Bounds.Size.ToVector2());
			shader = Utils.SetEffectParameter(shader, "GlobalAlpha", 1f);

			Manager.GraphicsDevice.SetRenderTarget(gradientTexture as RenderTarget2D);
			Manager.GraphicsDevice.Clear(Color.Transparent);
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, effect: shader);
			shader = Utils.SetEffectParameter(shader, "TopLimits", new Vector2(0, gradientTexture.Height));
			shader = Utils.SetEffectParameter(shader, "BottomLimits", new Vector2(gradientTexture.Height, gradientTexture.Height));
			spriteBatch.Draw(Configuration.PlainColor, gradientTexture.Bounds, Color.White);
			spriteBatch.End();
			Manager.GraphicsDevice.SetRenderTargets();
			spriteBatch.Dispose();
		}

		/// <summary>
		/// Shows logo card id after the messages fade: it disposes the MessageManager, so messages
		/// must be set. The card is built at alpha 0 and faded in, then a second animation fades it
		/// out and calls nextStep.
		/// </summary>
		void inter(short id)
		{
			messages.Dispose();
			messages = null;

			container = new GameElementContainer(Manager.Game, Manager.Viewport);
			container.Initialize();
			container.Alpha = 0f;

			int middleX = container.Bounds.Width / 2;
			// A quarter of the height: card 0 has four rows, each centred at
			// k*h/4 + h/8.
			int quarterHeight = container.Bounds.Height / 4;
			var maxSize = new Point(middleX, -1);
			Vector2 center = new Vector2(0.5f, 0.5f);
			if (id == 0)
			{
				container.Add(new TextGameElement(Manager.Game, Constants.Get("intro-by").ToUpper(), new Point(middleX, quarterHeight / 2), Color.White, center, Configuration.ToRatio(45)));
				container.Add(new PictureGameElement(Manager.Game, "intro/EvneVel", new Point(middleX, quarterHeight + quarterHeight / 2), new Point(Configuration.ToRatio(363), -1), center));
				container.Add(new PictureGameElement(Manager.Game, "intro/Logo_FIGS", new Point(middleX, quarterHeight * 2 + quarterHeight / 2), new Point(Configuration.ToRatio(384), -1), center));
				container.Add(new PictureGameElement(Manager.Game, "intro/arte_logo", new Point(middleX, quarterHeight * 3 + quarterHeight / 2), new Point(Configuration.ToRatio(480), -1), center));
			}
			else if (id == 1)
			{
				// Card 1 uses columns 0.75 of the width, centred by x = (width - maxSize.X) / 2;
				// for a width of 1280 that gives 640 * 1.5 = 960 and x = 160.
				maxSize.X = (int)(maxSize.X * 1.5f);

				container.Add(new CenteredWrappedTextGameElement(Manager.Game, Constants.Get("intro-distribution").ToUpper(), new Point((container.Bounds.Width - maxSize.X) / 2, (int)(container.Bounds.Height * 0.21f)), maxSize.X, Color.White, new Vector2(0, 0.5f)));
				container.Add(new PictureGameElement(Manager.Game, "intro/Logo_Obnotra", new Point(middleX, (int)(container.Bounds.Height * 0.29f)), maxSize, center));
				container.Add(new CenteredWrappedTextGameElement(Manager.Game, Constants.Get("intro-cnc").ToUpper(), new Point((container.Bounds.Width - maxSize.X) / 2, (int)(container.Bounds.Height * 0.55f)), maxSize.X, Color.White, new Vector2(0, 0.5f)));
				container.Add(new PictureGameElement(Manager.Game, "intro/CNC", new Point(middleX, (int)(container.Bounds.Height * 0.65f)), maxSize, center));

				// start loading next screen assets
				Manager.Game.Content.Load<Texture2D>("intro/ecran_titre");
			}

			fade = new Animation(Manager.Game, (value, isDone) =>
			{
				container.Alpha = value;

				if (isDone)
				{
					fade = new Animation(Manager.Game, (_value, _isDone) =>
					{
						container.Alpha = _value;

						if (_isDone)
						{
							fade = null;
							nextStep();
						}
					}, new LinearInterpolator(1, 0, 1000), 3000);
				}
			}, new LinearInterpolator(0, 1, 1000), 0);
		}

		/// <summary>
		/// A live story means a part just ended: the story is cleared and the messages fade into
		/// card id. With no story (after the last card, or after a skip cleared it), the title
		/// image is shown and the conversation screen is prepared.
		/// </summary>
		void fadeToInter(short id)
		{
			if (story != null)
			{
				clearStory();

				fade = new Animation(Manager.Game, (value, isDone) =>
				{
					messages.Alpha = value;

					if (isDone)
					{
						fade = null;
						inter(id);
					}
				}, new LinearInterpolator(1, 0, 1000));
			}
			else
			{
				if (container != null)
					container.Dispose();

				container = new GameElementContainer(Manager.Game, Manager.Viewport);
				container.Initialize();

				container.Add(new SelfiePictureGameElement(Manager.Game, "intro/ecran_titre", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f)));
				if (Configuration.CurrentLanguage == "fr")
					container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_fr", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f)));
				else if (Configuration.CurrentLanguage == "es")
					container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_es", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f)));
				else if (Configuration.CurrentLanguage == "de")
					container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_de", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f)));
				else if (Configuration.CurrentLanguage == "it")
					container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_it", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f)));
				else
					container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_en", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f)));

				container.Alpha = 0;
				fade = new Animation(Manager.Game, (value, isDone) =>
				{
					container.Alpha = value;
					if (isDone)
						fade = null;
				}, new LinearInterpolator(0, 1, 1000));

				// Scales title element 0 from 1 to 1.1 times the container, so 1280x720 grows to
				// 1408x792; it is not kept in fade, so it never blocks nextStep.
				new Animation(Manager.Game, (value, isDone) =>
				{
					container.Get(0).Resize((container.Bounds.Size.ToVector2() * new Vector2(value)).ToPoint());
				}, new LinearInterpolator(1, 1.1f, 7500));

				// Ends any running hint pulse, because the end of its last pulse would set canSkip
				// back to false.
				if (skipFade != null)
				{
					skipFade.Cancel();
					skipFade = null;
				}

				nextScreen = ((TheGame)Manager.Game).CreateConversationScreen();

				new System.Threading.Thread(() =>
				{
					nextScreen.Initialize(Manager);
					nextScreen.LoadContent();
					// Published only once initialized, as Draw reads it on the UI thread.
					var button = new SkipButton(Manager.Game);
					button.Initialize();
					skipButton = button;

					canSkip = true;
					canSkipToNext = true;
				})
				{ Priority = System.Threading.ThreadPriority.Normal }.Start();

				// Set now, so a tap during loading is not taken as a new hint request; with idx
				// past steps and canSkipToNext still false, HandleInputs then does nothing.
				canSkip = true;
			}
		}

		/// <summary>
		/// Runs only when no fade is running. Trace: idx goes from -1 to 0 and part 1 loads. When
		/// it ends, idx reaches 1 with messages set, so it steps back to 0 and card 0 follows.
		/// After the card, idx becomes 1 and part 2 loads. Then idx 2 steps back to 1 for card 1,
		/// and the next call leaves idx at 2 with messages null, so the title is shown.
		/// </summary>
		void nextStep()
		{
			if (fade == null)
			{
				if (++idx < steps.Length)
				{
					if (messages != null)
					{
						--idx;
						fadeToInter(idx);
					}
					else
					{
						if (container != null)
							container.Dispose();

						loadPart(steps[idx].Item1);

						if (steps[idx].Item1 == 2)
							((TheGame)Manager.Game).UpdateMusic((int)MusicManager.OpCode.EVOLVE);

						// The step's date goes to the MessageManager, and container points at it
						// so Draw shows the messages.
						messages = new MessageManager(Manager.Game, steps[idx].Item2);
						messages.Initialize();
						container = messages;
					}
				}
				else
				{
					// Past the last step: while the last part's messages are up, idx is kept within
					// steps so fadeToInter gets a card id; after that card it stays past steps.
					if (messages != null)
						--idx;
					fadeToInter(idx);
				}
			}
		}

		/// <summary>
		/// Reads the ink story for part id in the current language; for id 1 and "fr" that is
		/// Content/ink/intro1-fr.json. A missing file is ignored, which leaves the story created
		/// but not started.
		/// </summary>
		void loadPart(short id)
		{
			if (story == null)
				story = new StoryManager(Manager.Game);
			try
			{
				using var tr = new StreamReader(TitleContainer.OpenStream(string.Format("Content/ink/intro{0}-{1}.json", id, Configuration.CurrentLanguage)));
				story.LoadContent(tr.ReadToEnd());
				story.Start();
			}
			catch (FileNotFoundException)
			{ /* do nothing */ }
		}

		public override void UnloadContent()
		{
		}

		void clearStory()
		{
			if (story != null)
			{
				story.Dispose();
				story = null;
			}
		}

		public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
		{
			// Back sends the app's task to the background rather than closing it; nothing happens
			// when Activity is null.
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
			{
				Microsoft.Xna.Framework.Game.Activity?.MoveTaskToBack(true);
			}
            else if (touchManager.IsTapped(Manager.Viewport))
			{
				if (canSkip || canSkipToNext)
				{
					// During a part or card, the story is cleared and idx is pushed past steps, so
					// the next nextStep shows the title. If a fade is running, nextStep does
					// nothing here, and the jump takes effect when that fade's chain next calls
					// nextStep.
					if (idx < steps.Length)
					{
						if (skipFade != null)
						{
							skipFade.Cancel();
							skipFade = null;
							skip.Alpha = 0f;
						}

						clearStory();
						idx = 10;
						nextStep();
					}
					else if (canSkipToNext && fade == null)
					{
						// On the title with the next screen ready, the next screen is added and
						// started, and this screen fades from its current alpha to 0 and then
						// removes itself.
						skipButton._Dispose();
						skipButton = null;

						((TheGame)Manager.Game).UpdateMusic((int)MusicManager.OpCode.STOP);

						Manager.AddScreen(nextScreen, this);
						nextScreen.Start();
						nextScreen.Update(new GameTime());
						clearColor = Color.Transparent;

						fade = new Animation(Manager.Game, (value, isDone) =>
						{
							container.Alpha = value;
							if (isDone)
								Manager.RemoveScreen(this);
						}, new LinearInterpolator(container.Alpha, 0, 1000));
					}
				}
				else
				{
					// start loading next screen assets
					Manager.Game.Content.Load<Texture2D>("intro/ecran_titre");

					// The first tap only shows the hint: 2000 ms in, two dips to 0.4 and back at
					// 1200 ms each way, then 2000 ms out to 0, about 8.8 s in all, during which
					// another tap skips.
					skipPulseIn(2);
				}
			}
		}

		/// <summary>
		/// Durations scale with the alpha left to cover, 2000 ms per full unit, so a pulse started
		/// mid-fade keeps the same speed.
		/// </summary>
		void skipPulseIn(short remaining)
		{
			canSkip = true;
			skipFade = new Animation(Manager.Game, (value, isDone) =>
			{
				skip.Alpha = value;
				if (isDone)
					skipPulseOut(remaining);
			}, new LinearInterpolator(skip.Alpha, 1, 2000 * (1 - skip.Alpha)));
		}

		void skipPulseOut(short remaining)
		{
			// remaining counts the pulses still to come; only the last one fades to 0 and clears
			// canSkip.
			float threshold = (remaining > 0) ? 0.4f : 0f;
			skipFade = new Animation(Manager.Game, (value, isDone) =>
			{
				skip.Alpha = value;
				if (isDone)
				{
					if (remaining > 0)
						skipPulseIn(--remaining);
					else
					{
						canSkip = false;
						skipFade = null;
					}
				}
			}, new LinearInterpolator(skip.Alpha, threshold, 2000 * (skip.Alpha - threshold)));
		}

		public override void Update(GameTime gameTime)
		{
			if (gradientTexture == null)
				createGradientTexture();

			if (story != null)
				story.Update(gameTime, messages, footer);

			if (messages != null)
				messages.Update(gameTime);

			// NaN means no countdown; at 60 frames per second the 2000 ms wait lasts about 120
			// updates before nextStep runs.
			if (double.IsNaN(nextIn))
			{
				if (story != null && story.ReachedTheEnd())
				{
					nextIn = 2000;
				}
			}
			else
			{
				if (nextIn > 0)
					nextIn -= gameTime.ElapsedGameTime.TotalMilliseconds;
				else
				{
					nextIn = double.NaN;
					nextStep();
				}
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// The opaque background is drawn until hand-off; the gradient overlay and skip hint
			// show only while idx is within steps.
			if (clearColor != Color.Transparent)
				Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Gradient[0]);

			if (idx < steps.Length && gradientTexture != null)
				Manager.SpriteBatch.Draw(gradientTexture, gradientTexture.Bounds, Gradient[1]);

			container.Draw(gameTime, Manager.SpriteBatch);

			if (skip.Alpha > 0 && idx < steps.Length)
				skip.Draw(gameTime, Manager.SpriteBatch);

			if (skipButton != null)
				skipButton.Draw(gameTime, Manager.SpriteBatch);
		}

		public override void GainFocus()
		{
			base.GainFocus();

			((TheGame)Manager.Game).UpdateMusic(5);
		}
	}
}
