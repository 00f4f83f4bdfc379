/*
 * Builds and runs the top bar of the conversation screen. It lays out the title, a status line, a
 * medallion, options and map buttons, and one colored circle per status. Each Update compares the
 * story's status with the last one seen; on a change it fades the old status text out, rebuilds
 * it, fades the new text in, and then shows the matching circle. MakeMapButtonGlow starts a chain
 * of 500-unit animations on a separate glow image drawn over the map icon. Each fade-in hands off
 * to a fade-out, and the chain ends after a set count or when it is cancelled. Taps on either
 * button push a new screen.
 */
using EMMA.MapScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace EMMA.ConversationScreen
{
    class Header : EMMA.Header
    {
        private ConversationScreen parentScreen;

        /// <summary>
        /// Last status read from the story; Update compares the story's current status against it
        /// to spot a change.
        /// </summary>
        private NourState nourState;
        private TextGameElement nourStateText;
        /// <summary>
        /// Holds one circle per status, all built in the constructor; only the circle for the
        /// current state is added as a child.
        /// </summary>
        private Dictionary<NourState, PictureGameElement> nourStateCircle;
        private Rectangle mapButton;
        /// <summary>
        /// Not a child: Draw paints it after base, over the map icon. Its alpha starts at 0 and
        /// only the glow animations raise it.
        /// </summary>
        private PictureGameElement mapGlowed;
        /// <summary>
        /// The running glow animation, or null. The glow callbacks return early once this is null.
        /// </summary>
        private Animation mapGlow;
        private Rectangle optionsButton;

        public Header(Game game, ConversationScreen parentScreen) : base(game, 0)
        {
            this.parentScreen = parentScreen;
            this.nourState = NourState.Online;

            // Title of the encounter
            GameElement title = new TextGameElement(Game, Constants.Get("conversation-title"),
                Point.Zero, Color.White, Vector2.Zero, Configuration.GetFontSize("header.name"));
            title.Initialize();
            this.Add(title);
            
            // Status text
            this.defineStatusText();
            // defineStatusText first places the text at Point.Zero because no earlier text exists;
            // the Move further down sets its real position.
            nourStateText.Initialize();


            // Medallion of Nour
            int iconHeight = bounds.Height - 2 * Header.padding.Y;
            int iconPosY = bounds.Height / 2;
            Point iconSize = new Point(0, iconHeight);
            GameElement medallion = new PictureGameElement(Game, "medaillon",
                new Point(Header.padding.X, iconPosY),
                iconSize,
                new Vector2(0f, 0.5f));
            medallion.Initialize();
            this.Add(medallion);

            // Name and status of current speaker
            Point textTopLeft = new Point(medallion.Right + Configuration.ToRatio(56), Configuration.ToRatio(26));
            title.Move(textTopLeft.X, textTopLeft.Y);
            this.nourStateText.Move(textTopLeft.X, bounds.Height - Configuration.ToRatio(26));
            this.nourStateText.Update(new GameTime());

            // Options button
            iconSize.Y = bounds.Height - 2 * Header.padding.X;
            var optionsIcon = new PictureGameElement(Game, "pictos/header_settings",
                new Point((Game as TheGame).Viewport.Width - Header.padding.X, iconPosY),
                iconSize,
                new Vector2(1f, 0.5f));
            optionsIcon.Initialize();
            this.Add(optionsIcon);
            this.optionsButton = optionsIcon.Bounds;
            // Inflating by half the width and height on each side doubles the tap area around the
            // icon, so a 40 by 40 icon gets an 80 by 80 target.
            this.optionsButton.Inflate(this.optionsButton.Width / 2, this.optionsButton.Height / 2);

            // Map button
            iconSize.Y = bounds.Height - (int)(1.2f * Header.padding.X);
            // Positioned from optionsIcon's left edge, so the options icon has to be built first.
            var mapIcon = new PictureGameElement(Game, "pictos/header_map",
                new Point(optionsIcon.Bounds.Left - Configuration.ToRatio(85), iconPosY),
                iconSize,
                new Vector2(1f, 0.5f));
            mapIcon.Initialize();
            this.Add(mapIcon);
            this.mapButton = mapIcon.Bounds;
            this.mapButton.Inflate(this.mapButton.Width / 2, this.mapButton.Height / 2);
            // Uses the same position, size and anchor as the map icon, so the glow lies exactly
            // over it.
            this.mapGlowed = new PictureGameElement(Game, "pictos/header_map_glow", new Point(optionsIcon.Bounds.Left - Configuration.ToRatio(85), iconPosY),
                iconSize,
                new Vector2(1f, 0.5f));
            this.mapGlowed.Initialize();
            this.mapGlowed.Alpha = 0f;

            // Status Coloured Circle
            var circleSize = new Point(iconHeight / 4);
            var circlePosition = new Point(medallion.Right + circleSize.X / 3,
                this.Bounds.Bottom - Configuration.ToRatio(42));

            this.nourStateCircle = new Dictionary<NourState, PictureGameElement>();

            this.nourStateCircle[NourState.Online] = new PictureGameElement(Game,
                "pictos/header_statusConnected",
                circlePosition,
                circleSize,
                new Vector2(1f, 1f));

            this.nourStateCircle[NourState.Busy] = new PictureGameElement(Game,
                    "pictos/header_statusBusy",
                    circlePosition,
                    circleSize,
                    new Vector2(1f, 1f));

            this.nourStateCircle[NourState.Away] = new PictureGameElement(Game,
                    "pictos/header_statusOffline",
                    circlePosition,
                    circleSize,
                    new Vector2(1f, 1f));

            // Only the current state's circle goes into children; the other circles exist but are
            // not added.
            this.Add(this.nourStateCircle[this.nourState]);
        }

        public void MakeMapButtonGlow()
        {
            this.cancelGlowIfNeeded();
            // Starts with a fade-in; each fade-in and fade-out pair lowers glowsLeft by one, so 10 gives
            // ten full glows ending on a fade-out to 0.
            this.glowOutIsDone(10);
        }

        /// <summary>
        /// Cancels any running glow and hides the glow image. A later MakeMapButtonGlow therefore
        /// starts from alpha 0.
        /// </summary>
        private void cancelGlowIfNeeded()
        {
            if (this.mapGlow != null)
            {
                this.mapGlow.Cancel();
                this.mapGlow = null;
                this.mapGlowed.Alpha = 0f;
            }
        }

        /// <summary>
        /// Fades the glow from 1 to 0. When the fade ends, it starts another fade-in if glowsLeft
        /// is above 0; otherwise it clears mapGlow, which ends the chain.
        /// </summary>
        private void glowInIsDone(short glowsLeft)
        {
            this.mapGlow = new Animation(Game, new Animation.Setter((float value, bool isDone) =>
            {
                if (this.mapGlow == null) // Callback is getting called after object was destroyed
                    return;
                this.mapGlowed.Alpha = value;
                if (isDone)
                {
                    if (glowsLeft > 0)
                        this.glowOutIsDone(glowsLeft);
                    else
                        this.mapGlow = null;
                }
            }), new CubicOutInterpolator(1f, 0f, 500f), 0f);
        }

        /// <summary>
        /// Fades the glow from 0 to 1. When the fade ends, it passes glowsLeft - 1 to the fade-out,
        /// so the count drops once per full glow.
        /// </summary>
        private void glowOutIsDone(short glowsLeft)
        {
            this.mapGlow = new Animation(Game, new Animation.Setter((float value, bool isDone) =>
            {
                if (this.mapGlow == null)
                    return;
                this.mapGlowed.Alpha = value;
                if (isDone)
                    this.glowInIsDone((short)(glowsLeft - 1));
            }), new CubicOutInterpolator(0f, 1f, 500f), 0f);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            this.nourStateText.Alpha = 0.7f;
            // A status change runs two chained 1000-unit fades: the text goes from 0.7 to 0, is
            // rebuilt, then goes from 0 back to 0.7.
            if (this.parentScreen.Story.NourState != this.nourState)
            {
                this.nourState = parentScreen.Story.NourState;
                new Animation(Game, new Animation.Setter((float value, bool isDone) =>
                {
                    this.nourStateText.Alpha = value;
                    if (isDone)
                    {
                        // The old text is removed before defineStatusText reads its bounds and
                        // adds the replacement as a child.
                        this.children.Remove(nourStateText);
                        this.defineStatusText();
                        this.nourStateText.Alpha = 0f;
                        new Animation(Game, new Animation.Setter((float value_, bool isDone_) =>
                        {
                            this.nourStateText.Alpha = value_;

                            if (isDone_)
                            {
                                // Runs only after the fade-in ends. Removing the current circle
                                // first means it is added only once.
                                this.children.Remove(this.nourStateCircle[this.nourState]);
                                this.Add(this.nourStateCircle[this.nourState]);
                            }
                        }), new CubicOutInterpolator(0f, 0.7f, 1000f));
                    }
                }), new CubicOutInterpolator(0.7f, 0f, 1000f));
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            // Drawn after base so the glow covers the map icon.
            this.mapGlowed.Draw(gameTime, spriteBatch);
        }

        public override void HandleInput(TouchManager touchManager)
        {
            // Options is checked first, and the else-if means one tap opens at most one screen.
            if (touchManager.IsTapped(this.optionsButton))
            {
                (Game as TheGame).Vibrate(true);
                (Game as TheGame).ScreenManager.AddScreen(new OptionsScreen.OptionsScreen(), true, true);
            }
            else if (touchManager.IsTapped(this.mapButton))
            {
                (Game as TheGame).Vibrate(true);
                (Game as TheGame).ScreenManager.AddScreen(new MapScreen.MapScreen(), true, true);
                // Opening the map stops the glow, because it has done its job.
                this.cancelGlowIfNeeded();
            }
        }

        private void defineStatusText()
        {
            // The new text has a (0, 1) bottom-left anchor. The old text's top-left plus its
            // height gives that same bottom-left point, so the replacement stays in place.
            var statusTextOffset = ((this.nourStateText != null) ? this.nourStateText.Bounds.Location + new Point(0, this.nourStateText.Bounds.Height) : Point.Zero);
            this.nourStateText = new TextGameElement(Game,
                Utils.GetNourStateText(this.nourState),
                statusTextOffset,
                Color.White,
                new Vector2(0f, 1f),
                Configuration.GetFontSize("header.status"));
            nourStateText.Alpha = 0.7f;
            this.Add(nourStateText);
        }

        /// <summary>
        /// Rebuilds the status text for the current state so it picks up the new language at the
        /// same position.
        /// </summary>
        public override void UpdateLanguage()
        {
            this.children.Remove(nourStateText);
            defineStatusText();
        }
    }
}
