/*
 * build lays the page out with a y cursor: a header, then an OptionsList filled with titles and
 * rows of RoundButtons. Each button is recorded with its action, and the final y becomes the
 * list's content height. HandleInputs runs the action of the first tapped button and then rebuilds
 * at the same scroll translation, but only while this screen still has focus. confirmRestart is
 * the one piece of state that outlives rebuilds; UpdateLanguage rebuilds the same way.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace EMMA.OptionsScreen
{
	/// <summary>
	/// The settings: one section per setting, each a title and a row of buttons, in a list that
	/// scrolls under a header whose back arrow closes the screen. Every choice is applied and
	/// stored at once, under the keys TheGame.LoadContent reads back; the list is then built again
	/// so the buttons show the new state.
	/// </summary>
	class OptionsScreen : Screen
	{
		/// <summary>
		/// The list scrolls between 0 and the part of its content that does not fit.
		/// </summary>
		class OptionsList : ScrollableGameElementContainer
		{
			/// <summary>
			/// Set by build to the final layout cursor, which is the bottom of the last row plus a
			/// margin.
			/// </summary>
			public int ContentHeight;

			/// <summary>
			/// With a list 1500 high and content 2000 high, this gives -500; content 1200 high
			/// gives 0, so nothing scrolls.
			/// </summary>
			protected override int maxYTranslation { get { return Math.Min(0, bounds.Height - ContentHeight); } }

			public OptionsList(Game game, Rectangle bounds, Point translation) : base(game, bounds)
			{
				// A rebuild passes the old translation here, so the scroll position survives the
				// rebuild.
				this.translation = translation;
			}

			public override void Update(GameTime gameTime, Point translation)
			{
				base.Update(gameTime, translation);
				UpdateChildren(gameTime);
			}
		}

		private TitledHeaderWithBackButton header;
		private OptionsList list;
		/// <summary>
		/// Buttons in layout order with their actions; HandleInputs tests them in this order.
		/// </summary>
		private IList<Tuple<Button, Action>> buttons;
		/// <summary>
		/// build never resets this field, so the armed restart state carries across rebuilds.
		/// </summary>
		private bool confirmRestart;
		private int margin;
		/// <summary>
		/// Top of the next element to lay out; it starts at one margin below the list's top.
		/// </summary>
		private int y;

		private TheGame game { get { return Manager.Game as TheGame; } }

		public override void LoadContent()
		{
			margin = Configuration.ToRatio(60);
			build(Point.Zero);
		}

		private void build(Point translation)
		{
			header = new TitledHeaderWithBackButton(game, "options-title", this);
			header.Initialize();

			// The list begins under the header and fills the rest of the viewport.
			list = new OptionsList(game, new Rectangle(0, header.Bottom, game.Viewport.Width, game.Viewport.Height - header.Bottom), translation);
			list.Initialize();
			buttons = new List<Tuple<Button, Action>>();
			y = margin;

			addTitle("options-language");
			// One button per language, marked as chosen when it is the current language.
			addRow(Array.ConvertAll(Configuration.Languages, language => new Tuple<string, bool, Action>(
				Constants.Get("options-language-" + language), language == Configuration.CurrentLanguage, () => game.ChangeLanguage(language))));

			addTitle("options-speed");
			addRow(speedChoice("options-speed-slow", Configuration.SpeedType.Slow, Configuration.Speed, "current-speed", speed => Configuration.Speed = speed),
				speedChoice("options-speed-normal", Configuration.SpeedType.Normal, Configuration.Speed, "current-speed", speed => Configuration.Speed = speed),
				speedChoice("options-speed-quick", Configuration.SpeedType.Quick, Configuration.Speed, "current-speed", speed => Configuration.Speed = speed));

			// Time reuses SpeedType: Normal is the real-time button and Quick the quick one.
			addTitle("options-time", "options-time-explanation");
			addRow(speedChoice("options-time-real", Configuration.SpeedType.Normal, Configuration.Time, "current-time", time => Configuration.Time = time),
				speedChoice("options-time-quick", Configuration.SpeedType.Quick, Configuration.Time, "current-time", time => Configuration.Time = time));

			addTitle("options-font-size");
			addRow(fontSizeChoice("options-font-size-small", Configuration.FontSizes.Small),
				fontSizeChoice("options-font-size-large", Configuration.FontSizes.Large));

			// This row has no title above it.
			addRow(onOff("options-sound", Configuration.Sound, "sound-on-off", on => Configuration.Sound = on),
				onOff("options-music", Configuration.Music, "music-on-off", on => {
					Configuration.Music = on;
					// The music setting is also sent to UpdateMusic with the VOLUME opcode.
					game.UpdateMusic((int)MusicManager.OpCode.VOLUME);
				}),
				onOff("options-vibration", Configuration.Vibration, "vibration-on-off", on => Configuration.Vibration = on));

			// The first tap arms the restart, which shows the confirm label in the chosen colour;
			// the second tap restarts the story and disarms it.
			addRow(new Tuple<string, bool, Action>(Constants.Get(confirmRestart ? "options-restart-confirm" : "options-restart"), confirmRestart, () => {
				if (confirmRestart)
					game.RestartStory();
				confirmRestart = !confirmRestart;
			}));

			// Credits opens another screen, so the focus check in HandleInputs skips the rebuild
			// for it.
			addRow(new Tuple<string, bool, Action>(Constants.Get("options-credits"), false, () => Manager.AddScreen(new CreditsScreen.CreditsScreen(false), true, true)),
				new Tuple<string, bool, Action>(Constants.Get("options-rating"), false, game.OpenStorePage),
				new Tuple<string, bool, Action>(Constants.Get("options-achievements"), false, () => TheGame.AchievementManager.ShowAchievements(game)));

			// Set before the list's first update, so maxYTranslation already sees the full content
			// height.
			list.ContentHeight = y;
			list.Update(new GameTime());
		}

		/// <summary>
		/// The button counts as chosen when value equals current. Its action sets the value through
		/// the delegate and stores its number as text; Quick, for example, is stored as
		/// ((int)Quick).ToString().
		/// </summary>
		private Tuple<string, bool, Action> speedChoice(string key, Configuration.SpeedType value, Configuration.SpeedType current, string configurationKey, Action<Configuration.SpeedType> set)
		{
			return new Tuple<string, bool, Action>(Constants.Get(key), value == current, () => {
				set(value);
				game.ChangeConfiguration(configurationKey, ((int)value).ToString());
			});
		}

		private Tuple<string, bool, Action> fontSizeChoice(string key, Configuration.FontSizes value)
		{
			return new Tuple<string, bool, Action>(Constants.Get(key), value == Configuration.FontSize, () => {
				// Choosing the size already in use returns before Reset, which would otherwise
				// rebuild every screen for nothing.
				if (value == Configuration.FontSize)
					return;
				Configuration.FontSize = value;
				game.ChangeConfiguration("current-font-size", ((int)value).ToString());
				// Reloads the fonts and rebuilds every screen, this one included.
				game.Reset();
			});
		}

		private Tuple<string, bool, Action> onOff(string key, bool on, string configurationKey, Action<bool> set)
		{
			// The label comes from the current state, and the action flips it, storing "True" or
			// "False" as bool.ToString writes them.
			return new Tuple<string, bool, Action>(Constants.GetOnOff(key, on), on, () => {
				set(!on);
				game.ChangeConfiguration(configurationKey, (!on).ToString());
			});
		}

		private void addTitle(string key, string explanationKey = null)
		{
			GameElement title = new TextGameElement(game, Constants.Get(key), new Point(margin, y), Configuration.DarkGrey, Vector2.Zero, Configuration.GetFontSize("options.title"));
			list.Add(title);
			// The cursor moves to just below the title, plus a third of the margin.
			y = title.Bottom + margin / 3;
			if (explanationKey != null)
			{
				// The explanation wraps within the viewport width minus both margins.
				GameElement explanation = new WrappedTextGameElement(game, Constants.Get(explanationKey), new Point(margin, y), game.Viewport.Width - 2 * margin, Configuration.Grey, null, null, Configuration.GetFontSize("options.explanation"));
				list.Add(explanation);
				y = explanation.Bottom + margin / 3;
			}
		}

		/// <summary>
		/// Lays the choices side by side, all as high as the highest; a chosen one is drawn in the
		/// main colour.
		/// </summary>
		private void addRow(params Tuple<string, bool, Action>[] choices)
		{
			int gap = margin / 3;
			// Integer division: with a viewport 1080 wide, a margin of 60, a gap of 20 and three
			// choices, each button is (1080 - 120 - 40) / 3 = 306 wide.
			int width = (game.Viewport.Width - 2 * margin - (choices.Length - 1) * gap) / choices.Length;
			Button[] row = new Button[choices.Length];
			int height = 0;
			// The first pass finds the tallest button; the second resizes every button to that
			// height before adding it.
			for (int i = 0; i < choices.Length; i++)
			{
				row[i] = new RoundButton(game, 1, choices[i].Item1, null, choices[i].Item2 ? Configuration.MainColor : Color.White,
					choices[i].Item2 ? Color.White : Configuration.DarkGrey, new Point(margin + i * (width + gap), y), width);
				height = Math.Max(height, row[i].Bounds.Height);
			}
			for (int i = 0; i < choices.Length; i++)
			{
				row[i].ResizeAndShift(new Point(width, height));
				list.Add(row[i]);
				buttons.Add(new Tuple<Button, Action>(row[i], choices[i].Item3));
			}
			// The next element starts one full margin below the row.
			y += height + margin;
		}

		public override void UnloadContent()
		{
			header.Dispose();
			list.Dispose();
		}

		public override void UpdateLanguage()
		{
			UnloadContent();
			build(list.Translation);
		}

		public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
		{
			header.HandleInput(touchManager);
			foreach (var button in buttons)
			{
				button.Item1.HandleInput(touchManager);
				// The tap is tested against both the button's bounds and the list's bounds.
				if (touchManager.IsTapped(button.Item1.Bounds, list.Bounds))
				{
					game.Vibrate(true);
					// The action may rebuild the page, which replaces the buttons list.
					button.Item2();
					// A choice that opened another screen or closed this one leaves it as it is.
					if (game.ScreenManager.HasFocus(this))
					{
						UnloadContent();
						build(list.Translation);
					}
					// Returning stops after one action per tap, and the list gets no scroll input
					// in that frame.
					return;
				}
			}
			// The list scrolls only when no button was tapped.
			list.HandleInput(touchManager);
		}

		public override void Update(GameTime gameTime)
		{
			header.Update(gameTime);
			list.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Configuration.BackgroundColor);
			// The list is drawn before the header, so scrolled content passes under the header.
			list.Draw(gameTime, Manager.SpriteBatch);
			header.Draw(gameTime, Manager.SpriteBatch);
		}
	}
}
