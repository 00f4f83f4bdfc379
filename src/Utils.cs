/*
 * Static helpers shared across the game. They cover conversation script parsing, time and date
 * strings, Android logging, message tick toggling, picture lookup and shader parameters. Regexes
 * recognise script commands and speaker lines. The date helpers combine Configuration's
 * per-language formats with localized Constants strings. GetPicture turns a picture name into a
 * content texture, a camera composition or a plain placeholder. LoadEffect returns null while
 * useShader is false, and SetEffectParameter accepts that null, so callers chain the two without
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EMMA.ConversationScreen;
using Java.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EMMA.CameraScreen;

using MediaPlayer = Android.Media.MediaPlayer;
using System.Linq;

namespace EMMA {
	static class Utils {

		/// <summary>
		/// A line that starts "Nour", whitespace, "=" and at least one whitespace is incoming;
		/// anything else is outgoing. "Nour = Hi" gives In, "Nour=Hi" gives Out.
		/// </summary>
		public static ConversationScreen.Message.Direction WhatDirIsThis(String str) {
            return IsNourCheck.IsMatch(str) ? ConversationScreen.Message.Direction.In : ConversationScreen.Message.Direction.Out;
        }

		/// <summary>
		/// Milliseconds since the Unix epoch, from the Java system clock.
		/// </summary>
		public static long Time { get { return Java.Lang.JavaSystem.CurrentTimeMillis(); } }

		/// <summary>
		/// Skips nulls and prefixes each remaining value with a space. Remove then drops the first
		/// space, so Log("a", null, 3) logs "a 3".
		/// </summary>
		public static void Log(params object[] toLog) {
			string aggregator = "";
			foreach (object obj in toLog) {
				if (obj != null)
					aggregator += " " + obj.ToString();
			}
			aggregator = aggregator.Remove(0, 1);
			Log(aggregator);
		}

		/// <summary>
		/// Written at Info level under the tag "EMMA".
		/// </summary>
		public static void Log(string toLog) {
			Android.Util.Log.Info("EMMA", toLog);
		}
		
		/// <summary>
		/// Left-pads to two characters: "7" becomes "07"; longer strings are unchanged.
		/// </summary>
		public static string PadTimeComponent (string timeComponent) {
			return timeComponent.PadLeft(2, '0');
		}

		public static string PadTimeComponent (int timeComponent) {
			return PadTimeComponent(timeComponent.ToString());
		}

		/// <summary>
		/// Expects the "MMdd" form produced by DayID. "0613" yields "13 " followed by the month
		/// text that GetMonth returns for "06".
		/// </summary>
		public static string DayIDToDayString (string dayID) {
			return string.Format ("{0} {1}", dayID.Substring (2, 2), EMMA.Constants.GetMonth (dayID.Substring(0, 2)));
		}

		/// <summary>
		/// Invariant culture keeps the ID digits-only whatever the device locale.
		/// </summary>
		public static string DayID (DateTime date) {
			return date.ToString ("MMdd", CultureInfo.InvariantCulture);
		}

		public static string TimeString (DateTime date) {
			// The format comes from the current language's entry in TimeFormatter, so that
			// language must have one.
			return date.ToString (EMMA.Configuration.TimeFormatter [EMMA.Configuration.CurrentLanguage], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The language's format receives the zero-padded day as {0} and, as {1}, the localized
		/// text for a key such as "month-06".
		/// </summary>
		public static string DateString (DateTime date) {	
			return string.Format (EMMA.Configuration.DateFormatter [EMMA.Configuration.CurrentLanguage], 
				PadTimeComponent (date.Day), 
				EMMA.Constants.Get(string.Format ("month-{0}", PadTimeComponent(date.Month)))
			);
		}

		/// <summary>
		/// Reads a leading two-digit "HH:MM" from each string; trailing text is allowed. Both times
		/// are put on the same fixed day, so only hours and minutes count, and the result is the
		/// absolute gap in minutes with no wrap past midnight. "09:30" to "08:00" gives 90, "23:50"
		/// to "00:10" gives 1420, and a string that does not match gives -1.
		/// </summary>
		public static short TimeDifference (string from, string to) {
			Match match = null;
			DateTime? fromTime = null;
			DateTime? toTime = null;
			if ((match = timeRegex.Match (from)).Success)
				fromTime = new DateTime (2017, 6, 13, int.Parse (match.Groups[1].Value), int.Parse (match.Groups[2].Value), 0);
			if ((match = timeRegex.Match (to)).Success)
				toTime = new DateTime (2017, 6, 13, int.Parse (match.Groups[1].Value), int.Parse (match.Groups[2].Value), 0);
			if (fromTime.HasValue && toTime.HasValue)
				return (short)Math.Abs ((toTime.Value - fromTime.Value).TotalMinutes);
			return -1;
		}

		static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static Regex timeRegex = new Regex(@"^(\d{2}):{1}(\d{2})");
		public static Regex EmptyMessageCheck = new Regex(@"^\s*$");
		/// <summary>
		/// "WAIT 5m BUSY" gives keyword, count "5", unit "m" and the optional status in groups 1 to
		/// 4; French keywords are accepted alike.
		/// </summary>
		public static Regex WaitCmdCheck = new Regex(@"^(WAIT|ATTENDRE){1}\s+(\d+)(s|m|h){1}\s*(BUSY|OCCUPEE|AWAY|ABSENTE)?$");
		/// <summary>
		/// "TIME 9:05" captures hour and minute, one or two digits each, in groups 2 and 3.
		/// </summary>
		public static Regex TcCmdCheck = new Regex(@"^(TIME){1}\s+(\d{1,2}):(\d{1,2})$");
		/// <summary>
		/// Not anchored, so the command may appear anywhere in the line.
		/// </summary>
		public static Regex FakeCmdCheck = new Regex(@"(FAKE|FAUX)\s+(\d+)");
		public static string MusicStopCmd = "STOP";
		public static string MusicEvolveCmd = "EVOLVE";
    	/// <summary>
    	/// Accepts a track number or one of the two keywords, for example "MUSIC 3", "MUSIQUE STOP"
    	/// or "MUSIC EVOLVE".
    	/// </summary>
    	public static Regex MusicCmdCheck = new Regex(string.Format(@"^(MUSIQUE|MUSIC)\s+(\d+|{0}|{1})$", MusicStopCmd, MusicEvolveCmd));
		/// <summary>
		/// Group 1 captures the text after "Nour =", as group 1 of the next regex does after "Majd
		/// =".
		/// </summary>
		public static Regex IsNourCheck = new Regex(@"^Nour\s+=\s+?(.*)");
		public static Regex IsMajdCheck = new Regex(@"^Majd\s+=\s+?(.*)");
		
		public static int[] NotificationIDs = new int[] { 204, 205 };

		/// <summary>
		/// Names, matched on the last path segment, that GetSourceFor treats as 1920x1080 landscape
		/// pictures.
		/// </summary>
		private static string[] landscapePictures = new string[] {
			"citadellealep", "lesbos", "littlesyria", "mines", "neonazis", "nizipcamp", "nourfamillejaber", "ongles", "plagevintimille", "riviere", "ruines", "tag", "tentes", "vintimille"
		};
		private static bool useShader = false;

		/// <summary>
		/// Ratio of the wanted size to the sprite font's native size; if that native size were 48,
		/// a fontSize of 24 would give 0.5.
		/// </summary>
		public static float GetFontScale(float fontSize) {
			return fontSize / Configuration.SpriteFontSize;
		}

		/// <summary>
		/// Any state other than Away or Busy reads as online.
		/// </summary>
		public static string GetNourStateText(NourState state) {
			switch (state) {
				case NourState.Away:
					return Constants.Get ("status-away");
				case NourState.Busy:
					return Constants.Get ("status-busy");
				default:
					return Constants.Get ("status-online");
			}
		}

		/// <summary>
		/// Only sent text and picture messages carry ticks; other message types are left unchanged,
		/// here and in TickMessage.
		/// </summary>
		public static void UnTickMessage (ConversationScreen.Message msg) {
			if (msg is ConversationScreen.TextMessageSent)
				(msg as ConversationScreen.TextMessageSent).UnTick ();
			else if (msg is ConversationScreen.PictureMessageSent)
				(msg as ConversationScreen.PictureMessageSent).UnTick ();
		}

		public static void TickMessage (ConversationScreen.Message msg) {
			if (msg is ConversationScreen.TextMessageSent)
				(msg as ConversationScreen.TextMessageSent).Tick();
			else if (msg is ConversationScreen.PictureMessageSent)
				(msg as ConversationScreen.PictureMessageSent).Tick();
		}
		
		public static EMMA.Droid.MediaPlayer MediaPlayer(Microsoft.Xna.Framework.Game game, params string[] file) {
			// Joins the parts under the content root, so ("music", "1.mp3") becomes
			// RootDirectory/music/1.mp3.
			return new EMMA.Droid.MediaPlayer (Path.Combine(game.Content.RootDirectory, Path.Combine(file)));
		}
		
		/// <summary>
		/// Asset-name suffix: "icon" + _off(false) gives "icon_off", while true leaves the name as
		/// is.
		/// </summary>
		public static string _off(bool b) {
			return b ? "" : "_off";
		}

		public static void AddLines (TheGame game, GameElementContainer container, GameElement reference, Color color) {
			int margin = Configuration.ToRatio (140);
			var tex = game.Content.Load<Texture2D> ("pictos/credits_ligneTitre");
			var size = new Point(Configuration.ToRatio(tex.Bounds.Width), -1);
			PictureGameElement line;
			// The left line is anchored at its right middle, ending margin pixels left of
			// reference but no further right than one line width, and is vertically centered on
			// reference.
			container.Add (line = new PictureGameElement(game, tex, new Point(Math.Min(size.X, reference.Left-margin), reference.Bottom-reference.Bounds.Height/2), size, new Vector2(1, 0.5f)), -1);
			line.SetColor = color;
			// The right line starts margin pixels right of reference but no further left than one
			// line width from the screen edge. It is rotated 180 degrees so it mirrors the left
			// one.
			container.Add (line = new PictureGameElement(game, tex, new Point(Math.Max(game.Viewport.Width-size.X, reference.Right+margin), line.Bottom), size, new Vector2(1, 0)), -1);
			line.SetColor = color;
			line.Rotation = MathHelper.ToRadians (180);
		}

		public static bool IsMapPicture (string pictureName) {
			// Any "selfies/" is removed first, and the "carte" prefix also covers names already
			// starting "cartes/".
			return pictureName != null && pictureName.Replace("selfies/", "").StartsWith("carte");
		}

		public static bool IsPrefixedMapPicture (string pictureName) {
			return pictureName != null && pictureName.Replace("selfies/", "").StartsWith("cartes/");
		}

		public static bool IsSuffixedMapPicture (string pictureName) {
			return IsMapPicture (pictureName) && (pictureName.EndsWith("_V") || pictureName.EndsWith("_H"));
		}

		/// <summary>
		/// Returns a texture at once and, when inBackground is set, also delivers one to that
		/// callback.
		/// </summary>
		public static Texture2D GetPicture (Microsoft.Xna.Framework.Game game, string pictureName, VoidTexture2DDelegate inBackground = null) {
			var pictureNameKey = pictureName;
			// Text after "@" is dropped for loading, but pictureNameKey keeps the full name for
			// the database lookup.
			pictureName = pictureName.Contains ("@") ? pictureName.Split ('@')[0] : pictureName;

			// Map names are normalised to the folder and vertical default, so "carte12" becomes
			// "cartes/carte12_V", while "cartes/carte12_H" is kept.
			if (IsMapPicture(pictureName)) {
				if (!IsPrefixedMapPicture(pictureName))
					pictureName = string.Format("cartes/{0}", pictureName);
				if (!IsSuffixedMapPicture(pictureName))
					pictureName = string.Format("{0}_V", pictureName);
			}

			// Names that do not split into exactly two parts on "-" are content pictures under
			// "selfies/"; names with a single hyphen are camera compositions.
			if (pictureName.Split ('-').Length != 2) {
				// With a callback, returns the plain placeholder at once and delivers the real
				// texture at the next Update, loaded on the game thread, as the content manager is
				// not thread-safe. That recursive call passes no callback, so it loads there.
				if (inBackground != null) {
					((TheGame)game).QueueAction (() => inBackground (GetPicture (game, pictureName)));
					return Configuration.PlainColor;
				}
				try {
					return game.Content.Load<Texture2D> (string.Format ("selfies/{0}", pictureName));
				} catch (ContentLoadException) {
					return Configuration.PlainColor;
				}
			}

			var tex = CameraComposition.GetFromDatabase (game, pictureName, pictureNameKey);
			// For compositions the callback is invoked right away, on the calling thread.
			if (inBackground != null) inBackground (tex);
			return tex;
		}

		public static Rectangle GetSourceFor (string pictureName, TheGame game) {
			// Null names and names containing "-" use the viewport size; other names are landscape
			// when listed and portrait 1080x1920 otherwise.
			if (pictureName == null || pictureName.IndexOf ("-")>=0)
				return new Rectangle(Point.Zero, game.Viewport.Size);
			if (landscapePictures.Contains (pictureName.Split('/').Last ()))
				return new Rectangle (0, 0, 1920, 1080);
			return new Rectangle (0, 0, 1080, 1920);
		}

		public static Effect LoadEffect (ContentManager content, string name) {
			if (useShader)
				return content.Load<Effect> (name);
			return null;
		}

		/// <summary>
		/// Returns the effect so callers can reassign it in a chain; a null effect is returned
		/// untouched.
		/// </summary>
		public static Effect SetEffectParameter (Effect effect, string parameterName, Vector2 parameterValue) {
			if (effect != null)
				effect.Parameters[parameterName].SetValue(parameterValue);
			return effect;
		}

		public static Effect SetEffectParameter (Effect effect, string parameterName, float parameterValue) {
			if (effect != null)
				effect.Parameters[parameterName].SetValue(parameterValue);
			return effect;
		}
	}
}
