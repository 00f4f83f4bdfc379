/*
 * Holds process-wide mutable settings that the rest of the program reads directly: palette colors,
 * font-size tables, the language list with its time and date formats, speed modes and audio and
 * vibration toggles. FontSize and CurrentLanguage pick which entry of the lookup tables applies,
 * so changing either one changes what later lookups return. ToRatio_ must be assigned before any
 * ToRatio overload is called, because each overload forwards to it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace EMMA
{
	internal static class Configuration
	{
		public const bool DisableMidwayRestart = true;

		public static Color DarkGrey = new Color(60, 60, 60);
		public static Color FooterGrey = new Color(92, 92, 90);
		public static Color Grey = new Color(145, 145, 145);
		public static Color LightGrey = new Color(191, 191, 191);
		public static Color LightLightGrey = new Color(226, 226, 226);

		public static Color MainColor = DarkGrey;
		public static Color BackgroundColor = new Color(242, 242, 242);
		public static Color NourColor = new Color(245, 228, 206);
		public static Color MajdColor = Color.White;

		public static Texture2D PlainColor;
		public static Texture2D[] MessageMasks;
		/// <summary>
		/// Four flip combinations in the order none, horizontal, both, vertical, so an index into
		/// this array picks one orientation.
		/// </summary>
		public static SpriteEffects[] MaskEffects = new SpriteEffects[] { SpriteEffects.None, SpriteEffects.FlipHorizontally, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically,  SpriteEffects.FlipVertically };

		public static int ActiveFont = 0;
		public static int SpriteFontSize = 44;

		public enum FontSizes
		{
			Small = 0,
			Large = 1,
		}
		public static FontSizes FontSize = FontSizes.Small;
		/// <summary>
		/// GetFontSize indexes the current mode's table directly, so both modes need the same keys.
		/// A key missing from only one mode throws KeyNotFoundException only after switching to
		/// that mode. For example, "message" gives 40 in Small and 61 in Large.
		/// </summary>
		public static Dictionary<FontSizes, Dictionary<string, int>> Fonts = new Dictionary<FontSizes, Dictionary<string, int>>()
		{
			{
				FontSizes.Small,
				new Dictionary<string, int>()
				{
					{ "header.name", 54 },
					{ "header.status", 41},
					{ "message", 40 },
					{ "message.intro", 41 },
					{ "message.time", 26 },
					{ "message.date", 26 },
					{ "options.title", 41 },
					{ "options.explanation", 35 },
					{ "options.button", 40 },
					{ "credits", 35 }
				}
			},
			{
				FontSizes.Large,
				new Dictionary<string, int>()
				{
					{ "header.name", 54 },
					{ "header.status", 41},
					{ "message", 61 },
					{ "message.intro", 63 },
					{ "message.time", 40 },
					{ "message.date", 40 },
					{ "options.title", 41 },
					{ "options.explanation", 35 },
					{ "options.button", 55 },
					{ "credits", 35 }
				}
			}
		};

		/// <summary>
		/// Looks up the table for the current FontSize first and then the key inside it, and throws
		/// KeyNotFoundException for an unknown key.
		/// </summary>
		public static int GetFontSize(string key)
		{
			return Fonts[FontSize][key];
		}

		/// <summary>
		/// The first entry is the default language. The formatter tables below are keyed through
		/// these indexes, so reordering the array changes which language gets which format.
		/// </summary>
		public static string[] Languages = new string[] { "fr", "en", "de", "es", "it" };
		public static string CurrentLanguage = Configuration.Languages[0];

		/// <summary>
		/// DateTime custom format strings: English uses a 12-hour clock with an AM/PM designator,
		/// and the other languages use a 24-hour clock.
		/// </summary>
		public static Dictionary<string, string> TimeFormatter = new Dictionary<string, string>{
			{ Configuration.Languages[0], "HH:mm" },
			{ Configuration.Languages[1], "hh:mm tt" },
			{ Configuration.Languages[2], "HH:mm" },
			{ Configuration.Languages[3], "HH:mm" },
			{ Configuration.Languages[4], "HH:mm" },
		};
		/// <summary>
		/// Composite format strings with two arguments. For arguments a and b, English yields "b a"
		/// while the other languages yield "a b".
		/// </summary>
		public static Dictionary<string, string> DateFormatter = new Dictionary<string, string>{
			{ Configuration.Languages[0], "{0} {1}" },
			{ Configuration.Languages[1], "{1} {0}" },
			{ Configuration.Languages[2], "{0} {1}" },
			{ Configuration.Languages[3], "{0} {1}" },
			{ Configuration.Languages[4], "{0} {1}" },
		};

		/// <summary>
		/// The underlying values are 1, 2 and 4 for Slow, Normal and Quick, so each step doubles
		/// the number.
		/// </summary>
		public enum SpeedType
		{
			Normal = 2,
			Slow = 1,
			Quick = 4,
		}
		public static SpeedType Time = SpeedType.Normal;
		public static SpeedType Speed = SpeedType.Normal;

		public static bool Sound = true;
		public static bool Music = true;
		public static bool Vibration = true;

		public delegate decimal ToRatioDelegate(decimal x);
		/// <summary>
		/// Stays null until assigned, and every ToRatio overload calls it without checking.
		/// </summary>
		public static ToRatioDelegate ToRatio_;
		public static decimal ToRatio(decimal x)
		{
			return ToRatio_(x);
		}
		/// <summary>
		/// p.X and p.Y are ints, so this calls the int overload, and each coordinate is truncated
		/// after scaling.
		/// </summary>
		public static Point ToRatio(Point p)
		{
			return new Point(ToRatio(p.X), ToRatio(p.Y));
		}
		/// <summary>
		/// The decimal-to-int cast truncates toward zero: 12.7 becomes 12 and -12.7 becomes -12.
		/// </summary>
		public static int ToRatio(int x)
		{
			return (int)ToRatio_(x);
		}
	}
}
