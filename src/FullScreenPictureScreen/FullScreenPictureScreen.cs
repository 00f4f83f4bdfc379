/*
 * Shows either a texture handed in or a picture loaded by name in LoadContent. It works out the
 * source rectangle the picture element will draw and scales it by the smaller of the two
 * viewport-to-source ratios, so the whole picture fits, centred. Landscape is enabled in
 * LoadContent and disabled in UnloadContent only for a source wider than tall. The texture is
 * disposed only when this screen composed it. Tapping the cross vibrates and closes the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.FullScreenPictureScreen
{
    /// <summary>
    /// A picture over the whole screen, fitted whole on black, closed with its cross; landscape
    /// pictures allow the landscape orientation while open.
    /// </summary>
    class FullScreenPictureScreen : Screen
    {
        private string pictureName;
        private Texture2D texture;
        /// <summary>
        /// Stays false for a texture passed to the constructor, which remains the caller's to
        /// dispose.
        /// </summary>
        private bool ownsTexture;
        private bool landscape;
        private SelfiePictureGameElement picture;
        private PictureGameElement cross;

        public FullScreenPictureScreen(Texture2D texture)
        {
            this.texture = texture;
            this.pictureName = texture.Name;
        }

        public FullScreenPictureScreen(string pictureName)
        {
            this.pictureName = pictureName;
        }

        public override void LoadContent()
        {
            var game = Manager.Game as TheGame;
            if (texture == null)
            {
                texture = Utils.GetPicture(game, pictureName);
                // Only a composed picture is made for this screen; loaded content stays with the
                // content manager.
                ownsTexture = texture.Name == null;
            }

            // The source is the one the picture element will take from the texture's name.
            var source = Utils.GetSourceFor(texture.Name, game);
            // The flag is kept so UnloadContent disables landscape only when LoadContent enabled
            // it.
            landscape = source.Width > source.Height;
            if (landscape)
                game.EnableLandscape();

            var viewport = Manager.Viewport;
            // For a 1080 by 1920 viewport and a 2000 by 1000 source, the ratios are 0.54 and 1.92,
            // so fit is 0.54 and the picture is drawn at 1080 by 540.
            float fit = MathHelper.Min((float)viewport.Width / source.Width, (float)viewport.Height / source.Height);
            picture = new SelfiePictureGameElement(game, texture, viewport.Center, new Point((int)(source.Width * fit), (int)(source.Height * fit)), new Vector2(0.5f));
            picture.Initialize();

            int margin = Configuration.ToRatio(60);
            cross = new PictureGameElement(game, "pictos/photo_arrowClose", viewport.Location + new Point(margin - 9), Configuration.ToRatio(new Point(90)));
            cross.Initialize();
        }

        public override void UnloadContent()
        {
            if (landscape)
                (Manager.Game as TheGame).DisableLandscape();
            picture.Dispose();
            cross.Dispose();
            // A texture from the content manager, or one the caller handed in, is left undisposed.
            if (ownsTexture)
                texture.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            picture.Update(gameTime);
            cross.Update(gameTime);
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            if (touchManager.IsTapped(cross))
            {
                (Manager.Game as TheGame).Vibrate();
                Close();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Color.Black);
            picture.Draw(gameTime, Manager.SpriteBatch);
            cross.Draw(gameTime, Manager.SpriteBatch);
        }
    }
}
