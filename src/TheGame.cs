using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections;
using EMMA.ConversationScreen;
using EMMA.IntroScreen;
using EMMA.Droid;

namespace EMMA
{
	/// <summary>
	/// Base game; platform subclasses supply vibration, store, analytics and links.
	/// </summary>
	abstract class TheGame : Game
	{
		/**
		 * Fonts available
		 */
		internal IDictionary<string, SpriteFont> Fonts;
		protected GraphicsDeviceManager graphics;
		private int backBufferHeight;
		/**
		 * Used to constant size
		 * Use SpriteBatch.Begin(transformMatrix: ...) if you want to use the full width area for any object
		 */
		protected Rectangle viewport;
		internal ScreenManager ScreenManager;
		internal ConversationScreen.ConversationScreen ConversationScreen;

		/**
		 * Usefull when we need to execute actions in
		 * the main thread, such as display a view
		 */
		System.Collections.Concurrent.ConcurrentQueue<System.Action> actionQueue;
		
		private MusicManager musicManager;
		
		#region Internal
		/**
		 * Vibrate
		 * ONLY FOR ANDROID
		 */
		public abstract void Vibrate(bool sound = false);
		public virtual bool CanVibrate { get { return true; } }

		/**
		 * OpenStorePage
		 *
		 * Open this game page on the Android / iOS store
		 */
		public abstract void OpenStorePage();

		/**
		 * LogAnalyticsEvent
		 *
		 * Store game analytics
		 */
		public abstract void LogAnalyticsEvent(string eventName, string statName, string statValue);
		#endregion

		#region Getter
		internal SpriteFont MainFont
		{
			get
			{
				// Return the first font possible
				return Fonts.ContainsKey("Regular") ? Fonts["Regular"] : null;
			}
		}

		/**
		 * Viewport accessor
		 */
		public Rectangle Viewport { get { return viewport; }}

		public MusicManager MusicManager { get { return musicManager; } }

		public static IAchievementManager AchievementManager;
		#endregion

		#region Initialization
		public TheGame()
		{
			actionQueue = new System.Collections.Concurrent.ConcurrentQueue<System.Action>();
			musicManager = new MusicManager(this);
			Fonts = new Dictionary<string, SpriteFont>();
			graphics = new GraphicsDeviceManager(this)
			{
				PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8
			};

			Content.RootDirectory = "Content";

			// By default we will use Portrait orientation.
			// Games can override this to allow other orientations.
			graphics.SupportedOrientations = DisplayOrientation.Portrait;
			graphics.IsFullScreen = true;

			// Register the gestures used by the game
			TouchPanel.EnabledGestures = GestureType.Tap | GestureType.Flick | GestureType.FreeDrag | GestureType.Pinch | GestureType.PinchComplete;

			// Take the back buffer height and get our scale ratio for the fonts
			backBufferHeight = graphics.PreferredBackBufferHeight;
			// Keys are copied into lists because the dictionary values are rewritten inside the
			// loop.
			foreach (var fontSize in new List<Configuration.FontSizes>(Configuration.Fonts.Keys))
			{
				foreach (var fontFamily in new List<string>(Configuration.Fonts[fontSize].Keys))
				{
					// Original font were designed for ratio 1080
					// Just change the font size proportionnaly
					// 
					// Current Device : 800
					// Original : 60
					// Hence 800 * 60 / 1080 => 44
					Configuration.Fonts[fontSize][fontFamily] = (backBufferHeight * Configuration.Fonts[fontSize][fontFamily]) / 1080;
				}
			}

			// Just the same as above, but returns a decimal :
			// add a function in Configuration
			// that can be callable from anywhere
			Configuration.ToRatio_ = (decimal x) => {
				// Original : 1038
				// Ratio : 1080
				// Device : 800
				
				// 1038 * (800 / 1080)
				// 1038 * 0.7407
				// ~ 768
				return (backBufferHeight * x) / 1080;
			};
		}

		/**
		 * Get the default device viewport,
		 * ie the rectangle that represents the device
		 * screen
		 * Might not be 0x0 - (Width x Height)
		 */
		protected virtual Rectangle getViewport()
		{
			return new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
		}

		public virtual void EnableLandscape()
		{
			graphics.SupportedOrientations = DisplayOrientation.Portrait | DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
			graphics.ApplyChanges();
		}

		public virtual void DisableLandscape()
		{
			graphics.SupportedOrientations = DisplayOrientation.Portrait;
			graphics.ApplyChanges();
		}

