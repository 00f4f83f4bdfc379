/*
 * Drives the reply box: an appearing text with a send button that pulses while there is text to
 * send. ChangeText forwards new text, lights the button and restarts its pulse. Reset only raises
 * a flag, and the next Update swaps in the placeholder answer and restores the plain button. Each
 * Update consumes the text part's resize report and moves the box by it, so the box grows upward
 * with its bottom edge fixed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class TextMessageToSend : Message
    {
        private Animation pulseAnimation;
        private static Point sendMargin = Configuration.ToRatio(new Point(71, 30));
        private PictureGameElement send;
        public int BaseHeight {get; private set;}
        public bool HasText {get {return (messageType as AppearingTextMessage).HasText;}}
        private bool mustReset;

        public TextMessageToSend(Game game, int containerWidth, int yPos) : base (game, (int) (containerWidth * MessageWidthRatio))
        {
            messageType = new AppearingTextMessage(this, "");
            messageDirection = new MessageSent(this, containerWidth, yPos);
        }

        public override void Resize(Point size)
        {
            base.Resize(size);
            defineMaskLocations();
        }

        public override void Initialize()
        {
            base.Initialize();
            send = new PictureGameElement(Game, "pictos/conv_sendMessage", bounds.Size - sendMargin, new Point(bounds.Height - sendMargin.Y * 2, -1), new Vector2(1f, 1f));
            send.Initialize();
            (messageType as AppearingTextMessage).SendWidth = send.Bounds.Width;
            mustReset = false;
            Reset();
            // Taken before the deferred reset has run, so it is the height at initialization.
            BaseHeight = bounds.Height;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
           base.Draw(gameTime, spriteBatch);
           send.Draw(gameTime, spriteBatch);
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            if (mustReset)
            {
                ChangeText(Constants.Get("default-answer"));
                send.ChangeTexture("pictos/conv_sendMessage");
                mustReset = false;
            }
            base.Update(gameTime, translation);
            send.Alpha = Alpha;
            AppearingTextMessage txtMessagetype = messageType as AppearingTextMessage;
            if (txtMessagetype != null && txtMessagetype.HasBeenResized)
            {
                txtMessagetype.HasBeenResized = false;
                // SizeChange is old minus new height, so a box that grew 30 pixels moves up 30.
                MoveBy(new Point(0, txtMessagetype.SizeChange));
                bounds.Location = location + translation;
                send.Move(null, bounds.Height - sendMargin.Y);
            }
            send.Update(gameTime, Bounds.Location);
        }

        public void ChangeText(string text)
        {
            (messageType as AppearingTextMessage).ChangeText(text);
            send.ChangeTexture("pictos/conv_sendMessage_on");
            unsetPulse(true);
            // After a 6000 ms pause at full alpha, the button fades from 1 to 0 over 1000 ms.
            setPulse(6000f);
        }

        private void setPulse(float delay = 0f)
        {
            // Each leg runs from the current alpha toward 1 if that alpha is 0, and toward 0
            // otherwise.
            pulseAnimation = new Animation(Game, updateColorAnimation, new CubicOutInterpolator(send.Alpha, send.Alpha == 0f ? 1f : 0f, 1000f), delay);
        }

        private void unsetPulse(bool hard = false)
        {
            if (pulseAnimation != null)
            {
                pulseAnimation.Cancel();
                pulseAnimation = null;
            }
            if (hard)
                send.Alpha = 1f;
        }

        private void updateColorAnimation(float value, bool isDone)
        {
            if (HasText)
            {
                send.Alpha = value;
                if (isDone)
                {
                    // Starting a new leg on completion keeps the button fading in and out while
                    // there is text; with no text the pulse is cancelled and the button left fully
                    // visible.
                    setPulse();
                }
            }
            else
            {
                if (pulseAnimation != null)
                {
                    unsetPulse(true);
                }
            }
        }

        public void Reset()
        {
            mustReset = true;
        }

        public bool IsTriggered(TouchManager touchManager)
        {
            return touchManager.IsTapped(this);
        }
    }
}
