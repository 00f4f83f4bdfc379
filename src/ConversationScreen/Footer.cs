/*
 * Runs the choice bar at the bottom of the conversation: three buttons (text, picture, emoji) stay
 * locked until AddChoice sends a choice their way, and text and emoji choices go into two sliding
 * panes. ConversationScreen adds the choices and calls Update and Draw every frame; it calls
 * HandleInput only while the story waits. HandleInput returns a tapped text choice and records it
 * in LastClickedChoiceID, which the screen's Choose reads. An emoji tap calls the game's Choose at
 * once, and the picture button opens the camera screen. EmptyAndClose clears every choice, locks
 * all buttons again and forgets the selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

using EMMA.CameraScreen;

namespace EMMA.ConversationScreen
{
    class Footer : FooterBaseChoices, IChoiceManager
    {
        private FooterChoices textChoices;
        /// <summary>
        /// Only one picture choice is kept, so a later one overwrites the id and its index.
        /// </summary>
        private string pictureChoice;
        private int pictureChoiceIdx;
        private FooterChoices emojiChoices;

        private LockedOnOffPicture textButton;
        private LockedOnOffPicture pictureButton;
        private LockedOnOffPicture emojiButton;

        private Rectangle textButtonZone;
        private Rectangle pictureButtonZone;
        private Rectangle emojiButtonZone;

        /// <summary>
        /// Corner masks: 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left. Index 2 uses the
        /// size of MessageMasks[0] and the others MessageMasks[1]; bottomMask fills the margin
        /// strip under the bar.
        /// </summary>
        private Rectangle[] maskDestination;
        private Rectangle bottomMask;

        private Animation pulseSelfieAnimation;

        /// <summary>
        /// Reassigned in LoadContent from the bar's own height, so every Footer shares the last
        /// loaded value.
        /// </summary>
        public static int Height = Configuration.ToRatio(160);
        private static Color lockedColor = new Color(109, 109, 108);

        /// <summary>
        /// Adds the taller of the two panes and the bottom margin, so the screen makes room for
        /// whichever pane is bigger.
        /// </summary>
        public override int VisibleHeight { get { return base.VisibleHeight + MathHelper.Max(textChoices.VisibleHeight, emojiChoices.VisibleHeight) + Footer.Margin.Y; } }
        public static Point Margin = Configuration.ToRatio(new Point(46));

        /// <summary>
        /// Open position leaves one margin between the bar and the bottom of the viewport.
        /// </summary>
        protected override int OpenYPos { get { return (Game as TheGame).Viewport.Height - bounds.Height - Margin.Y; } }
        public int? LastClickedChoiceID { get; private set; }

        public override bool HasChoices { get { return this.textChoices.HasChoices || this.emojiChoices.HasChoices; } }

        /// <summary>
        /// Width starts at zero; LoadContent sets the real width and position.
        /// </summary>
        public Footer(Game game)
            : base(game, new Rectangle(0, 0, 0, Footer.Height))
        {
            this.LastClickedChoiceID = null;

            this.textChoices = new FooterTextChoices(Game);
            this.emojiChoices = new FooterEmojiChoices(Game);
        }

        public override void Initialize()
        {
            base.Initialize();

            var buttonMaskSizeRatio = new Point[] { 
                Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size),
                Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)
            };
            this.maskDestination = new Rectangle[]
            {
                new Rectangle(this.bounds.Location, buttonMaskSizeRatio[1]),
                new Rectangle(this.bounds.Location + new Point(this.bounds.Width - buttonMaskSizeRatio[1].X, 0), buttonMaskSizeRatio[1]),
                new Rectangle(this.bounds.Location + this.bounds.Size - buttonMaskSizeRatio[0], buttonMaskSizeRatio[0]),
                new Rectangle(this.bounds.Location + new Point(0, this.bounds.Height - buttonMaskSizeRatio[1].Y), buttonMaskSizeRatio[1])
            };

            this.bottomMask = new Rectangle(this.bounds.Location + new Point(0, this.bounds.Height),
                new Point(this.bounds.Width, Footer.Margin.Y));

            this.textChoices.Initialize();
            this.emojiChoices.Initialize();
        }

        protected override void LoadContent()
        {
            var buttonSizeRatio = Configuration.ToRatio(new Point(60, 46));
            // Button height is the bar height minus twice the scaled 46; the width is passed as
            // -1.
            var buttonSize = new Point(bounds.Height - buttonSizeRatio.Y * 2, -1);
            // The bar is placed with its top at the viewport's bottom edge and one margin on each
            // side.
            this.bounds = new Rectangle(Footer.Margin.X, (Game as TheGame).Viewport.Height,
                (Game as TheGame).Viewport.Width - Footer.Margin.X * 2, this.bounds.Height);
            this.location = bounds.Location;
            Height = this.bounds.Height;
            var buttonYPosition = Bounds.Height / 2;
            // Text sits at the left, picture in the centre and emoji at the right, each vertically
            // centred by its origin vector.
            this.textButton = new LockedOnOffPicture(Game, "pictos/conv_text_locked",
                new Point(Configuration.ToRatio(162), buttonYPosition),
                Color.White,
                Color.White,
                Color.White,
                buttonSize,
                new Vector2(0f, 0.5f));
            this.pictureButton = new LockedOnOffPicture(Game, "pictos/conv_selfie_locked",
                new Point(bounds.Width / 2, buttonYPosition),
                Color.White,
                Color.White,
                Color.White,
                buttonSize,
                new Vector2(0.5f, 0.5f));
            this.emojiButton = new LockedOnOffPicture(Game, "pictos/conv_smiley_locked",
                new Point(bounds.Width - Configuration.ToRatio(162), buttonYPosition),
                Color.White,
                Color.White,
                Color.White,
                buttonSize,
                new Vector2(1f, 0.5f));

            this.Add(this.textButton, -1);
            this.Add(this.pictureButton, -1);
            this.Add(this.emojiButton, -1);

            this.textButton.Initialize();
            this.pictureButton.Initialize();
            this.emojiButton.Initialize();

            this.textButtonZone = textButton.Bounds;
            // Inflate grows each side by the given amount, so a zone is three times the button's
            // size around it: a 40x40 button gets a 120x120 tap zone.
            this.textButtonZone.Inflate(this.textButtonZone.Width, this.textButtonZone.Height);
            this.pictureButtonZone = pictureButton.Bounds;
            this.pictureButtonZone.Inflate(this.pictureButtonZone.Width, this.pictureButtonZone.Height);
            this.emojiButtonZone = emojiButton.Bounds;
            this.emojiButtonZone.Inflate(this.emojiButtonZone.Width, this.emojiButtonZone.Height);

            // One-pixel line across the top of the bar.
            this.Add(new PictureGameElement(Game, Configuration.PlainColor, Point.Zero, new Point(bounds.Width, 1)));
        }

        /// <summary>
        /// Texture name suffix for a button's locked look.
        /// </summary>
        private string _locked(LockedOnOffPicture p)
        {
            if (!p.IsLocked)
                return "";
            return "_locked";
        }
        /// <summary>
        /// Opens the text pane when there are text choices, otherwise the emoji pane; the picture
        /// pane never opens here.
        /// </summary>
        public override void Open()
        {
            base.Open();

            if (this.textChoices.HasChoices)
            {
                this.openTextPane();
                return;
            }
            if (this.emojiChoices.HasChoices)
            {
                this.openEmojiPane();
            }
            
        }

        private void closeAllPanes()
        {
            this.closeTextPane();
            this.closeEmojiPane();
            this.closePicturePane();
        }

        /// <summary>
        /// Opening any pane closes all three first, so only one button is on at a time; a locked
        /// button keeps its locked texture.
        /// </summary>
        private void openTextPane()
        {
            this.closeAllPanes();

            this.textChoices.Open();
            this.textButton.TurnOn();

            if (!this.textButton.IsLocked)
                this.textButton.ChangeTexture("pictos/conv_text_on");
        }

        private void closeTextPane()
        {
            this.textChoices.Close();
            this.textButton.TurnOff();
            this.textButton.ChangeTexture("pictos/conv_text" + _locked(this.textButton));
        }
       
        private void openEmojiPane()
        {
            this.closeAllPanes();

            this.emojiChoices.Open();
            this.emojiButton.TurnOn();

            if (!this.emojiButton.IsLocked)
                this.emojiButton.ChangeTexture("pictos/conv_smiley_on");
        }

        private void closeEmojiPane()
        {
            this.emojiChoices.Close();
            this.emojiButton.TurnOff();
            this.emojiButton.ChangeTexture("pictos/conv_smiley" + _locked(this.emojiButton));
        }

        /// <summary>
        /// Choosing the picture counts as a click: it records the picture's index, vibrates and
        /// pushes a CameraScreen for that picture id.
        /// </summary>
        private void openPicturePane()
        {
            this.closeAllPanes();
            
            this.pictureButton.TurnOn();

            if (!this.pictureButton.IsLocked)
                this.pictureButton.ChangeTexture("pictos/conv_selfie_on");

            this.LastClickedChoiceID = this.pictureChoiceIdx;

            (Game as TheGame).Vibrate(true);
            (Game as TheGame).ScreenManager.AddScreen(new CameraScreen.CameraScreen(this.pictureChoice), true, true);
        }

        private void closePicturePane()
        {
            this.pictureButton.TurnOff();
            this.pictureButton.ChangeTexture("pictos/conv_selfie" + _locked(pictureButton));
        }

        public override void Close()
        {
            EmptyAndClose();
        }

        public override void EmptyAndClose()
        {
            // Closes over the longer of the two pane animation times, then empties everything and
            // locks all three buttons.
            this.Close(Math.Max(this.textChoices.AnimationTime, this.emojiChoices.AnimationTime));
            this.textChoices.EmptyAndClose();
            this.pictureChoice = null;
            this.unpulseSelfieButton();
            this.emojiChoices.EmptyAndClose();
            this.textButton.ChangeTexture("pictos/conv_text_locked");
            this.textButton.Lock();
            this.pictureButton.ChangeTexture("pictos/conv_selfie_locked");
            this.pictureButton.Lock();
            this.emojiButton.ChangeTexture("pictos/conv_smiley_locked");
            this.emojiButton.Lock();
            this.LastClickedChoiceID = null;
        }

        /// <summary>
        /// Empty text is ignored. A picture takes priority, then an emoji, and anything else is
        /// text.
        /// </summary>
        public override void AddChoice(string choiceText, int index)
        {
            if (choiceText.Length <= 0)
                return;

            var picId = Message.IsPicture(choiceText);
            if (picId != null)
            {
                this.pictureChoice = picId;
                this.pictureChoiceIdx = index;
                this.pictureButton.ChangeTexture("pictos/conv_selfie");
                this.pictureButton.Unlock();
                // The selfie button pulses after 6000 ms only if no text or emoji choice was added
                // before it; later text or emoji choices stop the pulse.
                if (this.emojiButton.IsLocked && this.textButton.IsLocked)
                    this.pulseSelfieButton(6000f);
                return;
            }

            if (Message.IsEmoji(choiceText))
            {
                this.emojiChoices.AddChoice(choiceText, index);
                this.emojiButton.ChangeTexture("pictos/conv_smiley");
                this.emojiButton.Unlock();
                this.unpulseSelfieButton();
                return;
            }

            this.textChoices.AddChoice(choiceText, index);
            this.textButton.ChangeTexture("pictos/conv_text");
            this.textButton.Unlock();
            this.unpulseSelfieButton();
        }

        /// <summary>
        /// Each choice's index is its position in the array.
        /// </summary>
        public void AddChoices(string[] choices)
        {
            for (int i = 0; i < choices.Length; ++i)
                this.AddChoice(choices[i], i);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Children are placed relative to the bar, which moves.
            foreach (GameElement e in this.children)
                e.Update(gameTime, this.bounds.Location);

            // Update texts's position
            this.textChoices.Update(gameTime);
            this.emojiChoices.Update(gameTime);

            // The top corner masks follow the higher open pane, the one with the smaller Top; with
            // no pane open they sit on the bar itself.
            FooterBaseChoices firstChoice = this;
            if (this.textChoices.IsOpen || this.emojiChoices.IsOpen)
                firstChoice = (this.textChoices.Bounds.Top < this.emojiChoices.Bounds.Top) ? this.textChoices : this.emojiChoices;

            // Update masks'position
            this.maskDestination[0].Location = firstChoice.Bounds.Location;
            this.maskDestination[1].Location = firstChoice.Bounds.Location + new Point(firstChoice.Bounds.Width - this.maskDestination[1].Width, 0);
            this.maskDestination[2].Location = this.bounds.Location + this.bounds.Size - this.maskDestination[2].Size;
            this.maskDestination[3].Location = this.bounds.Location + new Point(0, this.bounds.Height - this.maskDestination[3].Height);
            this.bottomMask.Location = this.bounds.Location + new Point(0, this.bounds.Height);

            // Update button zones
            Point halfFactor = new Point(2);
            // Tap zones are re-centred on their buttons every frame because the bar moves.
            this.textButtonZone.Location = this.textButton.Bounds.Center - this.textButtonZone.Size / halfFactor;
            this.pictureButtonZone.Location = this.pictureButton.Bounds.Center - this.pictureButtonZone.Size / halfFactor;
            this.emojiButtonZone.Location = this.emojiButton.Bounds.Center - this.emojiButtonZone.Size / halfFactor;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (Game is TheGame)
            {
                TheGame game = Game as TheGame;
                // The masks are drawn in their own sprite batch, begun with the extra flag set and
                // then restarted without it. Each corner gets its own SpriteEffects from
                // Configuration.MaskEffects.
                game.ScreenManager.EndSpriteBatch(spriteBatch);
                game.ScreenManager.BeginSpriteBatch(spriteBatch, null, true);
                for (short i = 0; i < 4; i++)
                {
                    spriteBatch.Draw(Configuration.MessageMasks[i == 2 ? 0 : 1],
                        this.maskDestination[i],
                        Configuration.MessageMasks[i == 2 ? 0 : 1].Bounds,
                        Color.White,
                        0f,
                        Vector2.Zero,
                        Configuration.MaskEffects[i],
                        0f);
                }

                spriteBatch.Draw(Configuration.PlainColor, this.bottomMask, Color.White);

                game.ScreenManager.EndSpriteBatch(spriteBatch);
                game.ScreenManager.BeginSpriteBatch(spriteBatch, null, false);
            }

            // Panes draw before the bar fill, so the bar covers their lower part.
            if (emojiChoices.IsOpen)
                emojiChoices.Draw(gameTime, spriteBatch);
            if (textChoices.IsOpen)
                textChoices.Draw(gameTime, spriteBatch);
            spriteBatch.Draw(Configuration.PlainColor, this.bounds, Configuration.MainColor);
            base.Draw(gameTime, spriteBatch);
            (Game as TheGame).ScreenManager.ResetMask();
        }

        /// <summary>
        /// Only a fully open pane takes input. A text tap is recorded and returned; an emoji tap is
        /// recorded and sent through the game's Choose at once, returning null so nothing is put in
        /// the sender.
        /// </summary>
        public override int? HandleInput(TouchManager touchManager)
        {
            int? tappedChoice = null;

            if (this.textChoices.IsFullyOpen)
                tappedChoice = this.textChoices.HandleInput(touchManager);
            else if (this.emojiChoices.IsFullyOpen)
            {
                tappedChoice = this.emojiChoices.HandleInput(touchManager);
                if (tappedChoice.HasValue)
                {
                    this.LastClickedChoiceID = (int)tappedChoice;
                    (Game as TheGame).Choose();
                    return null;
                }
            }

            // Buttons are checked only when no choice was tapped, in the order text, picture,
            // emoji, and only while unlocked.
            if (!tappedChoice.HasValue)
            {
                if (!this.textButton.IsLocked && touchManager.IsTapped(this.textButtonZone))
                    this.openTextPane();
                else if (!this.pictureButton.IsLocked && touchManager.IsTapped(this.pictureButtonZone))
                    this.openPicturePane();
                else if (!this.emojiButton.IsLocked && touchManager.IsTapped(this.emojiButtonZone))
                    this.openEmojiPane();
            }
            else
                this.LastClickedChoiceID = (int)tappedChoice;

            return tappedChoice;
        }

        private void pulseSelfieButton(float delay = 0f)
        {
            // Animates alpha toward 1 if it is 0, otherwise toward 0, over 1000 ms after the
            // delay; updatePulse restarts it when done, so it alternates until unpulseSelfieButton
            // runs.
            this.pulseSelfieAnimation = new Animation(Game, new Animation.Setter(this.updatePulse), new CubicOutInterpolator(this.pictureButton.Alpha, (this.pictureButton.Alpha == 0f) ? 1f : 0f, 1000f), delay);
        }

        private void unpulseSelfieButton()
        {
            // Cancels any pulse and restores full opacity.
            if (this.pulseSelfieAnimation != null)
            {
                this.pulseSelfieAnimation.Cancel();
                this.pulseSelfieAnimation = null;
            }
            this.pictureButton.Alpha = 1f;
        }

        private void updatePulse(float value, bool isDone)
        {
            this.pictureButton.Alpha = value;
            if (isDone)
                this.pulseSelfieButton(0f);
        }
    }
}
