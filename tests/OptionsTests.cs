/*
 * Drives the options screen by tapping its buttons and checks what it stores, what a restart asks
 * for and how the credits are prerendered. defaults puts a first start's settings in memory.
 * newStart reruns the game's private LoadContent so the stored settings are read back. open adds
 * the screen to a fresh game. tap finds a button by its label, scrolls the private list until the
 * button is in view, then taps its center. The settings test clears every key it stores in
 * finally, since the tests that follow need a first start's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EMMA.Droid;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace EMMA.Tests
{
	public class OptionsTests
	{
		/// <summary>The settings of a first start, in memory only.</summary>
		static void defaults()
		{
			Configuration.CurrentLanguage = "fr";
			Configuration.Speed = Configuration.Time = Configuration.SpeedType.Normal;
			Configuration.Sound = Configuration.Music = Configuration.Vibration = true;
			Configuration.FontSize = Configuration.FontSizes.Small;
		}

		/// <summary>What a new start of the game reads from the stored settings.</summary>
		static void newStart()
		{
			TestHost.Game.Fonts.Clear();
			typeof(TheGame).GetMethod("LoadContent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TestHost.Game, null);
		}

		static OptionsScreen.OptionsScreen open()
		{
			TestHost.Fresh();
			var options = new OptionsScreen.OptionsScreen();
			TestHost.Game.ScreenManager.AddScreen(options, true, true);
			TestHost.Step(2);
			return options;
		}

		/// <summary>Scrolls the list to the button showing this text, then taps it.</summary>
		static void tap(OptionsScreen.OptionsScreen options, string text)
		{
			var button = ((IEnumerable<Tuple<OptionsScreen.Button, Action>>)TestHost.Field<object>(options, "buttons"))
				.Select(b => b.Item1).First(b => ((TextGameElement)TestHost.Field<object>(b, "label")).Text == text);
			var list = (GameElementContainer)TestHost.Field<object>(options, "list");
			var scroll = list.GetType().BaseType.GetField("translation", BindingFlags.NonPublic | BindingFlags.Instance);
			// Sets the container's translation so the button's bottom, without the current scroll,
			// lands one pixel above the list's bottom; Math.Min keeps the value at or below 0, so
			// a button already in view leaves the list unscrolled. With a list bottom of 800 and a
			// button bottom of 1000 at translation 0, the value is 800 - 1000 - 1 = -201.
			scroll.SetValue(list, new Point(0, Math.Min(0, list.Bounds.Bottom - (button.Bottom - ((Point)scroll.GetValue(list)).Y) - 1)));
			// One frame lets the new translation reach the button's bounds before its center is
			// read.
			TestHost.Step(1);
			TestHost.Tap(button.Bounds.Center.ToVector2());
			TestHost.Step(2);
		}

		[Fact]
		public void SettingsChosenOnTheScreenAreStoredAndReadBackAtStart()
		{
			try
			{
				defaults();
				var options = open();
				tap(options, Constants.Get("options-language-en"));
				tap(options, Constants.Get("options-speed-slow"));
				tap(options, Constants.Get("options-time-quick"));
				// Each on/off label is looked up in its on state, so these taps switch sound,
				// music and vibration off.
				tap(options, Constants.GetOnOff("options-sound", true));
				tap(options, Constants.GetOnOff("options-music", true));
				tap(options, Constants.GetOnOff("options-vibration", true));
				// The language is written to the database at once, and music takes effect in
				// Configuration.
				Assert.Equal("en", Database.GetDB().GetConfiguration("current-language"));
				Assert.False(Configuration.Music);
				// Applied through TheGame.Reset, which closes this screen for a new conversation.
				tap(options, Constants.Get("options-font-size-large"));
				Assert.IsType<AndroidConversationScreen>(TestHost.Game.ConversationScreen);

				// Going back to defaults in memory first shows that the values after newStart come
				// from storage, not from what was left in memory.
				defaults();
				newStart();
				Assert.Equal("en", Configuration.CurrentLanguage);
				Assert.Equal(Configuration.SpeedType.Slow, Configuration.Speed);
				Assert.Equal(Configuration.SpeedType.Quick, Configuration.Time);
				Assert.False(Configuration.Sound || Configuration.Music || Configuration.Vibration);
				Assert.Equal(Configuration.FontSizes.Large, Configuration.FontSize);
			}
			finally
			{
				// Leaves a first start's settings, stored, for the tests that follow.
				defaults();
				// Setting each key to null removes the choices made here before newStart reloads.
				foreach (var key in new[] { "current-language", "current-time", "current-speed", "current-font-size", "sound-on-off", "music-on-off", "vibration-on-off" })
					Database.GetDB().SetConfiguration(key, null);
				newStart();
			}
		}

		[Fact]
		public void RestartAsksForConfirmationFirst()
		{
			var options = open();
			Database.GetDB().AddPath(3);
			// The first tap only asks for confirmation, so the stored path remains.
			tap(options, Constants.Get("options-restart"));
			Assert.NotEmpty(Database.GetDB().GetPaths());
			tap(options, Constants.Get("options-restart-confirm"));
			Assert.Empty(Database.GetDB().GetPaths());
		}

		/// <summary>Whether these rows of a prerendered credits strip hold any drawn pixel.</summary>
		static bool drawn(RenderTarget2D strip, int top, int rows)
		{
			// Reads only the requested rows: the strip's width times rows pixels, taken from that
			// rectangle.
			var pixels = new Color[strip.Width * rows];
			strip.GetData(0, new Rectangle(0, top, strip.Width, rows), pixels, 0, pixels.Length);
			// A pixel counts as drawn when its alpha is above 0.
			return pixels.Any(p => p.A > 0);
		}

		[Fact]
		public void TheCreditsArePrerenderedFromTheirFirstTitleToTheirClosingLine()
		{
			var options = open();
			tap(options, Constants.Get("options-credits"));
			CreditsScreen.CreditsScreen credits = null;
			TestHost.Game.ScreenManager.ForEachScreen(s => credits ??= s as CreditsScreen.CreditsScreen);
			var strips = TestHost.Field<RenderTarget2D[]>(credits, "credits");
			// The first 20 rows of the first strip hold the first title.
			Assert.True(drawn(strips[0], 0, 20));
			// The closing line, which shows in the middle of the scroll area once the scroll stops.
			Assert.True(drawn(strips[strips.Length - 1], strips[strips.Length - 1].Height - 20, 20));
		}
	}
}
