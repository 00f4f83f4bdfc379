/*
 * Builds a camera view from the picture choice, with a back arrow and a shutter. Each frame, the
 * movement detector's rotation and translation go into the composition, and the change since the
 * previous frame is kept as a blur. A tap in the shutter's enlarged zone stores the selfie with
 * the current location, rotation, horizontal translation and that blur, then makes the game choose
 * and closes the screen. A tap in the back zone only closes it. LoadContent must run before
 * Update, HandleInputs and Draw, because they use the detector and elements it creates, and
 * UnloadContent disposes all four.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.CameraScreen
{
    /// <summary>
    /// The viewfinder of a picture choice: its composition follows the movement detector. The
    /// shutter stores the selfie and sends the choice; the back arrow closes without choosing.
    /// </summary>
    class CameraScreen : Screen
    {
        /// <summary>
        /// Kept whole, including any part after '@', because the selfie is stored under this full
        /// string.
        /// </summary>
        private string pictureChoice;
        private IMovementDetector detector;
        private CameraComposition composition;
        private PictureGameElement back;
        private PictureGameElement shutter;
        private Rectangle backZone;
        private Rectangle shutterZone;
        /// <summary>
        /// The previous frame's readings start at zero, so the first frame's blur is the absolute
        /// value of the first reading itself.
        /// </summary>
        private float lastRotation;
        private Vector3 lastTranslation;
        /// <summary>
        /// X is the rotation change and Y the horizontal translation change over one frame; for
        /// example, rotations of 10 then 12 give X = 2.
        /// </summary>
        private Vector2 blur;

        public CameraScreen(string pictureChoice)
        {
            this.pictureChoice = pictureChoice;
        }

        public override void LoadContent()
        {
            var game = Manager.Game as TheGame;
            detector = new Droid.AndroidMovementDetector();

            // Anything after '@' only keys the selfie, as in Utils.GetPicture.
            composition = new CameraComposition(game, pictureChoice.Split('@')[0], Manager.Viewport);
            composition.Initialize();

            // The same margin places the arrow's top-left corner and the shutter's bottom edge
            // away from the viewport's edges.
            int margin = Configuration.ToRatio(65);
            back = new PictureGameElement(game, "pictos/option_arrowBack", Manager.Viewport.Location + new Point(margin), new Point(-1, Configuration.ToRatio(80)));
            back.Initialize();
            // The anchor (0.5, 1) makes the given point the shutter's bottom centre, so the button
            // rises from the bottom margin.
            shutter = new PictureGameElement(game, "pictos/conv_selfie", new Point(Manager.Viewport.Center.X, Manager.Viewport.Bottom - margin), new Point(-1, Configuration.ToRatio(160)), new Vector2(0.5f, 1f));
            shutter.Initialize();

            // Tap zones twice the size of their pictures, around the same centre.
            backZone = back.Bounds;
            // Inflate adds half the size on every side; an 80 by 80 box at (65, 65) becomes 160 by
            // 160 at (25, 25).
            backZone.Inflate(backZone.Width / 2, backZone.Height / 2);
            shutterZone = shutter.Bounds;
            shutterZone.Inflate(shutterZone.Width / 2, shutterZone.Height / 2);
        }

        public override void UnloadContent()
        {
            detector.Dispose();
            composition.Dispose();
            back.Dispose();
            shutter.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            // The blur is how far the view moved during the last frame.
            blur = new Vector2(Math.Abs(detector.Rotation - lastRotation), Math.Abs(detector.Translation.X - lastTranslation.X));
            lastRotation = detector.Rotation;
            lastTranslation = detector.Translation;

            composition.Rotation = detector.Rotation;
            composition.Translation = detector.Translation;
            back.Update(gameTime);
            shutter.Update(gameTime);
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            var game = Manager.Game as TheGame;
            // The shutter is tested first and the back zone only in the else branch, so one tap
            // triggers at most one action, even where the enlarged zones overlap.
            if (touchManager.IsTapped(shutterZone))
            {
                game.Vibrate(true);
                // The selfie is written before Choose and Close, using the blur from the latest
                // Update and the detector's current readings.
                Database.GetDB().AddSelfie(pictureChoice, game.ConversationScreen.Story.MapLocation, detector.Rotation, detector.Translation.X, blur, false);
                game.Choose();
                Close();
            }
            else if (touchManager.IsTapped(backZone))
            {
                game.Vibrate(true);
                Close();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The black fill goes first so the composition and buttons are drawn on top of it.
            Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Color.Black);
            composition.Draw(gameTime, Manager.SpriteBatch);
            back.Draw(gameTime, Manager.SpriteBatch);
            shutter.Draw(gameTime, Manager.SpriteBatch);
        }
    }
}
