/**
 * This file contains the choice panes and choice messages of the footer of the conversation screen
 **/

using System;
using System.Linq;
using System.Resources;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Android.Views;

namespace EMMA.ConversationScreen
{
    /**
     * Class for the message container at the bottom of the conversation screen
     * */
    class ChoiceTextMessage : TextMessage
    {
        /// <summary>
        /// Measures the text's height and sizes the parent from it. Text that fits in one footer
        /// height gets a footer-high parent with the text centred vertically; for example, a footer
        /// 100 high and text 60 high give a top padding of 20. Taller text gets a fixed scaled
        /// padding of 20, and the parent grows to the text height plus that padding above and
        /// below.
        /// </summary>
        public ChoiceTextMessage(Message parent, string text, SpriteFont font = null)
            : base(parent, text, font)
        {
            int messageHeight = (int)measureStringHeightAtRatio(this.text);

            if (messageHeight <= Footer.Height)
            {
                this.parent.Resize(y: Footer.Height);
                padding.Y = (this.parent.Bounds.Height - messageHeight) / 2;
            }
            else
            {
                padding.Y = Configuration.ToRatio(20);
                this.parent.Resize(y: (messageHeight + padding.Y * 2));
            }
        }

        /// <summary>
        /// Text colour and alpha come from the parent, so the colours that ChoiceDirection switches
        /// on Select and Unselect show here. The text is drawn at the parent's location offset by
        /// the padding computed in the constructor.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(
                font,
                text,
                (parent.Bounds.Location + padding).ToVector2(),
                parent.ForegroundColor * parent.Alpha,
                0,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                1);

