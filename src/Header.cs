/*
 * Draws the top bar of a screen: a container filled with the configured main colour across the
 * viewport's width, with height and padding scaled by Configuration.ToRatio. The titled variant
 * adds a centred title looked up in Constants and a back arrow. A tap in the arrow's enlarged area
 * closes the owning screen, and the title is rebuilt when the language or title key changes.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA
{
    internal class Header : GameElementContainer
    {
        static protected int height = Configuration.ToRatio(162);
        static protected Point padding = Configuration.ToRatio(new Point(46, 26));

        /// <summary>
        /// Width 1 is a placeholder; LoadContent replaces it with the viewport width.
        /// </summary>
        public Header(Game game, int x = 0) : base(game, new Rectangle(x, 0, 1, Header.height))
        {
        }

        protected override void LoadContent()
        {
            this.bounds = new Rectangle(bounds.X, bounds.Y, (Game as TheGame).Viewport.Width, bounds.Height);
            base.LoadContent();
        }

        /// <summary>
        /// The plain header ignores input.
        /// </summary>
        public override void HandleInput(TouchManager touchManager)
        {
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The background is drawn before the children so the title and arrow appear on it.
            spriteBatch.Draw(Configuration.PlainColor, Bounds, Configuration.MainColor);
            base.Draw(gameTime, spriteBatch);
        }

        public virtual void UpdateLanguage() { }
    }

    internal class TitledHeaderWithBackButton : Header
    {
        private string titleConstantsKey;
        private Screen parentScreen;
        private Rectangle backButton;

        public TitledHeaderWithBackButton(Game game, string titleConstantsKey, Screen parentScreen, int x = 0) : base(game, x)
        {
            this.parentScreen = parentScreen;
            this.titleConstantsKey = titleConstantsKey;

            this.defineText();

            // Width -1 lets LoadContent derive the arrow's width from its height and the texture's
            // aspect ratio. Anchor (0, 0.5) centres it vertically at x 65.
            GameElement backPicto = new PictureGameElement(Game, "pictos/option_arrowBack", new Point(Configuration.ToRatio(65), Bounds.Height / 2),
                new Point(-1, Bounds.Height - Configuration.ToRatio(65)*2), new Vector2(0,0.5f));
            // Initialized before Add so its Bounds have the loaded size when copied into
            // backButton.
            backPicto.Initialize();
            Add(backPicto);
            backButton = backPicto.Bounds;
            // Inflate adds the amounts on both sides, so a 40×60 arrow becomes a 200×180 tap area.
            backButton.Inflate(backButton.Width * 2, backButton.Height);
        }

        private void defineText()
        {
            // The title is anchored at its centre, on the viewport's horizontal middle and the
            // header's vertical middle.
            Add(new TextGameElement(Game, Constants.Get(titleConstantsKey), new Point((Game as TheGame).Viewport.Width / 2, Bounds.Height / 2),
                Color.White, new Vector2(0.5f), Configuration.GetFontSize("header.name")));
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            this.Update(new GameTime());
        }

        public override void HandleInput(TouchManager touchManager)
        {
            if(touchManager.IsTapped(this.backButton, null, true))
            {
                (Game as TheGame).Vibrate(true);
                this.parentScreen.Close();
            }
        }

        public override void UpdateLanguage()
        {
            // The title is the first TextGameElement child. It is removed and re-added with
            // freshly looked-up text, so it moves to the end of the child list, after the arrow.
            var text = this.children.OfType<TextGameElement>().First();
            if(text != null)
            {
                this.children.Remove(text);
                this.defineText();
            }
        }

        public void ChangeTitle(string newTitleConstantsKey)
        {
            // Changing the key reuses the language refresh to rebuild the title.
            this.titleConstantsKey = newTitleConstantsKey;
            this.UpdateLanguage();
        }
    }
}
