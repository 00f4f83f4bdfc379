/*
 * Checks the map screen against the paths and selfies stored in the database, the map location a
 * story sets, and MapData loading again after it is unloaded. The layout test stores a path to
 * each of the first three places in map.json's POI object and a selfie at the second. It then
 * compares the screen's Paths and Places with the stored paths.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EMMA.Tests
{
	public class MapTests
	{
		// inkjs-compiled: VAR location = 1 / Nour = Here / ~ location = 12 / Nour = There
		const string TwoPlaces = "{\"inkVersion\":21,\"root\":[[\"^Nour = Here\",\"\\n\",\"ev\",12,\"/ev\",{\"VAR=\":\"location\",\"re\":true},\"^Nour = There\",\"\\n\",\"end\",[\"done\",{\"#n\":\"g-0\"}],null],\"done\",{\"global decl\":[\"ev\",1,{\"VAR=\":\"location\"},\"/ev\",\"end\",null]}],\"listDefs\":{}}";

		[Fact]
		public void LaysOutThePlacesAndPathsStoredByTheStory()
		{
			TestHost.Fresh();
			var json = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Content/constants/map.json")));
			// Take(3) keeps the test independent of how many places the map file lists.
			int[] places = ((JObject)json["POI"]).Properties().Select(p => int.Parse(p.Name)).Take(3).ToArray();
			var db = Database.GetDB();
			foreach (int place in places)
				db.AddPath(place);
			db.AddSelfie("test", places[1], 0, 0, Vector2.Zero, false);

			var map = new MapScreen.MapScreen();
			TestHost.Game.ScreenManager.AddScreen(map, true, true);
			TestHost.Step(2);

			// The first path starts from -1, the start drawn from MapData's "Other" points.
			var stored = db.GetPaths().Where(p => p.Item1 > 0 || ((JObject)json["Other"])?[(-p.Item1).ToString()] != null).ToList();
			Assert.Equal(stored, map.Paths.Keys);
			// Places must be exactly the distinct ends of the kept paths, in any order.
			Assert.Equal(stored.SelectMany(p => new[] { p.Item1, p.Item2 }).Distinct().OrderBy(i => i), map.Places.Keys.OrderBy(i => i));

			TestHost.Tap(map.Places[places[1]]);
			TestHost.Step(2);
			// Tapping the place that holds the selfie fills the private selfies list with exactly
			// one entry.
			Assert.Single((System.Collections.IList)typeof(MapScreen.MapScreen).GetField("selfies", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(map));
		}

		[Fact]
		public void RestartFromAPlaceTakesItsOwnCheckpointNotThatOfAPlaceWhoseIDItBegins()
		{
			var screen = TestHost.Conversation(TwoPlaces);
			for (int i = 0; i < 200 && !screen.Story.ReachedTheEnd(); i++)
				TestHost.Step(1, 500);
			Assert.Equal(12, screen.Story.MapLocation);

			// The story passes through location 1, then 12; restarting from 1 must come back to 1,
			// not to 12, whose ID begins with it.
			TestHost.Game.RestartFrom(1);
			TestHost.Step(2);
			Assert.Equal(1, TestHost.Game.ConversationScreen.Story.MapLocation);
		}

		[Fact]
		public void UnloadingTheMapDataTwiceLeavesItToLoadAgain()
		{
			MapData.Unload();
			MapData.Unload();
			// A second Unload must still leave MapData able to load on the next query.
			Assert.NotEmpty(MapData.GetAllPOIFor(1));
		}
	}
}
