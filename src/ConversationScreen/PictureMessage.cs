/*
 * Shows a picture message as a square bubble that stays blurred, with a download icon and progress
 * bar, until the user taps it and the bar finishes. The texture arrives through a callback that
 * only sets shouldReload; the next Update then crops it, builds the blurred copy and the loader.
 * State moves from NotLoaded to Loading on tap, then to Loaded when the bar is done, or straight
 * to Loaded with Load(true). The database records the download, and the Open flag makes the next
 * Update push a full-screen picture screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    internal class PictureMessage : MessageType
    {
        private enum loading
        {
            NotLoaded,
            Loading,
            Loaded,
        }

        /// <summary>
        /// Set by Tapped or by download completion; Update consumes it by opening the full-screen
        /// view, which resets it.
        /// </summary>
        public bool Open = false;

        protected string textureName;
        protected Texture2D picture;
        private Texture2D blurredPicture;
        private Rectangle source;
        private Vector2 scale;
        private loading loadingState;
        private PictureGameElement downloadIcon;
        private ProgressBar loader;
        protected TextGameElement time;
        /// <summary>
        /// Defers cropping and blurring to Update; it stays true while picture is null, so the work
        /// is retried every frame.
        /// </summary>
        private bool shouldReload;
        /// <summary>
        /// The blurred copy is rendered at 1/16 of the bubble per side, for example 480×480 down to
        /// 30×30, then stretched back, which produces the blur.
        /// </summary>
        private static int compressionFactor = 16;

        public bool IsLoaded => loadingState == loading.Loaded;

        public override string Time => time.Text;

        public PictureMessage(Message parent, string text, string time) : base(parent)
        {
            textureName = text;

            var selfie = Database.GetDB().GetSelfie(textureName);
            // Only a stored selfie marked Downloaded starts as Loaded; a missing record or one not
            // yet downloaded starts NotLoaded.
            loadingState = (selfie == null || !selfie.Value.Downloaded) ? loading.NotLoaded : loading.Loaded;

            if (loadingState == loading.NotLoaded)
                Database.GetDB().AddSelfie(textureName, ((TheGame)parent.Game).ConversationScreen.Story.MapLocation, 0, 0, Vector2.Zero, false);

            // We need the pic to be a square
            this.parent.Resize(new Point(this.parent.Bounds.Width, this.parent.Bounds.Width));

            // We center the source of the picture
            source = new Rectangle(Point.Zero, this.parent.Bounds.Size);
            scale = new Vector2(1, 1);

            length = 30;

            this.time = new TextGameElement(parent.Game, time, new Point(padding.X, -padding.Y), Color.White, new Vector2(0, 1), Configuration.GetFontSize("message.time"));
            this.time.Initialize();

            shouldReload = false;

            loadTexture();
        }

        /// <summary>
        /// Acts only from NotLoaded. Without instant it goes to Loading; if the bar does not exist
        /// yet, _loadTexture starts it once it is built. Both paths mark the selfie downloaded in
        /// the database.
        /// </summary>
        public void Load(bool instant = false)
        {
            if (loadingState == loading.NotLoaded)
            {
                if (!instant)
                {
                    // We indicate it is being loaded
                    loadingState = loading.Loading;

                    // We go basically to the same loading process as a gameScreen. Before the
                    // texture has arrived there is no bar yet: _loadTexture starts it then.
                    loader?.Start();
                }
                else
                {
                    loadingState = loading.Loaded;

                    ((TheGame)parent.Game).ConversationScreen.EmitImageReceived(textureName);

                    // With no loader, Update and Draw skip the bar and icon entirely.
                    if (loader != null)
                        loader = null;
                }

                // Locally, we store the fact that the user has downloaded the picture
                Database.GetDB().DownloadSelfie(textureName);
            }
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            blurredPicture?.Dispose();
            // Only a texture with no Name is disposed here; if picture is null, both calls do
            // nothing.
            if (picture?.Name == null)
                picture?.Dispose();
        }

        protected virtual void loadTexture()
        {
            Utils.GetPicture(parent.Game, textureName, (texture) =>
            {
                picture = texture;
                shouldReload = true;
            });
        }

        /// <summary>
        /// Crops a centred square of the smaller source side and scales it to the bubble. Example:
        /// an 800×600 source gives 600, offset (100,0); a 480 bubble gives a scale of 0.8.
        /// </summary>
        private void _loadTexture()
        {
            if (picture == null)
            {
                return;
            }
            // We center the source of the picture
            Rectangle pictureSource = Utils.GetSourceFor(textureName, (TheGame)parent.Game);
            var size = parent.Bounds.Size;
            int smallestPictureDimension = pictureSource.Width;
            if (pictureSource.Width > pictureSource.Height)
                smallestPictureDimension = pictureSource.Height;
            source = new Rectangle(
                (pictureSource.Width - smallestPictureDimension) / 2,
                (pictureSource.Height - smallestPictureDimension) / 2,
                smallestPictureDimension,
                smallestPictureDimension);

            // As source is a square area, we scale both on X and Y axis
            scale = new Vector2((float)size.X / smallestPictureDimension, (float)size.Y / smallestPictureDimension);

            // Loader, icon and blur exist only while the picture is not yet loaded.
            if (loadingState != loading.Loaded)
            {
                if (blurredPicture != null)
                    blurredPicture.Dispose();

                loader = new ProgressBar(parent.Game,
                    size.X / 4,
                    (int)(size.Y * (0.66f)),
                    size.X / 2,
                    20,
                    Color.DarkGray,
                    Color.White);
                // Covers a tap that came before the texture: the state is already Loading, so the
                // new bar starts at once.
                if (loadingState == loading.Loading)
                    loader.Start();

                // We create a download icon
                downloadIcon = new PictureGameElement(parent.Game, "pictos/photo_download",
                    new Point(size.X / 2, (int)(size.Y * (0.66f)) - 20),
                    new Point(size.X / 3, -1),
                    new Vector2(0.5f, 1));
                downloadIcon.Alpha = 0.6f;
                downloadIcon.Initialize();

                // We create a blurred variant of the image, which is blurred and a bit darkened
                SpriteBatch spriteBatch = new SpriteBatch(parent.Game.GraphicsDevice);
                blurredPicture = new RenderTarget2D(parent.Game.GraphicsDevice, parent.Bounds.Width / compressionFactor, parent.Bounds.Height / compressionFactor);
                // Drawing goes into the small target; SetRenderTargets(null) afterwards restores
                // the back buffer before any other drawing.
                parent.Game.GraphicsDevice.SetRenderTarget(blurredPicture as RenderTarget2D);
                spriteBatch.Begin(SpriteSortMode.Immediate);

                spriteBatch.Draw(picture, blurredPicture.Bounds, source, Color.White);
                // Overlays 40% black to darken the blurred copy.
                spriteBatch.Draw(Configuration.PlainColor, blurredPicture.Bounds, new Color(0, 0, 0, 0.4f));

                spriteBatch.End();
                parent.Game.GraphicsDevice.SetRenderTargets(null);
                spriteBatch.Dispose();
            }

            shouldReload = false;
        }

        private void open()
        {
            // Cleared first so that only one full-screen screen is pushed. It uses the texture if
            // loaded, otherwise the name.
            Open = false;
            (parent.Game as TheGame).ScreenManager.AddScreen(picture != null ?
                new FullScreenPictureScreen.FullScreenPictureScreen(picture) :
                new FullScreenPictureScreen.FullScreenPictureScreen(textureName));
        }

        public override void Tapped()
        {
            (parent.Game as TheGame).Vibrate();

            // A tap while Loading only vibrates.
            if (loadingState == loading.Loaded)
                Open = true;
            else if (loadingState == loading.NotLoaded)
                Load();

        }

        public override void Update(GameTime gameTime, Point translation)
        {
            if (shouldReload)
            {
                // Runs before the base update and before drawing, so a texture that has just
                // arrived is cropped within this frame.
                _loadTexture();
            }
            base.Update(gameTime, translation);

            if (Open)
                open();

            if (loader != null)
            {
                // We update the download icon and the progress bar
                downloadIcon.Update(gameTime, parent.Bounds.Location);
                loader.Update(gameTime, parent.Bounds.Location);

                // If the download is over, then we switch to the loaded state
                if (loadingState == loading.Loading && loader.IsDone)
                {
                    (parent.Game as TheGame).PlaySound("snd__photo_download");

                    // We free these parameters for garbage collection or other such madness
                    downloadIcon = null;
                    loader = null;

                    loadingState = loading.Loaded;

                    // We already open the picture
                    Open = true;

                    ((TheGame)parent.Game).ConversationScreen.EmitImageReceived(textureName);
                }
            }

            time.Alpha = 0.7f * parent.Alpha;
            time.Update(gameTime, parent.Bounds.Location + new Point(0, parent.Bounds.Height));
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Depending on the state of the picture, we display either the actual picture or a blurred version of it
            if (picture != null)
            {
                // Before loading, only the blurred copy is drawn; with no picture yet, only the
                // timestamp and loader appear.
                if (loadingState == loading.Loaded)
                    spriteBatch.Draw(picture, parent.Bounds, source, Color.White);
                else if (blurredPicture != null)
                    spriteBatch.Draw(blurredPicture, parent.Bounds, blurredPicture.Bounds, Color.White);
            }
            time.Draw(gameTime, spriteBatch);

            if (loader != null)
            {
                // The icon is created together with the loader, so it is drawn only while the bar
                // exists.
                downloadIcon.Draw(gameTime, spriteBatch);
                loader.Draw(gameTime, spriteBatch);
            }
        }
    }
}
