/*
 * Places a sent message on the right of its container, with a dark grey foreground and the
 * sent-message background color. Its left edge is containerWidth minus the message width, so with
 * 1000 and 700 it starts at 300.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class MessageSent : MessageDirection
    {
        public override Color ForegroundColor
        {
            get {return Configuration.DarkGrey;}
        }
        public override Color BackgroundColor
        {
            get {return Configuration.MajdColor;}
        }

        private float appearanceDone;
        public override float Appearance
        {
            get {return appearanceDone + parent.Bounds.Width;}
        }
        public override float AppearanceDone
        {
            get {return appearanceDone;}
        }

        public MessageSent(Message parent, int containerWidth, int yPos) : base (parent, new Point(containerWidth - parent.Bounds.Width, yPos))
        {
            // Set once at construction, 46 scaled units left of the message's location.
            appearanceDone = this.parent.Location.X - Configuration.ToRatio(46);
        }
    }
}
