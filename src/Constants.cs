/*
 * Lazily loads localized strings from a per-language JSON file into a singleton and returns them
 * by key for Configuration.CurrentLanguage. When the current language has no table, Get clears
 * every table before loading that language, so only one language stays loaded at a time.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
using System.IO;
using System.Json;

namespace EMMA
{
	internal class Constants
	{
		private static Constants instance = null;
		private Dictionary<string, Dictionary<string, string>> constants;

		private Constants()
		{
			this.constants = new Dictionary<string, Dictionary<string, string>>();
			this.loadNewLanguage(Configuration.CurrentLanguage);
		}

		/// <summary>
		/// A missing file is swallowed before the language's table is created, so a later lookup
		/// for that language fails. Only string-valued top-level entries are kept. ToString returns
		/// their JSON-encoded text, so the surrounding quotes are trimmed, and escaped quotes and
		/// \n escapes are turned back into characters.
		/// </summary>
		private void loadNewLanguage(string language)
		{
			try
			{
				JsonValue json;
				using (var reader = new StreamReader(TitleContainer.OpenStream("Content/constants/constants-" + language + ".json")))
					json = JsonValue.Load(reader);
				this.constants[language] = new Dictionary<string, string>();
				if (json.JsonType == JsonType.Object)
				{
					JsonObject jsonObject = json as JsonObject;
					foreach (var key in jsonObject.Keys)
					{
						if (jsonObject[key].JsonType == JsonType.String)
						{
							this.constants[language][key] = jsonObject[key].ToString().Trim('"').
								Replace("\\\"", "\"").
								Replace("\\n", Environment.NewLine);
						}
					}
				}
			}
			catch (FileNotFoundException e)
			{
			}
		}

		/// <summary>
		/// An empty key returns "" without loading anything. In Large mode, "options-vibration" is
		/// replaced by fixed text and "options-rating" is cut at its first space; a rating value
		/// with no space makes Substring throw.
		/// </summary>
		public static string Get(string key)
		{
			if (key.Length == 0)
				return "";
			if (Constants.instance == null)
				Constants.instance = new Constants();
			if (!Constants.instance.constants.ContainsKey(Configuration.CurrentLanguage))
			{
				Constants.instance.constants.Clear();
				Constants.instance.loadNewLanguage(Configuration.CurrentLanguage);
			}
			string value = Constants.instance.constants[Configuration.CurrentLanguage][key];
			if (Configuration.FontSize == Configuration.FontSizes.Large)
			{
				if (key == "options-vibration")
				{
					value = "Vibr.";
				}
				else if (key == "options-rating")
				{
					value = value.Substring(0, value.IndexOf(" "));
				}
			}
			return value;
		}

		public static string GetOnOff(string key, bool onoff, string separator = " ")
		{
			// If Get(key) is "Sound" and onoff is true, the result is "Sound", the separator, then
			// the options-on text.
			return string.Format("{0}{1}{2}", Get(key), separator, Get(onoff ? "options-on" : "options-off"));
		}

		public static string GetMonth(int month)
		{
			return GetMonth(Utils.PadTimeComponent(month));
		}
		/// <summary>
		/// Two-character input is used directly in the key. Any other length is parsed as an int
		/// and passed through the int overload, which pads it and comes back here.
		/// </summary>
		public static string GetMonth(string month)
		{
			return month.Length != 2 ? GetMonth(int.Parse(month)) : Get(string.Format("month-{0}", month));
		}

		/// <summary>
		/// U+00A0, the no-break space.
		/// </summary>
		public static string NonBreakingSpace { get => char.ConvertFromUtf32(160); }
	}
}
