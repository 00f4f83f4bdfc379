/*
 * Loads map data from one JSON file into a lazily created singleton, with tables of (short, uint,
 * uint) triples for points, others and simple paths, plus composite paths that list other path
 * names. Every public accessor creates the instance on first use. Unload clears the tables and
 * drops the instance, so the next access reads the file again. Get(short) sends non-positive ids
 * to the others table by negating them, and Get(string) expands composite paths recursively into a
 * single dictionary.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
using System.IO;
using System.Json;
using System.Linq;

namespace EMMA
{
	internal class MapData
	{
		private static MapData instance = null;
		/// <summary>
		/// GetAllPOIFor filters on Item1. Item2 and Item3 are parsed as unsigned values from array
		/// positions 1 and 2.
		/// </summary>
		private IDictionary<short, Tuple<short, uint, uint>> points;
		private IDictionary<string, Tuple<short, uint, uint>> paths;
		private IDictionary<string, string[]> compositePaths;
		private IDictionary<short, Tuple<short, uint, uint>> others;

		public static IDictionary<short, Tuple<short, uint, uint>> Others
		{
			get
			{
				if (instance == null)
					instance = new MapData();
				return instance.others;
			}
		}

		/// <summary>
		/// A missing file leaves all four tables empty instead of failing. Each section that is
		/// absent or has the wrong JSON type is skipped on its own.
		/// </summary>
		private MapData()
		{
			points = new Dictionary<short, Tuple<short, uint, uint>>();
			paths = new Dictionary<string, Tuple<short, uint, uint>>();
			compositePaths = new Dictionary<string, string[]>();
			others = new Dictionary<short, Tuple<short, uint, uint>>();

			try
			{
				JsonValue json;
				using (var reader = new StreamReader(TitleContainer.OpenStream("Content/constants/map.json")))
					json = JsonValue.Load(reader);
				if (json.JsonType == JsonType.Object)
				{
					if (json.ContainsKey("POI") && json["POI"].JsonType == JsonType.Object)
						points = buildMapPointDictionaryFromJsonObject(json["POI"] as JsonObject);
					if (json.ContainsKey("Path") && json["Path"].JsonType == JsonType.Object)
					{
						JsonObject paths = json["Path"] as JsonObject;
						foreach (var key in paths.Keys)
						{
							if (paths[key].JsonType == JsonType.Array)
							{
								JsonArray array = paths[key] as JsonArray;
								if (array.Count > 0)
								{
									// An array whose first element is a number is read as one
									// triple and needs at least three elements. Otherwise each
									// element's text, with its quotes stripped, is taken as the
									// name of another path.
									if (array[0].JsonType == JsonType.Number)
									{
										this.paths[key] = new Tuple<short, uint, uint>(short.Parse(array[0].ToString()), uint.Parse(array[1].ToString()), uint.Parse(array[2].ToString()));
									}
									else
									{
										IList<string> instructions = new List<string>();
										foreach (JsonValue instruction in array)
											instructions.Add(instruction.ToString().Replace("\"", ""));
										this.compositePaths[key] = instructions.ToArray();
									}
								}
							}
						}
					}
					if (json.ContainsKey("Other") && json["Other"].JsonType == JsonType.Object)
						others = buildMapPointDictionaryFromJsonObject(json["Other"] as JsonObject);
				}
			}
			catch (FileNotFoundException e)
			{
			}
		}

		/// <summary>
		/// Keys must parse as short, and each array value needs at least three numeric elements;
		/// non-array values are dropped. Keys "1" and "01" both parse to 1, which makes
		/// ToDictionary throw on the duplicate.
		/// </summary>
		private static IDictionary<short, Tuple<short, uint, uint>> buildMapPointDictionaryFromJsonObject(JsonObject jobject)
		{
			return jobject.
				Where(x => x.Value.JsonType == JsonType.Array).
				Select(x => new KeyValuePair<short, Tuple<short, uint, uint>>(short.Parse(x.Key), new Tuple<short, uint, uint>(short.Parse(x.Value[0].ToString()), uint.Parse(x.Value[1].ToString()), uint.Parse(x.Value[2].ToString())))).
				ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		private void dispose()
		{
			this.points.Clear();
			this.paths.Clear();
			this.compositePaths.Clear();
			this.others.Clear();
		}
		public static void Unload()
		{
			// Clearing the tables also empties any dictionary that GetAllPOIFor or Others handed
			// out earlier.
			MapData.instance?.dispose();
			MapData.instance = null;
		}

		public static IEnumerable<KeyValuePair<short, Tuple<short, uint, uint>>> GetAllPOIFor(short id)
		{
			if (MapData.instance == null)
				MapData.instance = new MapData();
			// Returns a lazy query over the live dictionary, so it is evaluated only when
			// enumerated, and after Unload it yields nothing.
			return MapData.instance.points.Where(point => point.Value.Item1 == id);
		}

		public static Tuple<short, uint, uint> Get(short id)
		{
			if (MapData.instance == null)
				MapData.instance = new MapData();
			// For example, id 5 reads points[5], while -3 reads others[3] and 0 reads others[0].
			// Missing keys throw KeyNotFoundException.
			if (id <= 0)
				return MapData.instance.others[(short)-id];
			return MapData.instance.points[id];
		}

		/// <summary>
		/// Returns null for an unknown name. A simple path gives one entry keyed by its own name. A
		/// composite path merges the results for each listed name in order and keeps the first
		/// triple for a repeated key. A listed name that is unknown returns null, and ToList on
		/// that null throws.
		/// </summary>
		public static IDictionary<string, Tuple<short, uint, uint>> Get(string key)
		{
			if (MapData.instance == null)
				MapData.instance = new MapData();
			IDictionary<string, Tuple<short, uint, uint>> path = new Dictionary<string, Tuple<short, uint, uint>>();
			if (MapData.instance.paths.ContainsKey(key))
			{
				path[key] = MapData.instance.paths[key];
			}
			else
			{
				if (MapData.instance.compositePaths.ContainsKey(key))
				{
					foreach (string subKey in MapData.instance.compositePaths[key])
					{
						Get(subKey).ToList().
							ForEach(x =>
							{
								if (!path.ContainsKey(x.Key))
									path.Add(x.Key, x.Value);
							});
					}
				}
				else
					return null;
			}

			return path;
		}
	}
}