		public Screen IntroOrConversationScreen()
		{
			// If this game has been already started
			return (Database.GetDB().GetCurrentSave() != null) ? CreateConversationScreen() : new IntroScreen.IntroScreen();
		}

		public virtual ConversationScreen.ConversationScreen CreateConversationScreen()
		{
			ConversationScreen = new AndroidConversationScreen();
			return ConversationScreen;
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			// base.Initialize runs LoadContent, so settings and fonts are loaded before the screen
			// manager starts.
			base.Initialize();

			// Middleware setup
			viewport = getViewport();
			ScreenManager = newScreenManager();
			Components.Add(ScreenManager);
			ScreenManager.Initialize();

			// Start the splash screen,
			// that contains a single image
			ScreenManager.AddScreen(new SplashScreen.SplashScreen(this), true, true);

			// Created after the first screen, so early screens find no achievement manager.
			AchievementManager = new AndroidAchievementManager();
		}

		protected virtual ScreenManager newScreenManager()
		{
			return new ScreenManager(this);
		}
		#endregion

		#region Content Management
		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			// Mandatory
			Database db = Database.GetDB();

			// Each setting falls back to its default and writes it back when missing, so later
			// reads find the key.
			try
			{
				Configuration.CurrentLanguage = db.GetConfiguration("current-language");
			}
			catch (KeyNotFoundException)
			{
				db.SetConfiguration("current-language", Configuration.CurrentLanguage);
			}

			try
			{
				// Only a missing key is caught; a stored value that fails to parse throws.
				Configuration.Time = (Configuration.SpeedType)Int32.Parse(db.GetConfiguration("current-time"));
			}
			catch (KeyNotFoundException)
			{
				db.SetConfiguration("current-time", ((int)Configuration.Time).ToString());
			}
			
			try
			{
				Configuration.Speed = (Configuration.SpeedType)Int32.Parse(db.GetConfiguration("current-speed"));
			}
			catch (KeyNotFoundException)
			{
				db.SetConfiguration("current-speed", ((int)Configuration.Speed).ToString());
			}
			
			try
			{
				Configuration.FontSize = (Configuration.FontSizes)Int32.Parse(db.GetConfiguration("current-font-size"));
			}
			catch (KeyNotFoundException)
			{
				// These device models get a Large default font size, only the first time, when no
				// setting is stored.
				if (Android.OS.Build.Model.Contains("G950") || Android.OS.Build.Model.Contains("G955"))
				{
					Configuration.FontSize = Configuration.FontSizes.Large;
				}
				db.SetConfiguration("current-font-size", ((int)Configuration.FontSize).ToString());
			}

			try
			{
				Configuration.Sound = Boolean.Parse(db.GetConfiguration("sound-on-off"));
			}
			catch (KeyNotFoundException)
			{
				db.SetConfiguration("sound-on-off", Configuration.Sound.ToString());
			}
			
			try
			{
				Configuration.Music = Boolean.Parse(db.GetConfiguration("music-on-off"));
			}
			catch (KeyNotFoundException)
			{
				db.SetConfiguration("music-on-off", Configuration.Music.ToString());
			}
			
			try
			{
				Configuration.Vibration = Boolean.Parse(db.GetConfiguration("vibration-on-off"));
			}
			catch (KeyNotFoundException)
			{
				db.SetConfiguration("vibration-on-off", Configuration.Vibration.ToString());
			}
			
			// Configuration's variables
			Configuration.PlainColor = Content.Load<Texture2D>("1x1");
			Configuration.MessageMasks = new Texture2D[]{
				Content.Load<Texture2D>("masks/corner3"),
				Content.Load<Texture2D>("masks/corner25")
			};

			// Diminish font size if Galaxy S8 for example
			string fontPrefix = "";
			Configuration.SpriteFontSize = 44;
			// Half-size fonts are used only on small screens with Small chosen, twice-size only on
			// larger screens with Large.
			if (backBufferHeight / 1080f <= 0.6f)
			{
				if (Configuration.FontSize == Configuration.FontSizes.Small)
				{
					Configuration.SpriteFontSize /= 2;				
					fontPrefix = "Half-";
				}
			}
			else if (Configuration.FontSize == Configuration.FontSizes.Large)
			{
				// Double font size for High Resolution device
				Configuration.SpriteFontSize *= 2;
				fontPrefix = "Twice-";
			}
			
