/*
 * Shows a translucent full-width box with the received direction that grows open when activated.
 * Activate sets its bounds x to minus its own width and collapses it to zero height. It cancels
 * any growth already running and animates the height back to the height taken at construction over
 * half of AnimationTime, while Appears runs for the same time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class Typebox : Message
    {
        private int totalHeight;
        private Animation ySizeAnimation;
        public bool Active {get; private set;}

        public Typebox(Game game, int containerWidth, int yPos) : base (game, containerWidth)
        {
            Alpha = 0.77f;
            messageDirection = new MessageReceived(this, yPos);
            messageType = new TypeboxMessagetype(this);
            Deactivate();
            totalHeight = Bounds.Height;
        }

        public void Activate()
        {
            Active = true;
            bounds.Location = new Point(- bounds.Width, 0);
            Resize(null, 0);

            if (ySizeAnimation != null)
            {
                ySizeAnimation.Cancel();
                ySizeAnimation = null;
            }
            ySizeAnimation = new Animation(Game, delegate(float value, bool isDone) {
                Resize(null, (int) value);
                if (isDone)
                {
                    ySizeAnimation = null;
                }
            }, new CubicOutInterpolator(0f, totalHeight, AnimationTime / 2f));
            Appears(AnimationTime / 2f);
        }

        public void Deactivate()
        {
            Active = false;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            int yHeight = Bounds.Size.Y;

            // Content is always drawn at the full height, then the animated height is put back for
            // the rest of the frame.
            Resize(null, totalHeight);
            base.Draw(gameTime, spriteBatch);
            Resize(null, yHeight);
        }
    }
}
