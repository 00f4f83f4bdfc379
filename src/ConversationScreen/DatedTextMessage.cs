/*
 * Adds a timestamp under a text bubble: the constructor builds it, then resizes the parent so the
 * text, every emoji and the timestamp fit. Update keeps the timestamp faded with the bubble and
 * pinned to its bottom edge.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    internal class DatedTextMessage : TextMessage
    {
        protected TextGameElement time;

        public override string Time => time.Text;

        public DatedTextMessage(Message parent, string content, string time) : base(parent, content)
        {
            var timePadding = Configuration.ToRatio(30);
            // Origin (0,1) anchors the element's bottom-left corner timePadding above the bubble's
            // bottom-left point, which Update passes in.
            this.time = new TextGameElement(Game, time, new Point(padding.X, -timePadding), Color.White, new Vector2(0, 1), Configuration.GetFontSize("message.time"));
            this.time.Initialize();

            var maximumX = (int)measureStringWidthAtRatio(text) + padding.X * 2;
            foreach(var emoji in emojis)
            {
                maximumX = Math.Max(maximumX, emoji.Bounds.Right + padding.X);
            }
            // For example, a 600-wide parent gets at least 200 with small fonts and 300 otherwise,
            // so a 150-wide text plus 2×20 padding (190) is raised to 200.
            var minimumX = Configuration.FontSize == Configuration.FontSizes.Small ? parent.Bounds.Width / 3 : parent.Bounds.Width / 2;
            this.parent.Resize(new Point(Math.Max(minimumX, maximumX), this.parent.Bounds.Height + this.time.Bounds.Height + timePadding - padding.Y));
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);

            // Must be updated at any time, since it's supposed to be displayed at any time and its position might
            // move at some point (eg: white delayed animation)
            time.Alpha = 0.7f * parent.Alpha;
            time.Update(gameTime, parent.Bounds.Location + new Point(0, parent.Bounds.Height));
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            time.Draw(gameTime, spriteBatch);
        }

        public void ChangeTimeTextColor(Color newColor)
        {
            time.Color = newColor;
        }
    }
}
