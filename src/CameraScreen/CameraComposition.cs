using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.CameraScreen
{
    /// <summary>
    /// A composed picture "background-foreground": the background selfies/{background} is
    /// panned by the rotation (degrees) and the translation's X, the foreground selfies/fg/{foreground}
    /// stays in front, at the bottom centre.
    /// </summary>
    internal class CameraComposition : GameElement
    {
        public float Rotation;
        public Vector3 Translation;

        private string backgroundName;
        private string foregroundName;
        private Texture2D background;
        private Texture2D foreground;
        private Point backgroundSize;
        private Rectangle foregroundDestination;

        public CameraComposition(Game game, string name, Rectangle bounds) : base(game, bounds)
        {
            var layers = name.Split('-');
            backgroundName = layers[0];
            // A plain name is a background alone.
            foregroundName = layers.Length > 1 ? layers[1] : null;
        }

        private Texture2D load(string textureName)
        {
            try
            {
                return Game.Content.Load<Texture2D>(textureName);
            }
            catch (ContentLoadException)
            {
                return Configuration.PlainColor;
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            background = load(string.Format("selfies/{0}", backgroundName));

            // The background covers half as much again as the frame, the room it pans in.
            float scale = 1.5f * Math.Max((float)bounds.Width / background.Width, (float)bounds.Height / background.Height);
            backgroundSize = new Point((int)(background.Width * scale), (int)(background.Height * scale));

            if (foregroundName == null)
                return;
            foreground = load(string.Format("selfies/fg/{0}", foregroundName));

            // The foreground fits in the frame whole.
            float fit = Math.Min((float)bounds.Width / foreground.Width, (float)bounds.Height / foreground.Height);
            var foregroundSize = new Point((int)(foreground.Width * fit), (int)(foreground.Height * fit));
            foregroundDestination = new Rectangle(bounds.Width / 2 - foregroundSize.X / 2, bounds.Height - foregroundSize.Y, foregroundSize.X, foregroundSize.Y);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // A degree turns the view by a ninetieth of the frame's width, up to the edge of the background.
            int margin = (backgroundSize.X - bounds.Width) / 2;
            int pan = MathHelper.Clamp((int)(Rotation * bounds.Width / 90f + Translation.X), -margin, margin);
            var destination = new Rectangle(bounds.Center - backgroundSize / new Point(2) - new Point(pan, 0), backgroundSize);

            spriteBatch.Draw(background, destination, Color.White * Alpha);
            if (foreground != null)
                spriteBatch.Draw(foreground, new Rectangle(bounds.Location + foregroundDestination.Location, foregroundDestination.Size), Color.White * Alpha);
        }

        /// <summary>
        /// Draws the composed picture again, at the viewport's size, from the selfie stored under
        /// key (still, when none is stored).
        /// </summary>
        public static Texture2D GetFromDatabase(Game game, string name, string key)
        {
            var size = ((TheGame)game).Viewport.Size;
            var composition = new CameraComposition(game, name, new Rectangle(Point.Zero, size));
            composition.Initialize();

            var selfie = Database.GetDB().GetSelfie(key);
            if (selfie.HasValue)
            {
                composition.Rotation = selfie.Value.Rotation;
                composition.Translation = new Vector3(selfie.Value.Translation, 0, 0);
            }

            var picture = new RenderTarget2D(game.GraphicsDevice, size.X, size.Y, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            var spriteBatch = new SpriteBatch(game.GraphicsDevice);
            game.GraphicsDevice.SetRenderTarget(picture);
            game.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            composition.Draw(new GameTime(), spriteBatch);
            spriteBatch.End();
            game.GraphicsDevice.SetRenderTargets(null);
            spriteBatch.Dispose();
            composition.Dispose();

            return picture;
        }
    }
}