            foreach (Emoji emoji in emojis)
            {
                emoji.Draw(gameTime, spriteBatch);
            }
        }
    }

    class ChoiceDirection : MessageDirection
    {
        private Color foregroundColor, backgroundColor;
        public override Color ForegroundColor { get { return foregroundColor; } }
        public override Color BackgroundColor { get { return backgroundColor; } }
        public override float Appearance { get { return 0f; } }
        public override float AppearanceDone { get { return 0f; } }

        /// <summary>
        /// Every choice starts in the unselected colours, white text on the footer grey.
        /// </summary>
        public ChoiceDirection(Message parent, int yPos)
            : base(parent, new Point(0, yPos))
        {
            Unselect();
        }

        public void Unselect()
        {
            foregroundColor = Color.White;
            backgroundColor = Configuration.FooterGrey;
        }

        public void Select()
        {
            foregroundColor = Configuration.DarkGrey;
            backgroundColor = Color.White;
        }
    }

    class ChoiceMessage : Message, Choice
    {
        /// <summary>
        /// Horizontal inset on each side of a text choice; the message is built this much narrower
        /// on both sides than its container.
        /// </summary>
        public static Point Margin = Configuration.ToRatio(new Point(68));
        private int index;

        public string Text { get { return (messageType as ChoiceTextMessage).Text; } }
        public int GetIndex()
        {
            return index;
        }
        public Rectangle GetBounds()
        {
            return Bounds;
        }

        /// <summary>
        /// The message width is the container width minus two margins; with a container 1000 wide
        /// and a Margin.X of 68 it is 864, shifted 68 to the right. The text message is created
        /// before the direction, and its constructor already resizes this message to the text's
        /// height.
        /// </summary>
        public ChoiceMessage(Game game, int index, string text, int containerWidth, int yPos, SpriteFont font = null)
            : base(game, containerWidth - Margin.X * 2)
        {
            this.index = index;
            this.messageType = new ChoiceTextMessage(this, text, font);
            this.messageDirection = new ChoiceDirection(this, yPos);

            location.X += Margin.X;
            bounds = new Rectangle(new Point(Margin.X, 0), bounds.Size);
        }

        public void Select()
        {
            (messageDirection as ChoiceDirection).Select();
        }

        public void Unselect()
        {
            (messageDirection as ChoiceDirection).Unselect();
        }
    }

    /// <summary>
    /// Carries its index so HandleInput can report which emoji was tapped.
    /// </summary>
    class EmojiChoice : Emoji, Choice
    {
        private int index;

        public int GetIndex()
        {
            return index;
        }
        public Rectangle GetBounds()
        {
            return Bounds;
        }

        public EmojiChoice(Game game, int emojiCode, int index, Point position, int height)
            : base(game, emojiCode, 0, position, height)
        {
            this.index = index;
        }
    }

    /// <summary>
    /// A panel that slides vertically between ClosedYPos and OpenYPos by animating its location. At
    /// most one open or close animation is kept, and starting one cancels the other.
    /// </summary>
    abstract class FooterBaseChoices : GameElementContainer
    {
        private Animation openOrCloseAnimation;

        public abstract void AddChoice(string choiceText, int index);
        public abstract int? HandleInput(TouchManager touchManager);

        /// <summary>
        /// Open means some part of the panel is above the bottom of the viewport.
        /// </summary>
        public bool IsOpen { get { return VisibleHeight > 0; } }
        public bool IsFullyOpen { get { return IsOpen && bounds.Location.Y == OpenYPos; } }
        public virtual int VisibleHeight { get { return (Game as TheGame).Viewport.Height - Top; } }
        public virtual bool HasChoices { get { return children.Count > 0; } }

        /// <summary>
        /// When open, the panel's bottom edge sits just above the footer and its margin.
        /// </summary>
        protected virtual int OpenYPos { get { return (Game as TheGame).Viewport.Height - bounds.Height - Footer.Height - Footer.Margin.Y; } }
        protected virtual int ClosedYPos { get { return (Game as TheGame).Viewport.Height; } }

        /// <summary>
        /// Slide duration grows with the panel height, 166 ms per footer height. The arithmetic is
        /// integer: a height of 150 with a footer of 100 gives 24900 / 100 = 249 ms.
        /// </summary>
        public float AnimationTime { get { return bounds.Height * 166 / Footer.Height; } }

        public FooterBaseChoices(Game game) : base(game) { }
        public FooterBaseChoices(Game game, Rectangle bounds) : base(game, bounds) { }

        /// <summary>
        /// Starts closed with zero height, inset by the footer margin on the left and right.
        /// </summary>
        protected override void LoadContent()
        {
            bounds = new Rectangle(
                Footer.Margin.X,
                ClosedYPos,
                (Game as TheGame).Viewport.Width - Footer.Margin.X * 2,
                0);
            location = bounds.Location;
        }

        /// <summary>
        /// Stops the running slide so two interpolators never write location at once.
        /// </summary>
        private void cancelAnimation()
        {
            if (openOrCloseAnimation != null)
            {
                openOrCloseAnimation.Cancel();
                openOrCloseAnimation = null;
            }
        }

        /// <summary>
        /// Interpolates from the current Top, so opening during a close reverses from wherever the
        /// panel stands.
        /// </summary>
        public virtual void Open()
        {
            cancelAnimation();
            openOrCloseAnimation = new Animation(
                Game,
                delegate (float value, bool isdone)
                {
                    location = new Point(location.X, (int)value);
                },
                new LinearInterpolator(Top, OpenYPos, AnimationTime)
            );
        }

        /// <summary>
        /// A closed panel gets no new animation; any running one is still cancelled.
        /// </summary>
        protected void Close(float delay)
        {
            cancelAnimation();
            if (IsOpen)
            {
                openOrCloseAnimation = new Animation(
                Game,
                delegate (float value, bool isdone)
                {
                    location = new Point(location.X, (int)value);
                },
                new LinearInterpolator(Top, ClosedYPos, AnimationTime),
                delay
            );
            }
        }
        public virtual void Close()
        {
            Close(0);
        }
        /// <summary>
        /// Children are cleared before closing, so subclasses that reset their height first change
        /// the close duration.
        /// </summary>
        public virtual void EmptyAndClose()
        {
            children.Clear();
            Close();
        }
    }

    /// <summary>
    /// Hides one footer height lower behind the footer, counting only the part above the footer as
    /// visible. That makes IsOpen false until the panel clears the footer.
    /// </summary>
    abstract class FooterChoices : FooterBaseChoices
    {
        public override int VisibleHeight { get { return Math.Max(base.VisibleHeight - Footer.Height, 0); } }
        protected override int ClosedYPos { get { return base.ClosedYPos - Footer.Height; } }
        // The running fade, cancelled by the next one so that a delayed fade-in cannot show a
        // panel that was closed before it began.
        private Animation fade;
        public FooterChoices(Game game) : base(game) { }

        /// <summary>
        /// The 100 ms fade-in is delayed by AnimationTime, so it begins once the slide has ended.
        /// Cancelling the previous fade keeps a closing fade from fighting it.
        /// </summary>
        public override void Open()
        {
            base.Open();
            fade?.Cancel();
            fade = new Animation(
                Game,
                delegate (float value, bool isdone)
                {
                    Alpha = value;
                },
                new LinearInterpolator(0, 1, 100),
                AnimationTime);
        }

        /// <summary>
        /// Only an open panel slides and fades out; the fade-out starts at once and runs alongside
        /// the slide.
        /// </summary>
        public override void Close()
        {
            if (IsOpen)
            {
                base.Close();
                fade?.Cancel();
                fade = new Animation(
                    Game,
                    delegate (float value, bool isdone)
                    {
                        Alpha = value;
                    },
                    new LinearInterpolator(1, 0, 100));
            }
        }

        /// <summary>
        /// Returns the index of the first choice whose bounds are tapped, or null when none is. A
        /// text choice also becomes the only selected one and triggers a vibration with the
        /// validation sound.
        /// </summary>
        public override int? HandleInput(TouchManager touchManager)
        {
            foreach (Choice choice in children)
            {
                if (touchManager.IsTapped(choice.GetBounds()))
                {
                    if (choice is ChoiceMessage)
                    {
                        foreach (Choice otherChoices in children)
                        {
                            (otherChoices as ChoiceMessage).Unselect();
                        }

                        (choice as ChoiceMessage).Select();

                        (Game as TheGame).Vibrate(true);
                    }
                    return choice.GetIndex();
                }
            }
            return null;
        }
    }

    class FooterTextChoices : FooterChoices
    {
        public FooterTextChoices(Game game)
            : base(game)
        { }

        /// <summary>
        /// Adds a base height of 68 (scaled), which is the space left around the stacked messages.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            bounds.Size = new Point(bounds.Width, Bounds.Height + Configuration.ToRatio(68));
        }

        /// <summary>
        /// Each new message is placed at the panel's current height, then the panel grows by the
        /// message's height plus a 46 (scaled) gap. The result is messages stacked downward in the
        /// order they are added.
        /// </summary>
        public override void AddChoice(string choiceText, int index)
        {
            Message message = new ChoiceMessage(Game, index, choiceText, bounds.Width, bounds.Height);
            Add(message);
            bounds.Size = new Point(
                bounds.Width,
                bounds.Height + message.Bounds.Height + Configuration.ToRatio(46));
        }

        /// <summary>
        /// The height returns to its base before closing, so the close duration is computed from
        /// that base height.
        /// </summary>
        public override void EmptyAndClose()
        {
            bounds.Size = new Point(bounds.Width, Configuration.ToRatio(68));

            base.EmptyAndClose();
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, Configuration.MainColor);
            base.Draw(gameTime, spriteBatch);
        }
    }

    class FooterEmojiChoices : FooterChoices
    {
        /// <summary>
        /// X is the gap between emojis and the minimum margin at the panel's sides. Y is the space
        /// above and below an emoji inside its line.
        /// </summary>
        private static Point padding = Configuration.ToRatio(new Point(80, 20));
        private static int lineHeight = Footer.Height;
        private int currentLine;
        private int onALine;

        public FooterEmojiChoices(Game game) : base(game) {
            currentLine = 0;
            onALine = -1;
        }

        public override void Initialize()
        {
            base.Initialize();

        }

        /// <summary>
        /// Lays emojis out in rows one footer high, each row centred. The row width with the new
        /// emoji added is (n+1) emoji widths plus n gaps, using the first child's width for every
        /// emoji. If that width plus a side margin on each side exceeds the panel, or the panel is
        /// empty, a new line begins and the panel grows to currentLine × lineHeight.
        /// </summary>
        public override void AddChoice(string choiceText, int index)
        {
            int newChildrenWidth = 0;
            int childrenOnNewLine = 0;
            if (children.Count > 0)
            {
                // onALine is learned when the second line starts, and is -1 before then. After
                // that, the last line holds the count modulo onALine, or a full onALine when the
                // count is a multiple of it.
                childrenOnNewLine = onALine > 0 ? ((children.Count - 1) % onALine + 1) : children.Count;

                // For example, with emojis 100 wide, a gap of 80 and 2 already on the row: 3×100 +
                // 2×80 = 460.
                newChildrenWidth = (childrenOnNewLine + 1) * children[0].Bounds.Width + childrenOnNewLine * padding.X;
            }

            if (children.Count <= 0 || newChildrenWidth + padding.X * 2 > bounds.Width)
            {
                currentLine += 1;
                // onALine is recorded once, when the second line starts, as the number of emojis
                // on the full first line.
                if (currentLine > 1 && onALine <= -1)
                {
                    onALine = children.Count;
                }

                bounds.Size = new Point(bounds.Size.X, currentLine * lineHeight);
                childrenOnNewLine = 0;
                newChildrenWidth = 0;
            }

            int xPos = (bounds.Width / 2);

            // Re-centres the emojis already on the last row. Continuing the example, they move to
            // centre−230 and centre−50, and the new emoji goes to centre+130, so the row spans
            // centre±230.
            for (int i = children.Count - childrenOnNewLine; i < children.Count; i++)
            {
                children[i].Move(x: xPos - newChildrenWidth / 2);
                xPos += children[i].Bounds.Width + padding.X;
            }

            EmojiChoice newChild = new EmojiChoice(
                Game,
                Emoji.EmojiCode(choiceText),
                index,
                new Point(xPos - newChildrenWidth / 2, (currentLine - 1) * lineHeight + padding.Y),
                lineHeight - padding.Y * 2);
            Add(newChild);

            // An emoji alone on a fresh line is placed with its left edge at the centre, so it
            // shifts left by half its width.
            if (childrenOnNewLine == 0)
            {
                newChild.MoveBy(new Point(-newChild.Bounds.Width / 2, 0));
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, Configuration.MainColor);
            base.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// The line counters reset after the children are cleared, so the next AddChoice starts on
        /// the first line again.
        /// </summary>
        public override void EmptyAndClose()
        {
            base.EmptyAndClose();
            currentLine = 0;
            onALine = -1;
        }
    }
}
