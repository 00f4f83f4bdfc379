/*
 * Draws a horizontal bar as two plain-color rectangles: an empty track and a fill. Start animates
 * the fill's width from its current value up to the track width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    class ProgressBar : GameElement
    {
        private Rectangle filledBounds;
        private Point position;
        private Color emptyColor;
        private Color fillColor;
        /// <summary>
        /// Counts as done only once the animated width exactly equals the track width.
        /// </summary>
        public bool IsDone { get { return this.bounds.Width == this.filledBounds.Width; } }

        public ProgressBar(Game game, int x, int y, int width, int height, Color empty, Color full) : base(game,
            new Rectangle(x, y, width, height))
        {
            this.position = new Point(x, y);
            this.filledBounds = new Rectangle(x, y, 0, height);
            this.emptyColor = empty;
            this.fillColor = full;
        }

        public void Start()
        {
            // Each animation step truncates the value to an int. From width 0, the fill grows to
            // bounds.Width over a 1000-unit interpolation.
            new Animation(Game, new Animation.Setter((value, isdone) => this.filledBounds.Width = (int)value),
                new CubicOutInterpolator(this.filledBounds.Width, this.bounds.Width, 1000f));
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            // The fill keeps its own untranslated origin, so each frame rebuilds its location from
            // position plus translation.
            this.filledBounds.Location = this.position + translation;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The track is drawn first so the fill lands on top of it.
            spriteBatch.Draw(Configuration.PlainColor, this.bounds, this.emptyColor); // Empty part
            spriteBatch.Draw(Configuration.PlainColor, this.filledBounds, this.fillColor); // Filled part
        }
    }
}
