/*
 * Adds a delivery tick icon beside the timestamp of a sent text message and switches it between
 * the sent and read pictures. Tick and UnTick each return early when already in the requested
 * state, so repeated calls do not reload the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class DatedTextMessageSent : DatedTextMessage
    {
        private PictureGameElement tick;
        private bool ticked;

        public DatedTextMessageSent(Message parent, string content, string time) : base (parent, content, time)
        {
            tick = new PictureGameElement(this.parent.Game, "pictos/conv_messageSend", this.time.Location, new Point(-1, this.time.Bounds.Height));
            tick.Initialize();
            ticked = false;
            // The timestamp moves right by the icon width plus a small scaled gap, so the two do
            // not overlap.
            this.time.MoveBy(new Point(tick.Bounds.Width + Configuration.ToRatio(6), 0));
        }

        public void Tick()
        {
            if (ticked) return;

            // The icon takes the message's text color when marked read; UnTick leaves that color
            // as it is.
            tick.SetColor = parent.ForegroundColor;
            ticked = true;
            tick.ChangeTexture("pictos/conv_messageRead");
        }

        public void UnTick()
        {
            if (!ticked) return;

            ticked = false;
            tick.ChangeTexture("pictos/conv_messageSend");
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            tick.Alpha = 0.7f * parent.Alpha;
            tick.Update(gameTime, parent.Bounds.Location + new Point(0, parent.Bounds.Height));
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            tick.Draw(gameTime, spriteBatch);
        }
    }
}
