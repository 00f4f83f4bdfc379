// Stand-in for MonoGame's Android platform layer (MonoGame.Framework.Android): AndroidGameActivity,
// the static Game.Activity, the game's View registered as a service, Game.Run returning at once with
// the loop started by the host once the activity has resumed, and the screen's touches fed to
// TouchPanel (here from the mouse). It also lets the host play the phone each frame: the main
// thread's queue, the window's focus as the activity's lifecycle, the arrow keys as the orientation
// sensor, Escape as the back key (a virtual SDL game controller whose Back button MonoGame reads as
// GamePad Back, as it reports Android's back key), due alarms. A Portrait game gets a portrait back
// buffer (its short side across), as on a phone; it shows in a window, not full screen, since under
// Xvfb with no window manager a full-screen window keeps its first (landscape) size.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.App;
using Android.Views;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
	public static class AndroidGameExtensions
	{
		static Activity activity;

		extension(Game)
		{
			/// <summary>The activity the game runs in.</summary>
			public static Activity Activity { get => activity; set => activity = value; }
		}
	}

	public class AndroidGameActivity : Activity
	{
		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			Game.Activity = this;
			base.OnCreate(savedInstanceState);
		}
	}

	public static class AndroidPlatform
	{
		/// <summary>The game created in the activity.</summary>
		public static Game Game { get; private set; }
		/// <summary>Set once the game asked to run; the host then starts the loop.</summary>
		public static bool RunRequested { get; private set; }

		static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
		static int touchId;
		static IntPtr pad;
		const string SDL = "libSDL2-2.0.so.0";
		[DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
		[DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
		[DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
		[DllImport(SDL)] static extern void SDL_JoystickUpdate();
		static Activity act => global::Microsoft.Xna.Framework.Game.Activity;

		/// <summary>What MonoGame's Android Game constructor does: creates the game's View and registers
		/// it as a service, and hooks the platform's input.</summary>
		public static void Attach(Game game)
		{
			Game = game;
			RunRequested = false;
			game.Services.AddService(typeof(View), new View());
			var graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
			if (graphics.SupportedOrientations == DisplayOrientation.Portrait)
			{
				(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight) = (graphics.PreferredBackBufferHeight, graphics.PreferredBackBufferWidth);
				graphics.IsFullScreen = false;
			}
			game.Components.Add(new Phone(game));
			// A game controller (type 1) with the standard buttons; button 4 is Back.
			if (pad == IntPtr.Zero)
				pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
			game.Deactivated += (s, e) => { if (act.Resumed) act.Perform("pause", "stop"); };
			game.Activated += (s, e) => { if (act.Stopped) act.Perform("restart", "start", "resume"); };
			game.Exiting += (s, e) => { if (act.Resumed) act.Perform("pause", "stop"); };
		}

		/// <summary>Android's Game.Run: returns at once, the loop starts after the activity resumed.</summary>
		public static void Run(Game game) { RunRequested = true; }

		/// <summary>A finger on the screen: pressed, moved or released at a window position.</summary>
		public static void Touch(TouchLocationState state, Vector2 position)
		{
			if (state == TouchLocationState.Pressed)
				touchId++;
			addEvent.Invoke(null, new object[] { touchId, state, position });
		}

		/// <summary>The back key pressed or let go; GamePad Back reads it from now on.</summary>
		public static void Back(bool pressed)
		{
			SDL_JoystickSetVirtualButton(pad, 4, (byte)(pressed ? 1 : 0));
			SDL_JoystickUpdate();
		}

		// SDL's events, watched as they arrive so that a click shorter than a frame still counts.
		delegate int EventFilter(IntPtr userdata, IntPtr sdlEvent);
		[DllImport(SDL)] static extern void SDL_AddEventWatch(EventFilter filter, IntPtr userdata);
		static readonly EventFilter watch = OnSdlEvent;
		static readonly Queue<(int type, Vector2 at)> events = new Queue<(int, Vector2)>();
		const int KeyDown = 0x300, KeyUp = 0x301, MouseMotion = 0x400, MouseDown = 0x401, MouseUp = 0x402, Escape = 41;

		static int OnSdlEvent(IntPtr userdata, IntPtr e)
		{
			int type = Marshal.ReadInt32(e);
			var at = new Vector2(Marshal.ReadInt32(e, 20), Marshal.ReadInt32(e, 24));
			bool left = type == MouseMotion ? (Marshal.ReadInt32(e, 16) & 1) != 0 : Marshal.ReadByte(e, 16) == 1;
			bool escape = (type == KeyDown || type == KeyUp) && Marshal.ReadInt32(e, 16) == Escape && Marshal.ReadByte(e, 13) == 0;
			if (escape || left && (type == MouseDown || type == MouseUp || type == MouseMotion))
				lock (events)
					events.Enqueue((type, at));
			return 1;
		}

		class Phone : GameComponent
		{
			bool ignoreClick;

			public Phone(Game game) : base(game) { SDL_AddEventWatch(watch, IntPtr.Zero); }

			public override void Update(GameTime gameTime)
			{
				Android.OS.Looper.Drain();
				var context = Android.App.Application.Context;
				((AlarmManager)context?.GetSystemService(Android.Content.Context.AlarmService))?.FireDue(Java.Lang.JavaSystem.CurrentTimeMillis());

				var keys = Keyboard.GetState();
				float turn = (keys.IsKeyDown(Keys.Right) ? 1 : 0) - (keys.IsKeyDown(Keys.Left) ? 1 : 0);
				if (turn != 0)
					((Android.Hardware.SensorManager)context.GetSystemService(Android.Content.Context.SensorService))
						.Turn(turn * 90f * (float)gameTime.ElapsedGameTime.TotalSeconds);

				// At most one press a frame, so that the game sees it before its release.
				lock (events)
					while (events.TryDequeue(out var e))
					{
						if (e.type == KeyDown || e.type == KeyUp)
							Back(e.type == KeyDown);
						else if (e.type == MouseDown && act.Stopped)
						{
							// The task was in the background: the click brings it back, as its icon would.
							act.Perform("restart", "start", "resume");
							ignoreClick = true;
						}
						else if (e.type == MouseUp && ignoreClick)
							ignoreClick = false;
						else if (!ignoreClick)
							Touch(e.type == MouseDown ? TouchLocationState.Pressed : e.type == MouseUp ? TouchLocationState.Released : TouchLocationState.Moved, e.at);
						if (e.type == KeyDown || e.type == MouseDown)
							break;
					}

				// Android stops the game's loop between OnPause and OnResume: only the phone goes on.
				foreach (var component in Game.Components)
					if (component != this && component is GameComponent other)
						other.Enabled = act.Resumed;
			}
		}
	}
}
