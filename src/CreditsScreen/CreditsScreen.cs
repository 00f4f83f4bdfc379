/*
 * Shows a credits overlay with a fixed header, a close cross, a tappable privacy-policy line, an
 * optional restart button and a scrolling credits area. LoadContent builds the header in a
 * container and measures the space left below it. It lays out a Credits element there and renders
 * it once into stacked render targets, then disposes the element. Update advances a scroll offset
 * by one row per call. Draw blits the visible parts of the stored strips, clipped at the viewport
 * top. The shared "Credits" font's line spacing is widened in LoadContent and is only restored in
 * UnloadContent, so every user of that font sees the wider spacing while this screen is loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using EMMA.OptionsScreen;
using EMMA.ConversationScreen;
using System;

namespace EMMA.CreditsScreen
{
    class CreditsScreen : Screen
    {
        /// <summary>
        /// Opened through TheGame.OpenLink when the privacy-policy text is tapped.
        /// </summary>
        string privacyPolicyURL = "http://www.studio.example/privacy-policy-for-bury-me-my-love";

        GameElementContainer children;

        /// <summary>
        /// Prerendered strips of the credits, stacked top to bottom; the last strip may be shorter
        /// than the others.
        /// </summary>
        RenderTarget2D[] credits;
        Rectangle creditsViewport;
        /// <summary>
        /// Only its Y is used, as the scroll offset in rows: content row r is drawn at
        /// creditsViewport.Y minus this Y plus r.
        /// </summary>
        Rectangle creditsSource;
        Rectangle privacyPolicyLink;
        Button restartButton;
        bool hasRestartButton;
        PictureGameElement cross;
        Vector2 creditsBoundSize;
        /// <summary>
        /// creditsHeight is the full credits height in rows; storedLineSpacing keeps the font's
        /// original spacing for UnloadContent.
        /// </summary>
        int creditsHeight, storedLineSpacing;

        public CreditsScreen(bool hasRestartButton)
        {
            this.hasRestartButton = hasRestartButton;
        }

        public override void LoadContent()
        {
            int width = Manager.Viewport.Width;
            int margin = Configuration.ToRatio(60);

            children = new GameElementContainer(Manager.Game);
            children.Initialize();

            cross = new PictureGameElement(Manager.Game, "pictos/photo_arrowClose", new Point(margin - 9), Configuration.ToRatio(new Point(90)));
            cross.Initialize();
            children.Add(cross);

            GameElement _lastElement;
            SpriteFont creditsFont = (Manager.Game as TheGame).Fonts["Credits"];
            storedLineSpacing = creditsFont.LineSpacing;
            // Scales spacing by 1.3 and truncates: 20 becomes 26. This is set before the Credits
            // element is built, so its regular-font sections use the wider spacing too.
            creditsFont.LineSpacing = (int)(creditsFont.LineSpacing * 1.3f);
            children.Add(_lastElement = new CenteredWrappedTextGameElement(Manager.Game, Constants.Get("credits"),
                new Point(margin / 2, cross.Bottom + margin), width - DayOfMessages.MessageMargin.X * 2, Color.White,
                null, creditsFont, Configuration.GetFontSize("credits")));
            children.Add(_lastElement = new PictureGameElement(Manager.Game, "pictos/credits_logos",
                new Point(width / 2, _lastElement.Bottom), new Point(width - (margin * 2), -1),
                new Vector2(0.5f, 0)));
            children.Add(_lastElement = new CenteredWrappedTextGameElement(Manager.Game, Constants.Get("credits-privacy-policy"),
                new Point(margin / 2, _lastElement.Bottom + margin), width - DayOfMessages.MessageMargin.X * 2, Color.White,
                null, creditsFont, Configuration.GetFontSize("credits")));

            // Captured once here; HandleInputs tests taps against this rectangle.
            privacyPolicyLink = _lastElement.Bounds;

            children.Add(_lastElement = new TextGameElement(Manager.Game, Constants.Get("options-credits"),
                new Point(width / 2, margin * 2 + _lastElement.Bottom), Color.White, new Vector2(0.5f, 0),
                Configuration.GetFontSize("credits"), (Manager.Game as TheGame).Fonts["Credits-Bold"]));

            Utils.AddLines(Manager.Game as TheGame, children, _lastElement, Color.White);

            if(hasRestartButton)
            {
                restartButton = new Button(Manager.Game, Constants.Get("options-restart").ToUpper(), null, Configuration.MainColor,
                    Color.White, new Point(margin, 0), Manager.Viewport.Width - margin * 2, false);
                restartButton.Initialize();
                // Places the button so its bottom sits one margin above the screen bottom.
                restartButton.Move(null, Manager.Viewport.Height - margin - restartButton.Bounds.Height);
                restartButton.Update(new GameTime());
            }

            // The credits area spans from the header's last element down to one margin above the
            // restart button, or above the screen bottom when there is no button.
            creditsViewport = new Rectangle(0, _lastElement.Bottom, width, (restartButton != null ? restartButton.Top : Manager.Viewport.Height) - _lastElement.Bottom - margin);

            Credits creditsElem = new Credits(Manager.Game, creditsViewport);
            creditsElem.Initialize();
            
            creditsBoundSize = Vector2.Zero;
            // Credits resized its bounds to its full content height during Initialize, so this is
            // the total height to render.
            creditsHeight = creditsElem.Bounds.Height;

            GameTime dummyGameTime = new GameTime();
            SpriteBatch tmpSpriteBatch = new SpriteBatch(Manager.Game.GraphicsDevice);

            Point location = creditsElem.Location;
            Point stripOffset = Point.Zero;
            creditsElem.Move(stripOffset);
            creditsElem.Update(dummyGameTime, Point.Zero);

            // Strips are at most 2048 rows: a height of 5000 gives ceil(5000/2048) = 3 strips of
            // 2048, 2048 and 904 rows.
            credits = new RenderTarget2D[(int)Math.Ceiling(creditsHeight / 2048f)];
            for (int i = 0; i < credits.Length; ++i)
            {
                // The last strip holds the rows left after the full strips: 2048 of them when the
                // height is an exact multiple of 2048.
                int lines = i == credits.Length - 1 ? creditsHeight - i * 2048 : 2048;
                credits[i] = new RenderTarget2D(Manager.Game.GraphicsDevice, creditsElem.Bounds.Width, lines);

                Manager.Game.GraphicsDevice.SetRenderTarget(credits[i]);

                // The whole element is drawn into a target only as tall as the strip, so only the
                // band now at the target's top survives.
                Manager.BeginSpriteBatch(tmpSpriteBatch);
                Manager.Game.GraphicsDevice.Clear(Color.Transparent);
                creditsElem.Draw(new GameTime(), tmpSpriteBatch);
                Manager.EndSpriteBatch(tmpSpriteBatch);

                creditsBoundSize += credits[i].Bounds.Size.ToVector2();

                // Moving the element up by the rows already rendered brings the next band to the
                // top of the next target: offsets 0, -2048, -4096 in the example above.
                stripOffset.Y -= lines;
                creditsElem.Move(stripOffset);
                creditsElem.Update(dummyGameTime, Point.Zero);
            }
            // The strips now hold everything needed, so the element goes back to its location, the
            // render target is reset and the element is disposed; only the textures remain.
            creditsElem.Move(location);
            creditsElem.Update(dummyGameTime, Point.Zero);
            Manager.Game.GraphicsDevice.SetRenderTargets(null);
            tmpSpriteBatch.Dispose();
            creditsElem.Dispose();

            // Starting at minus the viewport height puts content row 0 at the viewport bottom, so
            // the credits scroll in from below.
            creditsSource = new Rectangle(new Point(0, -creditsViewport.Height), creditsViewport.Size);
        }

        public override void UnloadContent()
        {
            (Manager.Game as TheGame).Fonts["Credits"].LineSpacing = storedLineSpacing;

            children.Dispose();
            if (restartButton != null) restartButton.Dispose();

            if(credits != null)
                for (int i = 0; i < credits.Length; ++i)
                {
                    if(credits[i] != null)
                    {
                        credits[i].Dispose();
                        credits[i] = null;
                    }
                }
            credits = null;
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            // The cross takes precedence over the privacy line; the restart button is checked
            // separately, even in the same call.
            if (touchManager.IsTapped(cross))
                Manager.RemoveScreen(this);
            else if (touchManager.IsTapped(privacyPolicyLink))
                (Manager.Game as TheGame).OpenLink(privacyPolicyURL);
            if(restartButton != null)
            {
                if(touchManager.IsTapped(restartButton))
                {
                    (Manager.Game as TheGame).Vibrate(false);
                    (Manager.Game as TheGame).RestartStory();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Scrolling stops when the offset reaches creditsHeight minus half the viewport
            // height, which leaves the last row resting at mid-viewport. It moves one row per
            // Update call, so speed follows the update rate.
            if (creditsSource.Location.Y < creditsHeight - creditsViewport.Height / 2)
                creditsSource.Location += new Point(0, 1);
        }

        public override void Draw(GameTime gameTime)
        {
            // Expects Manager.SpriteBatch to be already begun; it is ended below and begun again
            // at the end of Draw.
            Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Color.Black * 0.9f);
            children.Draw(gameTime, Manager.SpriteBatch);
            Manager.EndSpriteBatch(Manager.SpriteBatch);

            // A separate immediate-mode batch draws the strips over the header and background.
            Manager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            Rectangle _creditsViewport = creditsViewport;
            // The strips are laid out top to bottom, starting from the viewport top less the
            // scroll offset.
            _creditsViewport.Y -= creditsSource.Y;

            for (int i = 0; i < credits.Length; ++i)
            {
                Rectangle src = credits[i].Bounds;
                Rectangle viewport = _creditsViewport;

                // Any part of a strip above the top of the viewport is cut from both the source
                // and the destination, so nothing covers the header; a strip wholly above is cut
                // to nothing. Only the top edge is clipped, and the lower edge is not.
                if(_creditsViewport.Y < creditsViewport.Y)
                {
                    // Example: viewport top 400 and scroll offset 100 put strip 0 at 300; cut =
                    // min(100, 2048) = 100, so source rows 100 to 2047 go to screen rows from 400,
                    // and the next strip starts at 2348 unclipped.
                    int cut = Math.Min(Math.Abs(_creditsViewport.Y - creditsViewport.Y), src.Height);
                    src.Y = cut;
                    src.Height -= cut;

                    viewport.Y += cut;
                    viewport.Height -= cut;
                }
                // Matching destination height to source height keeps strips at one-to-one scale.
                viewport.Height = src.Height;

                Manager.SpriteBatch.Draw(credits[i], viewport, src, Color.White);
                // Strips stack directly, so the next one starts where this one's full height ends,
                // clipped or not.
                _creditsViewport.Y += credits[i].Height;
            }
            Manager.SpriteBatch.End();
            
            // Leaves the shared batch begun again for the restart button and for any drawing after
            // this screen.
            Manager.BeginSpriteBatch(Manager.SpriteBatch);
            if (restartButton != null)
                restartButton.Draw(gameTime, Manager.SpriteBatch);
        }
    }
}