			// Adding fails if the key exists, so Fonts must be cleared before LoadContent runs
			// again, as Reset does.
			Fonts.Add("Regular", Content.Load<SpriteFont>($"fonts/{fontPrefix}Main-font"));
			Fonts.Add("End", Content.Load<SpriteFont>($"fonts/{fontPrefix}End-font"));
			Fonts.Add("Credits", Content.Load<SpriteFont>($"fonts/{fontPrefix}Credits-font"));
			Fonts.Add("Credits-Bold", Content.Load<SpriteFont>($"fonts/{fontPrefix}Credits-font-Bold"));
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// game-specific content.
		/// </summary>
		protected override void UnloadContent()
		{
			base.UnloadContent();
			Configuration.PlainColor.Dispose();
		}
		#endregion

		#region Interaction
		public void Choose()
		{
			if (ConversationScreen != null)
				ConversationScreen.Choose();
		}

		public void ChangeLanguage(string newLanguage)
		{
			Configuration.CurrentLanguage = newLanguage;
			Database.GetDB().SetConfiguration("current-language", Configuration.CurrentLanguage);

			ScreenManager.ForEachScreen((screen) =>
			{
				screen.UpdateLanguage();
			});
		}

		public void ChangeConfiguration(string key, string value)
		{
			Database.GetDB().SetConfiguration(key, value);
		}

		/// <summary>
		/// Restart the story
		/// Clean the story and conversation screen
		/// </summary>
		public virtual void RestartStory()
		{
			// Hard stop music
			musicManager.HardStop();

			// Restart
			Database.GetDB().Reset();
			// Screens are removed only when a conversation existed.
			if (ConversationScreen != null)
			{
				ScreenManager.RemoveAllScreens();
				ConversationScreen = null;
			}

			// Fully restart the double page view (free some memory)
			ScreenManager.ResetSpriteBatch();

			// Restart intro, ie play a intro screen no matter what
			ScreenManager.AddScreen(IntroOrConversationScreen(), true, false);
		}

		/// <summary>
		/// Removes screens, reloads content and restarts the conversation from the current story
		/// state.
		/// </summary>
		public void Reset()
		{
			ScreenManager.ForEachScreen((screen) =>
			{
				ScreenManager.RemoveScreen(screen);
			});

			// All of the font would have been disposed by the Content Manager
			Fonts.Clear();

			// Reload current font and texture
			LoadContent();
			
			ScreenManager.AddScreen(CreateConversationScreen(), true, false);
			ConversationScreen.Start();
		}

		public void RestartFrom(short locationID)
		{
			// Does nothing when no save exists at that location.
			Save? save = Database.GetDB().GetFirstSaveAtLocation(locationID);
			
			if (save != null)
			{
				// Place the story to the given location and at the save
				ConversationScreen.Story.RestartFromPoint(locationID, save.Value);
				
				// Clean all of the messages on the screen but do not hard stop the music
				// since it will be setup again by the message handler
				Reset();
			}
		}
		#endregion

		/// <summary>
		/// Queued actions run on the game thread at the start of the next Update.
		/// </summary>
		public void QueueAction(System.Action action)
		{
			actionQueue.Enqueue(action);
		}

		public virtual void ToBackground()
		{
			// Music must be stopped in the background
			// Or the HardRestart will be called and the music as well
			musicManager.HardStop();

			// ScreenManager is null until Initialize has run.
			if (ScreenManager != null)
				ScreenManager.ToBackground();
		}

		public virtual void ToForeground()
		{
			if (ScreenManager != null)
				QueueAction(ScreenManager.ToForeground);
		}

		protected override void Update(GameTime gameTime)
		{
			// Actions queued while draining also run in the same frame.
			while (actionQueue.TryDequeue(out System.Action action))
				action();
			
			base.Update(gameTime);
		}

		/**
		 * Play a sound once, but only
		 * if sound is checked
		 */
		public void PlaySound(string sfx)
		{
			// Loads through Content each time; the content manager serves repeated loads of the
			// same asset.
			if (Configuration.Sound)
				Content.Load<SoundEffect>($"sfx/{sfx}").Play();
		}

		public void PlayValidationSound()
		{
			PlaySound("snd__UI_validate_merged");
		}

		public int UpdateMusic(int id)
		{
			return musicManager.Change(id);
		}

		/**
		 * This function is used to read literature
		 * It launches the default browser
		 */
		public virtual void OpenLink(string url)
		{
			
		}
	}
}
