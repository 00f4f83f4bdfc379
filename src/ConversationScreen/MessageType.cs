/*
 * Base for the content of one conversation message. Subclasses draw themselves and may react to
 * taps, updates and unloading, sharing padding, a length and the owning Message's Game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System;

namespace EMMA.ConversationScreen
{
    abstract class MessageType
    {
        protected Message parent;
        protected Point padding;
        protected int length;

        public abstract void Draw(GameTime gameTime, SpriteBatch spriteBatch);
        /// <summary>
        /// Null unless a subclass supplies a time.
        /// </summary>
        public virtual String Time { get { return null; } }
        public int Length { get { return this.length; } }
        protected Game Game { get { return parent.Game; } }

        public MessageType(Message parent)
        {
            this.parent = parent;
            this.padding = Configuration.ToRatio(new Point(60, 40));
        }


        public virtual void Tapped() { }

        public virtual void Update(GameTime gameTime, Point translation) { }
        public virtual void UnloadContent() { }
    }
}
