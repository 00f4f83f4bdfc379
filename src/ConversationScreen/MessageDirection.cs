/*
 * Base for a message's direction: it holds the owning message, moves it to the given position on
 * construction, and leaves colours and appearance values to subclasses.
 */
using Microsoft.Xna.Framework;

namespace EMMA.ConversationScreen
{
    internal abstract class MessageDirection
    {
        protected Message parent;

        public abstract Color ForegroundColor { get; }
        public abstract Color BackgroundColor { get; }
        public abstract float Appearance { get; }
        public abstract float AppearanceDone { get; }

        public MessageDirection(Message parent, Point pos)
        {
            this.parent = parent;
            this.parent.Move(pos.X, pos.Y);
        }
    }
}
