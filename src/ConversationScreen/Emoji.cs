/*
 * Picks one 64-pixel cell of the emoji sprite sheet for an emoji shown inside a message. EmojiCode
 * turns a string's first character into a code point. getSource finds that code point, written as
 * lowercase hex, in the map table. The table order gives the cell's row-major place in a grid six
 * cells wide and seven tall. Each instance also keeps the character offset where it sits in the
 * text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace EMMA.ConversationScreen
{
    class Emoji : PictureGameElement
    {
        private static Point mapSize = new Point(6, 7);
        private static Point mapElemSize = new Point(64);
        /// <summary>
        /// Holds 42 entries, one per cell of the 6 by 7 grid. Each must be written the way
        /// ToString("x") writes it, lowercase with no leading zeros, or the lookup in getSource
        /// will not match it.
        /// </summary>
        private static String[] map = new string[]
        {
            "1f4aa",
            "1f37e",
            "1f44d",
            "1f44f",
            "1f60a",
            "1f60b",
            "1f60d",
            "1f60e",
            "1f60f",
            "1f61c",
            "1f61e",
            "1f61f",
            "1f62c",
            "1f62d",
            "1f62e",
            "1f388",
            "1f389",
            "1f483",
            "1f489",
            "1f601",
            "1f602",
            "1f607",
            "1f608",
            "1f609",
            "1f611",
            "1f612",
            "1f615",
            "1f618",
            "1f621",
            "1f623",
            "1f625",
            "1f630",
            "1f631",
            "1f633",
            "1f634",
            "1f635",
            "1f641",
            "1f642",
            "1f913",
            "1f915",
            "1f922",
            "2764"
        };

        /// <summary>
        /// ConvertToUtf32 joins a surrogate pair at index 0 into one code point. It throws for a
        /// null or empty string.
        /// </summary>
        public static int EmojiCode(string emoji)
        {
            return char.ConvertToUtf32(emoji, 0); // Assume emojis are all on first char
        }

        private int emojiCode;
        private int charPosition;

        public int CharPosition { get { return charPosition; } set { charPosition = value; } }

        public Emoji(Game game, int emojiCode, int charPosition, Point position, int height) : base(game, "emojis/emoji64", position, new Point(-1, height))
        {
            this.emojiCode = emojiCode;
            this.charPosition = charPosition;
        }

        protected override Rectangle getSource()
        {
            // For index 13, the cell is column 13 % 6 = 1 and row 13 / 6 = 2, so the source
            // rectangle starts at (64, 128).
            int index = Array.IndexOf(Emoji.map, this.emojiCode.ToString("x"));
            return new Rectangle(
                new Point(index % Emoji.mapSize.X * Emoji.mapElemSize.X,
                    index / Emoji.mapSize.X * Emoji.mapElemSize.Y),
                Emoji.mapElemSize);
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
        }

        /// <summary>
        /// True when index is at or past this emoji's character position.
        /// </summary>
        public bool IsBeforePos(int index)
        {
            return (index >= this.charPosition);
        }
    }
}
