using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EMMA.Tests
{
	public class MapTests
	{
		[Fact]
		public void LaysOutThePlacesAndPathsStoredByTheStory()
		{
			TestHost.Fresh();
			var json = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Content/constants/map.json")));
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
			Assert.Equal(stored.SelectMany(p => new[] { p.Item1, p.Item2 }).Distinct().OrderBy(i => i), map.Places.Keys.OrderBy(i => i));

			TestHost.Tap(map.Places[places[1]]);
			TestHost.Step(2);
			Assert.Single((System.Collections.IList)typeof(MapScreen.MapScreen).GetField("selfies", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(map));
		}
	}
}
