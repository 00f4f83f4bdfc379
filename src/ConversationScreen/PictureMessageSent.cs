/*
 * Builds a sent picture message. SentPictureMessage loads the picture and shows a delivery tick
 * beside its timestamp. PictureMessageSent wraps it in a right-aligned message and forwards Tick
 * and UnTick to it, and marks it read as soon as its content loads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class SentPictureMessage : PictureMessage
    {
        private PictureGameElement tick;
        private bool ticked;

        public SentPictureMessage(Message parent, string text, string time) : base (parent, text, time)
        {
            Load(true);
            tick = new PictureGameElement(this.parent.Game, "pictos/conv_messageSend", this.time.Location, new Point(-1, this.time.Bounds.Height));
            tick.Initialize();
            ticked = false;
            // Unlike the text variant, the timestamp moves by the icon width alone, with no extra
            // gap, and Tick keeps the icon's color.
            this.time.MoveBy(new Point(tick.Bounds.Width, 0));
        }

        public void Tick()
        {
            if (ticked) return;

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

        public override void UnloadContent()
        {
            // Only a picture whose Name is null is disposed; a named texture is not disposed here.
            if (picture != null && picture.Name == null) picture.Dispose();
        }
    }

    class PictureMessageSent : Message
    {
        public PictureMessageSent(Game game, string text, string time, int containerWidth, int yPos) : base (game, (int) (containerWidth * MessageWidthRatio))
        {
            messageType = new SentPictureMessage(this, text, time);
            // MessageSent reads this message's width in its constructor to right-align it.
            messageDirection = new MessageSent(this, containerWidth, yPos);
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            Tick();
        }

        /// <summary>
        /// messageType must stay a SentPictureMessage; the as cast yields null otherwise and the
        /// call throws.
        /// </summary>
        public void Tick()
        {
            (messageType as SentPictureMessage).Tick();
        }

        public void UnTick()
        {
            (messageType as SentPictureMessage).UnTick();
        }

        protected override void UnloadContent()
        {
            messageType.UnloadContent();
            base.UnloadContent();
        }
    }
}
