using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    internal class TextMessage : MessageType
    {
        protected SpriteFont font;
        protected float scale;
        protected IList<Emoji> emojis;
        protected string text;

        public string Text => text;

        /// <summary>
        /// The constructor order matters: scale and font must be set before wrapping, because
        /// wrapText measures with them and fills emojis.
        /// </summary>
        public TextMessage(Message parent, string text, SpriteFont font = null) : base(parent)
        {
            //* We get the scale to make the font change
            scale = Utils.GetFontScale(Configuration.GetFontSize("message"));

            //* We check if we need to use an alternate font, otherwise we default to the main font
            this.font = font ?? ((TheGame)this.parent.Game).MainFont;

            //* We initialize our list of emojis
            this.emojis = new List<Emoji>();

            //* We replace the spaces located after some characters with a Unicode non-breaking space
            this.text = removeNonBreakingSpaces(wrapText(SanitizeText(text)));

            //* We set the length to display the text as it gets written
            this.length = this.text.Length;

            //* We are calculating the necessary height for this message, adding a small delta to prevent spacing issues
            this.parent.Resize(new Point(this.parent.Bounds.Width, (int)measureStringHeightAtRatio(this.text) + padding.Y * 2 - Configuration.ToRatio(10)));

            //* We need to also adjust the padding for the height
            padding.Y -= Configuration.ToRatio(10);
        }

        /// <summary>
        /// Sets a value accommodating to font height and display (density).
        /// </summary>
        /// <param name="x">The same ratio int value the ratio functions expects (300includ.)</param>
        /// <returns>The same value depending on the screen size and the font.</returns>
        protected float setAtRatio(float x)
        {
            // Every measurement goes through the font scale, so widths here match what Draw
            // renders at the same scale.
            return x * scale;
        }

        protected float measureStringWidthAtRatio(string text)
        {
            return setAtRatio(font.MeasureString(text).X);
        }

        protected float measureStringHeightAtRatio(string text)
        {
            return setAtRatio(font.MeasureString(text).Y);
        }

        protected string removeNonBreakingSpaces(string text)
        {
            // Non-breaking spaces that padded out emojis or held punctuation in place become plain
            // spaces after wrapping, so drawing and length use ordinary spaces.
            return text.Replace(Constants.NonBreakingSpace, " ");
        }

        public static string SanitizeText(string text)
        {
            // Only newlines and spaces are trimmed from the ends; tabs and other whitespace stay.
            text = text.Trim(new char[] {'\n',' '});

            string replaceableChars = "?:;!»";

            for (int i = 0 ; i < replaceableChars.Length ; i++)
            {
                var c = replaceableChars[i];
                // Gluing a space to the following ?:;!» keeps that punctuation from being wrapped
                // onto a line by itself.
                text = text.Replace(" "+c, Constants.NonBreakingSpace + c);
            }

            text = text.Replace("« ", "«" + Constants.NonBreakingSpace);

            return text;
        }

        /// <summary>
        /// Adds carriage returns to match the screen effective width.
        /// </summary>
        /// <param name="text">The text that needs to be split, if necessary, to match the screen's width.</param>
        /// <returns>The original text with carriage returns to ensure no message exceedes the screen width.</returns>
        protected string wrapText(string text)
        {
            // The line height doubles as the emoji size, so each emoji is a square one line tall.
            int lineHeight = (int)measureStringHeightAtRatio(" ");

            //* This defines the width of the character used to mask the space taken by each emoji
            int nonBreakingSpaceWidth = (int)measureStringWidthAtRatio(Constants.NonBreakingSpace);

            int currentLine = 0;
            string line = "";
            string wrappedText = "";

            // The loop consumes text from the front into line. A too-long line is cut at its last
            // space, and the cut-off part goes back onto text to be processed again.
            while (text.Length > 0)
            {
                bool shouldRemove = true;
                // We check if we are dealing with an emoji and process
                if(Message.IsEmoji(text))
                {

                    // We need to know if theres enough space on this line to add an emoji of lineHeight width, if not, we move to the nex line
                    if(!isLineTooLong(measureStringWidthAtRatio(line) + lineHeight))
                    {
                        try
                        {
                            var position = new Point(padding.X + (int)measureStringWidthAtRatio(line), padding.Y + currentLine * lineHeight);
                            // The emoji's index counts the finished text plus the current line,
                            // which still holds the placeholder spaces of earlier emojis.
                            Emoji emoji = new Emoji(Game, Emoji.EmojiCode(text), wrappedText.Length + line.Length /* We ignore the length of nonBreakingSpaces since there are only there to fake emojis, not to match wrappedText */, position, lineHeight);
                            emoji.Initialize();
                            // We add it to the list of emojis
                            emojis.Add(emoji);

                            // We mask the emoji in the string with a non breaking space
                            for(int i = 0; i * nonBreakingSpaceWidth <= emoji.Bounds.Width; i++)
                            {
                                line += Constants.NonBreakingSpace;
                            }

                            // We have to take care of surrogate pairs as the hardware we are aiming to work with takes
                            // them into account and the emojis are encoded in UTF-16, which translates to surrogate pairs
                            if(System.Char.IsSurrogatePair(text, 0))
                            {
                                // The first half of a surrogate pair is removed here and the
                                // second half at the removal step below, so the emoji is dropped
                                // as two chars.
                                text = text.Remove(0, 1);
                            }
                        }
                        catch (ContentLoadException)
                        {
                            if (System.Char.IsSurrogatePair(text, 0))
                            {
                                text = text.Remove(0, 1);
                            }
                        }
                    }
                    else
                    {
                        // No room for the emoji, so it stays in text and the line is broken early.
                        // The emoji is tried again on a fresh line.
                        shouldRemove = false;
                    }
                }
                else
                {
                    // We add the current char to the current line being processed
                    line += text[0];
                }

                // We now remove the starting char from the remaining text to be processed
                if(shouldRemove)
                {
                    text = text.Remove(0, 1);
                }
                

                // If the line we are processing is too long, then we go back to the last word then move to the next line
                if (isLineTooLong(line) || !shouldRemove)
                {
                    // Since we need to separate the last of the full words of the line to the next line, we need to ve
                    // sure we do not reference an unexisting index
                    int separatingSpaceIndex = line.LastIndexOf(' ');
                    // With no space in the line, the split falls before the last char, so only one
                    // char moves to the next line.
                    separatingSpaceIndex = separatingSpaceIndex >= 0 ? separatingSpaceIndex : line.Length - 1;

                    // we add the characters to the text to process : they should not dissapear, they are just being
                    // pushed to the next line
                    // We also delete the special " " we put at the beginning of the line for no reason
                    int trimmed = text.Length + line.Length - separatingSpaceIndex;
                    text = (text.Insert(0, line.Substring(separatingSpaceIndex, line.Length - separatingSpaceIndex)))
                        .TrimStart(' ').TrimStart(Constants.NonBreakingSpace.ToCharArray());
                    trimmed -= text.Length;

                    // The emojis whose placeholders are pushed to the next line go with them, to
                    // where their placeholders start there, one line return later in the text
                    foreach (Emoji emoji in emojis)
                    {
                        int start = emoji.CharPosition - wrappedText.Length - separatingSpaceIndex - trimmed;
                        if (start >= 0)
                        {
                            emoji.Move(new Point(padding.X + (int)measureStringWidthAtRatio(text.Substring(0, start)), padding.Y + (currentLine + 1) * lineHeight));
                            emoji.CharPosition += 1 - trimmed;
                        }
                    }

                    // We add ou processed line to the final text along with a carriage return for the next one (if
                    // there is some text to be processed)
                    wrappedText += line.Substring(0, separatingSpaceIndex) + ((text.Length > 0) ? "\n" : "");

                    // We then prepare a new line
                    line = "";
                    currentLine++;
                }
            }

            // We add the last line to the final text
            wrappedText += line;

            // We return the text with page breaks to ensure it fits the screen
            return wrappedText;
        }

        /// <summary>
        /// Both overloads are virtual so subclasses can change the wrap limit. The usable width is
        /// the bubble width minus padding on each side.
        /// </summary>
        protected virtual bool isLineTooLong(string line)
        {
            return isLineTooLong(measureStringWidthAtRatio(line));
        }

        protected virtual bool isLineTooLong(float width)
        {
            return width >= parent.Bounds.Width - padding.X * 2;
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);

            // We update all the emojis contained in the text one by one
            foreach(var emoji in emojis)
            {
                emoji.Update(gameTime, parent.Bounds.Location);
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // We display the text to the screen
            spriteBatch.DrawString(font, text, (parent.Bounds.Location + padding).ToVector2(), parent.ForegroundColor * parent.Alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 1);

            // Once we are done, we display the emojis at their location
            foreach(var emoji in emojis)
            {
                emoji.Draw(gameTime, spriteBatch);
            }
        }
    }
}
