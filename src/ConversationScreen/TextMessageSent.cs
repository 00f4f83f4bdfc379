/*
 * Builds a sent text message from a timestamped text part with a delivery tick, placed on the
 * right, with the time text in the message's foreground color. It is marked read as soon as its
 * content loads, and Tick and UnTick forward to that text part.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class TextMessageSent : Message
    {
        public TextMessageSent(Game game, string text, string time, int containerWidth, int yPos) : base (game, (int) (containerWidth * MessageWidthRatio))
        {
            messageType = new DatedTextMessageSent(this, text, time);
            messageDirection = new MessageSent(this, containerWidth, yPos);
            (messageType as DatedTextMessage).ChangeTimeTextColor(ForegroundColor);
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            Tick();
        }

        public void Tick()
        {
            (messageType as DatedTextMessageSent).Tick();
        }

        public void UnTick()
        {
            (messageType as DatedTextMessageSent).UnTick();
        }
    }
}
