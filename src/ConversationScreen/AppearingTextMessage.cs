/*
 * Shows a message's text by revealing it one character at a time and, when the text changes,
 * erasing it backwards before revealing the replacement. Update drives a three-state direction:
 * APPEARING appends the next character of text to displayedText, DISAPPEARING removes the last
 * one, and STATIC does nothing. ChangeText queues the new text in nextText and starts erasing.
 * Once displayedText is empty, onDisapparitionDone wraps the queued text and switches to
 * appearing. After every step the parent's height is refitted to the visible text, and height
 * changes pile up in SizeChange for the owning message to consume.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA.ConversationScreen
{
    class AppearingTextMessage : TextMessage
    {
        private enum ApparitionDirection
        {
            APPEARING =  1,
            DISAPPEARING = -1,
            STATIC = 0,
        };

        /// <summary>
        /// Shared by every instance; erasing runs at half this period, so 50 gives 50 ms per
        /// revealed character and 25 ms per erased one.
        /// </summary>
        public static int CharacterSpeed = 50; // Milisecond between two appearing chars
        /// <summary>
        /// Counts down once per revealed character: from 3 the first three characters are silent,
        /// then a tick plays on every second character because it is reset to 1. New text does not
        /// reset it.
        /// </summary>
        private short soundCountdown;
        private Random rnd;
        private bool isApparitionDone {get {return direction == ApparitionDirection.APPEARING && displayedText.Length == text.Length;}}
        private bool isDisapparitionDone {get {return direction == ApparitionDirection.DISAPPEARING && displayedText.Length == 0;}}
        private bool hasNextText {get {return nextText != null && nextText.Length > 0;}}
        private int minHeight;

        private string displayedText;
        private ApparitionDirection direction;
        private double timer;
        private string nextText, rawText;
        /// <summary>
        /// False for empty text and for the placeholder answer; Draw greys the text and ChangeText
        /// skips erasing in that case.
        /// </summary>
        public bool HasText {get {return text.Length > 0 && text != Constants.Get("default-answer");}}
        public int SendWidth {get; set;}
        public bool HasBeenResized = false;
        public int SizeChange = 0;


        public AppearingTextMessage(Message parent, string text) : base (parent, text)
        {
            minHeight = (int) measureStringHeightAtRatio(" ");
            SendWidth = 0;
            displayedText = "";
            direction = ApparitionDirection.APPEARING;
            timer = 0;
            // Passing true fits the height without recording a SizeChange, so construction is not
            // reported to the owner as a resize.
            updateSize(true);
            soundCountdown = 3;
            rnd = new Random();
        }

        protected override bool isLineTooLong(string line) 
        {
            return measureStringWidthAtRatio(line) >= parent.Bounds.Width - padding.X * 2 - SendWidth;
        }


        private void updateSize(bool noParentUpdate = false)
        {
            int previousHeight = parent.Bounds.Height;
            int displayedMinHeight = (int) measureStringHeightAtRatio(displayedText);
            // Falls back to one space's height so an empty box still keeps a line.
            if (displayedMinHeight <= 0)
            {
                displayedMinHeight = minHeight;
            }
            parent.Resize(new Point(parent.Bounds.Width, displayedMinHeight + padding.Y * 2));
            if (!noParentUpdate && (previousHeight != parent.Bounds.Height))
            {
                if (!HasBeenResized)
                {
                    SizeChange = 0;
                }
                // Accumulates old minus new height until the owner clears HasBeenResized: growing
                // from 80 to 110 gives -30, and growing on to 140 before it is consumed gives -60.
                SizeChange += previousHeight - parent.Bounds.Height;
                HasBeenResized = true;
            }
        }

        public void ChangeText(string nextText)
        {
            // rawText holds the unwrapped input, so asking again for the current text does
            // nothing.
            if (nextText == rawText)
            {
                return;
            }
            if (nextText == Constants.Get("default-answer"))
            {
                // The placeholder shows at once without animation; clearing rawText makes any
                // later text count as new, even the previous input.
                rawText = null;
                text = nextText;
                displayedText = text;
                direction = ApparitionDirection.STATIC;
                updateSize();
                emojis.Clear();
                return;
            }

            if (Message.IsEmoji(nextText))
            {
                // Emoji text replaces the current text at once and is shown whole, with no erase
                // or reveal.
                this.nextText = nextText;
                onDisapparitionDone();
                displayedText = text;
                direction = ApparitionDirection.STATIC;
                updateSize();
                return;
            }

            this.nextText = nextText;
            direction = ApparitionDirection.DISAPPEARING;
            // With nothing real on screen there is nothing to erase, so the new text starts
            // appearing straight away.
            if (!HasText)
            {
                displayedText = "";
                onDisapparitionDone();
            }
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            if (direction != ApparitionDirection.STATIC)
            {
                double workingPeriod = CharacterSpeed * (direction == ApparitionDirection.APPEARING ? 1f : 0.5f);
                // Time is banked and spent one period per character, so a 120 ms frame while
                // appearing reveals two characters and keeps 20 ms.
                timer += gameTime.ElapsedGameTime.TotalMilliseconds;
                while (direction != ApparitionDirection.STATIC && timer >= workingPeriod)
                {
                    timer -= workingPeriod;
                    if (direction == ApparitionDirection.APPEARING)
                    {
                        // Text must be non-empty while appearing, since the character at the
                        // displayed length is read before completion is checked.
                        displayedText += text[displayedText.Length].ToString();
                        if (soundCountdown <= 0)
                        {
                            ((TheGame) parent.Game).PlaySound(string.Format("snd__tick_txt_{0}", rnd.Next(1, 3)));
                            soundCountdown = 1;
                        }
                        else
                        {
                           --soundCountdown; 
                        }
                    }
                    else
                    {
                        if (displayedText.Length > 0)
                            displayedText = displayedText.Remove(Math.Max(displayedText.Length - 1, 0), 1);
                    }
                    updateSize();

                    // Stops when the reveal completes or when an erase ends with nothing queued;
                    // with text queued, erasing hands over to appearing inside the same loop.
                    if (isApparitionDone || (isDisapparitionDone && !hasNextText))
                    {
                        direction = ApparitionDirection.STATIC;
                    }
                    else if (isDisapparitionDone)
                    {
                        onDisapparitionDone();
                    }
                }
            }
            base.Update(gameTime, translation);
        }

        private void onDisapparitionDone()
        {
            emojis.Clear();
            rawText = nextText;
            // Emptying nextText makes hasNextText false, so the next finished erase stops instead
            // of starting another reveal.
            text = removeNonBreakingSpaces(wrapText(SanitizeText(nextText)));
            nextText = "";
            direction = ApparitionDirection.APPEARING;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, displayedText, (parent.Bounds.Location + padding).ToVector2(), HasText ? parent.ForegroundColor : Color.Gray * parent.Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 1f);
            foreach (Emoji emoji in emojis)
            {
                // Emojis stay hidden until the reveal has passed their position.
                if (emoji.IsBeforePos(displayedText.Length))
                {
                    emoji.Draw(gameTime, spriteBatch);
                }
            }
        }
    }
}
