using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.MapScreen
{
	/// <summary>
	/// The journey so far, drawn over the map picture fitted under the header: each path the
	/// story stored (Database.GetPaths) as a line from its origin through the bends MapData holds
	/// under "origin-destination" to its destination, the places those paths join, and the
	/// story's current place marked. MapData's coordinates are pixels of the map picture. Tapping
	/// a place shows the selfies taken there; the back arrow closes the screen.
	/// </summary>
	class MapScreen : Screen
	{
		internal IDictionary<int, Vector2> Places;
		internal IDictionary<Tuple<int, int>, Vector2[]> Paths;
		internal int? Current;

		private TitledHeaderWithBackButton header;
		private PictureGameElement map;
		private Texture2D dot;
		private int dotSize;
		private Vector2 mapOrigin;
		private float mapScale;
		private int? shownPlace;
		private Rectangle selfieBand;
		private IList<PictureGameElement> selfies;

		private TheGame game { get { return Manager.Game as TheGame; } }

		public override void LoadContent()
		{
			header = new TitledHeaderWithBackButton(game, "map-title", this);
			header.Initialize();

			// The picture keeps its aspect ratio and is centred in the space under the header.
			Rectangle area = new Rectangle(0, header.Bottom, game.Viewport.Width, game.Viewport.Height - header.Bottom);
			map = new PictureGameElement(game, "map/background", Point.Zero);
			map.Initialize();
			mapScale = Math.Min(area.Width / (float)map.SourceSize.X, area.Height / (float)map.SourceSize.Y);
			Point size = (map.SourceSize.ToVector2() * mapScale).ToPoint();
			mapOrigin = (area.Center - size / new Point(2)).ToVector2();
			map.Resize(size);
			map.Move(mapOrigin.ToPoint());
			map.Update(new GameTime());

			dot = game.Content.Load<Texture2D>("pictos/map_place");
			dotSize = Configuration.ToRatio(30);
			selfieBand = new Rectangle(0, game.Viewport.Height * 2 / 3, game.Viewport.Width, game.Viewport.Height / 3);
			selfies = new List<PictureGameElement>();

			Places = new Dictionary<int, Vector2>();
			Paths = new Dictionary<Tuple<int, int>, Vector2[]>();
			foreach (var path in Database.GetDB().GetPaths())
			{
				Vector2? from = place(path.Item1), to = place(path.Item2);
				if (from == null || to == null)
					continue;
				var points = new List<Vector2> { from.Value };
				var bends = MapData.Get(string.Format("{0}-{1}", path.Item1, path.Item2));
				if (bends != null)
					points.AddRange(bends.Values.Select(onMap));
				points.Add(to.Value);
				Paths[path] = points.ToArray();
			}

			Current = game.ConversationScreen?.Story.MapLocation;
			if (Current != null && place(Current.Value) == null)
				Current = null;
		}

		private Vector2 onMap(Tuple<short, uint, uint> point)
		{
			return mapOrigin + new Vector2(point.Item2, point.Item3) * mapScale;
		}

		/// <summary>
		/// The place's position on screen, laid out the first time it is asked for; null for a
		/// place the map does not hold.
		/// </summary>
		private Vector2? place(int id)
		{
			if (!Places.ContainsKey(id))
			{
				try
				{
					Places[id] = onMap(MapData.Get((short)id));
				}
				catch (KeyNotFoundException)
				{
					return null;
				}
			}
			return Places[id];
		}

		private Rectangle zone(Vector2 position, int size)
		{
			return new Rectangle((position - new Vector2(size / 2)).ToPoint(), new Point(size));
		}

		private void showSelfies(int? id)
		{
			shownPlace = id;
			selfies.Clear();
			if (id == null)
				return;
			int gap = Configuration.ToRatio(30);
			Point position = selfieBand.Location + new Point(gap);
			foreach (Selfie selfie in Database.GetDB().GetSelfiesAtLocation(id.Value))
			{
				var picture = new SelfiePictureGameElement(game, Utils.GetPicture(game, selfie.Name), position, new Point(0, selfieBand.Height - 2 * gap));
				picture.Initialize();
				picture.Update(new GameTime());
				selfies.Add(picture);
				position.X = picture.Bounds.Right + gap;
			}
		}

		public override void UnloadContent()
		{
			header.Dispose();
			map.Dispose();
		}

		public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
		{
			header.HandleInput(touchManager);
			foreach (var spot in Places)
			{
				if (touchManager.IsTapped(zone(spot.Value, dotSize * 3)))
				{
					game.Vibrate(true);
					// A second tap on a place whose selfies are shown restarts the story from it,
					// where that is allowed.
					if (shownPlace == spot.Key && !Configuration.DisableMidwayRestart)
						game.RestartFrom((short)spot.Key);
					else
						showSelfies(spot.Key);
					return;
				}
			}
			if (shownPlace != null && touchManager.IsTapped(game.Viewport))
				showSelfies(null);
		}

		public override void Update(GameTime gameTime)
		{
			header.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = Manager.SpriteBatch;
			spriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Configuration.BackgroundColor);
			map.Draw(gameTime, spriteBatch);

			float thickness = Configuration.ToRatio(8);
			foreach (Vector2[] points in Paths.Values)
				for (int i = 1; i < points.Length; i++)
				{
					Vector2 segment = points[i] - points[i - 1];
					spriteBatch.Draw(Configuration.PlainColor, points[i - 1], null, Configuration.MainColor, (float)Math.Atan2(segment.Y, segment.X),
						new Vector2(0, 0.5f), new Vector2(segment.Length(), thickness), SpriteEffects.None, 0f);
				}

			foreach (var spot in Places)
			{
				bool current = spot.Key == Current;
				spriteBatch.Draw(dot, zone(spot.Value, current ? dotSize * 2 : dotSize), current ? Color.Red : Configuration.MainColor);
			}

			if (selfies.Count > 0)
			{
				spriteBatch.Draw(Configuration.PlainColor, selfieBand, Color.Black * 0.7f);
				foreach (var selfie in selfies)
					selfie.Draw(gameTime, spriteBatch);
			}

			header.Draw(gameTime, spriteBatch);
		}
	}
}
