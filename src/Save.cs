/*
 * Defines two value types rebuilt from parsed JSON. Save reads short named keys from a JToken, and
 * Selfie reads fixed array positions or takes each field through its second constructor.
 */
using System;
using Newtonsoft.Json.Linq;

namespace EMMA
{
	internal struct Save
	{
		public string InkSave;
		public NourState NourState;
		public DateTime Time;
		public long PausedAt;
		public long TimeElapsed;
		public string LastChoicePath;
		public int PostChoiceMessageNumber;
		public int LastMessageID;

		public Save(JToken json)
		{
			InkSave = (string)json["ctnt"];
			// The stored integer is cast to NourState without a range check.
			NourState = (NourState)(int)json["nstt"];
			// Built from a tick count of 100-nanosecond units, with DateTimeKind left Unspecified.
			Time = new DateTime((long)json["d"]);
			PausedAt = (long)json["pa"];
			TimeElapsed = (long)json["te"];
			LastChoicePath = (string)json["lstc"];
			PostChoiceMessageNumber = (int)json["nm"];
			LastMessageID = (int)json["lmid"];
		}
	}

	internal struct Selfie
	{
		public string Name;
		public int Location;
		public float Rotation;
		public float Translation;
		public Microsoft.Xna.Framework.Vector2 Blur;
		public bool Downloaded;

		/// <summary>
		/// Index 0 is not read. Blur takes X from index 6 and Y from index 5, the reverse of their
		/// storage order. Downloaded is true only when index 7 is 1.
		/// </summary>
		public Selfie(Newtonsoft.Json.Linq.JArray json)
		{
			this.Name = (string)json[1];
			this.Location = (int)json[2];
			this.Rotation = (float)json[3];
			this.Translation = (float)json[4];
			this.Blur = new Microsoft.Xna.Framework.Vector2((float)json[6], (float)json[5]);
			this.Downloaded = (int)json[7] == 1;
		}

		public Selfie(string name, int location, float rotation, float translation, Microsoft.Xna.Framework.Vector2 blur, bool downloaded)
		{
			this.Name = name;
			this.Location = location;
			this.Rotation = rotation;
			this.Translation = translation;
			this.Blur = blur;
			this.Downloaded = downloaded;
		}
	}
}
