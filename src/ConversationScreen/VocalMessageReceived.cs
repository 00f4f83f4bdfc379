/*
 * Builds a received voice message: a VocalMessage part from the given text and time, in a message
 * sized by the container's width ratio and placed with the received direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class VocalMessageReceived : Message
    {
        public VocalMessageReceived(Game game, string text, string time, int containerWidth, int yPos) : base (game, (int) (containerWidth * MessageWidthRatio))
        {
            messageType = new VocalMessage(this, text, time);
            messageDirection = new MessageReceived(this, yPos);
        }
    }
}
