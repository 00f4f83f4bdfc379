using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EMMA.Tests
{
	/// <summary>
	/// One game per test process, started through MainActivity as Android does (with HOME in a fresh
	/// temporary folder), then driven frame by frame with a synthetic clock.
	/// </summary>
	static class TestHost
	{
		static TheGame game;
		static TimeSpan total;
		static readonly MethodInfo doUpdate = typeof(Game).GetMethod("DoUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly MethodInfo doDraw = typeof(Game).GetMethod("DoDraw", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly MethodInfo runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
		static object platform;
		static MethodInfo pumpEvents;

		/// <summary>The first screen shown once the game had started.</summary>
		internal static Screen FirstScreen;
		static readonly string[] settingKeys = { "current-language", "current-time", "current-speed", "current-font-size", "sound-on-off", "music-on-off", "vibration-on-off" };
		static string[] firstSettings;

		public static TheGame Game
		{
			get
			{
				if (game == null)
				{
					string home = Path.Combine(Path.GetTempPath(), "emma-test-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					Environment.SetEnvironmentVariable("HOME", home);
					Assert.True(Host.Program.Launch(), "the activity did not ask the game to run");
					game = (TheGame)AndroidPlatform.Game;
					// The first frame initializes the game (content, screen manager, splash screen).
					game.RunOneFrame();
					game.ScreenManager.ForEachScreen(s => FirstScreen ??= s);
					firstSettings = Array.ConvertAll(settingKeys, Database.GetDB().GetConfiguration);
					// DesktopGL's loop reads the window's events (focus, devices) before each frame.
					platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
					pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
				}
				return game;
			}
		}

		/// <summary>Runs frames of <paramref name="ms"/> milliseconds each: Update then Draw.</summary>
		public static void Step(int frames = 1, double ms = 16)
		{
			var g = Game;
			for (int i = 0; i < frames; i++)
			{
				var elapsed = TimeSpan.FromMilliseconds(ms);
				total += elapsed;
				var time = new GameTime(total, elapsed);
				pumpEvents.Invoke(platform, null);
				doUpdate.Invoke(g, new object[] { time });
				doDraw.Invoke(g, new object[] { time });
				// As DesktopGL's loop does after each frame: the work worker threads queued for this one.
				runQueued.Invoke(null, null);
			}
		}

		/// <summary>A finger pressed for one frame then lifted at this screen position, through the
		/// same path as the mouse; the next frame sees the tap.</summary>
		public static void Tap(Vector2 position)
		{
			AndroidPlatform.Touch(TouchLocationState.Pressed, position);
			Step();
			AndroidPlatform.Touch(TouchLocationState.Released, position);
		}

		/// <summary>A private field of an object, looked up through its base classes.</summary>
		internal static T Field<T>(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) is FieldInfo f)
					return (T)f.GetValue(o);
			return default(T);
		}

		/// <summary>The newest message shown by a conversation screen, or null before the first.</summary>
		internal static GameElement LastMessage(ConversationScreen.ConversationScreen screen)
		{
			var messages = Field<object>(screen, "messages");
			var days = Field<System.Collections.Generic.IDictionary<string, ConversationScreen.DayOfMessages>>(messages, "byDay");
			var id = Field<string>(messages, "lastDayID");
			return id != null && days.ContainsKey(id) ? days[id].LastMessage : null;
		}

		/// <summary>A conversation screen added as the game adds it, playing the given compiled story
		/// (else the game's own), with fresh saves unless it resumes.</summary>
		internal static ConversationScreen.ConversationScreen Conversation(string story = null, bool resume = false)
		{
			var g = Game;
			if (!resume)
				Fresh();
			Step();
			g.ScreenManager.RemoveAllScreens();
			Step();
			var screen = g.CreateConversationScreen();
			g.ScreenManager.AddScreen(screen, true, false);
			if (story != null)
				screen.Story.LoadContent(story);
			screen.Start();
			return screen;
		}

		/// <summary>As a first start: the saves dropped, the first start's settings back (read again by
		/// the game with its fonts), the music stopped and the screens restarted.</summary>
		public static void Fresh()
		{
			var g = Game;
			var db = Database.GetDB();
			db.Reset();
			for (int i = 0; i < settingKeys.Length; i++)
				db.SetConfiguration(settingKeys[i], firstSettings[i]);
			g.Fonts.Clear();
			typeof(TheGame).GetMethod("LoadContent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, null);
			g.MusicManager.HardStop();
			g.ScreenManager.RemoveAllScreens();
			g.ConversationScreen = null;
			g.ScreenManager.AddScreen(g.IntroOrConversationScreen(), true, false);
		}
	}
}
