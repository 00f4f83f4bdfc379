using System;
using System.Collections.Generic;
using Android.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    /// <summary>
    /// A voice bubble with play/pause, a seek bar and times. It drives the shared MusicManager
    /// vocal player, so only one vocal is active at a time.
    /// </summary>
    internal class VocalMessage : MessageType
    {
        /// <summary>
        /// Keyed by VocalIsPlaying: true holds the pause sprite shown while playing, false holds
        /// the play sprite.
        /// </summary>
        private IDictionary<bool, PictureGameElement> button;
        private RectangleGameElement seekbar;
        private RectangleGameElement doneSeekbar;
        private TextGameElement currentTime;
        private TextGameElement totalTime;
        private TextGameElement time;
        private string vocalId;
        private MusicManager musicManager;
        private bool isPlaying;

        public override string Time => time.Text;

        public VocalMessage(Message parent, string text, string time) : base(parent)
        {
            vocalId = text;
            musicManager = ((TheGame)parent.Game).MusicManager;
            // Playback starts as soon as the bubble is created, before the layout below reads the
            // duration and position.
            musicManager.PlayVocal(vocalId);
            ((TheGame)parent.Game).LogAnalyticsEvent("has_reached_the_end", "epilogue", text);

            button = new Dictionary<bool, PictureGameElement>();

            // Since button is an array of two possible sprites, we need to refresh the position for both
            foreach (var vocalIsPlaying in new bool[] { true, false })
            {
                var button = new PictureGameElement(parent.Game,
                    vocalIsPlaying ? "pictos/conv_pauseVocal" : "pictos/conv_playVocal",
                    padding,
                    new Point(-1, Configuration.ToRatio(95)));
                button.Initialize();
                this.button[vocalIsPlaying] = button;
            }

            // Then we calculate stuff depending on the button size
            int buttonWidth = Math.Max(button[true].Bounds.Width, button[false].Bounds.Width);
            int buttonHeight = button[false].Bounds.Height;
            int seekbarHeight = Configuration.ToRatio(15);

            seekbar = new RectangleGameElement(parent.Game,
                padding.X * 2 + buttonWidth, // X
                padding.Y + buttonHeight / 2 - seekbarHeight / 2, // Y
                this.parent.Bounds.Width - padding.X * 3 - buttonWidth, // Width
                seekbarHeight, // Height
                Color.White);
            seekbar.Initialize();
            seekbar.Alpha = 0.5f;

            doneSeekbar = new RectangleGameElement(parent.Game,
                seekbar.Location.X, // X
                seekbar.Location.Y, // Y
                getDoneSeekbarWidth(), // Width
                seekbarHeight, // Height
                Color.White);
            doneSeekbar.Initialize();

            totalTime = new TextGameElement(Game, $" - {getTimeFromMediaPlayerTime(musicManager.VocalDuration)}", new Point(this.parent.Bounds.Width - padding.X, seekbar.Bounds.Bottom + padding.Y / 2), Color.White, new Vector2(1, 0), Configuration.GetFontSize("message.time"));
            totalTime.Initialize();

            currentTime = new TextGameElement(Game, getTimeFromMediaPlayerTime(musicManager.VocalPosition), new Point(totalTime.Left, seekbar.Bounds.Bottom + padding.Y / 2), Color.White, new Vector2(1, 0), Configuration.GetFontSize("message.time"));
            currentTime.Initialize();

            this.time = new TextGameElement(parent.Game, time, new Point(padding.X, -padding.Y), Color.White, new Vector2(0, 1), Configuration.GetFontSize("message.time"));
            this.time.Initialize();

            // We recalculate the height of the message
            this.parent.Resize(new Point(this.parent.Bounds.Width, padding.Y * 4 + buttonHeight));

            // We need to handle pausing and resuming while the conversation was paused from the screen manager
            ((TheGame)parent.Game).ConversationScreen.AddFocusHandler(pause, resume);
        }

        public override void Tapped()
        {
            // UpdateMusic gets -4 on pause and -3 on play, the same code Update sends when the
            // vocal ends.
            if (musicManager.VocalIsPlaying)
            {
                ((TheGame)parent.Game).UpdateMusic((int)MusicManager.OpCode.RESUME);
                musicManager.VocalPlayer.Pause();
            }
            else
            {
                ((TheGame)parent.Game).UpdateMusic((int)MusicManager.OpCode.PAUSE);
                // A position above zero means the vocal was paused partway, so it resumes instead
                // of starting again from the beginning.
                if (musicManager.VocalPosition > 0)
                    musicManager.VocalPlayer.Resume();
                else
                    musicManager.VocalPlayer?.Start();
            }
        }

        /// <summary>
        /// All elements are positioned from parent.Bounds.Location every frame, so they follow the
        /// bubble as it moves.
        /// </summary>
        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);

            // Updating all elements of the message
            button[musicManager.VocalIsPlaying].Update(gameTime, parent.Bounds.Location);
            seekbar.Update(gameTime, parent.Bounds.Location);
            totalTime.Update(gameTime, parent.Bounds.Location);

            isPlaying = musicManager.VocalIsPlaying;

            if (isPlaying)
            {
                // We only calculate the doneSeekBar size and the current time if the vocal is playing
                doneSeekbar.Resize(new Point(getDoneSeekbarWidth(), seekbar.Bounds.Height));
                currentTime.ChangeText(getTimeFromMediaPlayerTime(musicManager.VocalPosition));
            }
            else
            {
                // if player progress >= vocal duration => vocal is complete and we need to tell the screen manager
                // about it

                // To update the vocal has reached its end, we need to compare it in seconds.
                // However, VocalDuration is in msecs, so we need to convert it
                if (musicManager.VocalPosition / 1000 >= musicManager.VocalDuration / 1000)
                {
                    ((TheGame)parent.Game).ConversationScreen.VocalHasEnded();

                    if (musicManager.VocalPlayer != null)
                    {
                        // Rewinding before stopping leaves VocalPosition at 0, so the next tap
                        // takes the Start branch.
                        musicManager.VocalPlayer.SeekTo(0);
                        musicManager.VocalPlayer.Stop();
                    }

                    ((TheGame)parent.Game).UpdateMusic((int)MusicManager.OpCode.RESUME);
                }
            }

            // We update the time parameter, which needs to be refreshed regularly for nothing to appear too weird
            currentTime.Update(gameTime, parent.Bounds.Location);

            doneSeekbar.Update(gameTime, parent.Bounds.Location);

            // Must be updated at any time, since it's supposed to be displayed at any time and its position might
            // move at some point (eg: white delayed animation)
            time.Alpha = 0.7f * parent.Alpha;
            time.Update(gameTime, parent.Bounds.Location + new Point(0, parent.Bounds.Height));
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Drawing all elements of the message
            button[musicManager.VocalIsPlaying].Draw(gameTime, spriteBatch);
            seekbar.Draw(gameTime, spriteBatch);
            doneSeekbar.Draw(gameTime, spriteBatch);
            totalTime.Draw(gameTime, spriteBatch);
            currentTime.Draw(gameTime, spriteBatch);
            time.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Disposing the player here stops the vocal from playing on after leaving the screen. The
        /// focus handlers are removed so they stop calling into this bubble.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();

            // If we don't detroy the player, then when we move to another screen, the player will continue to play
            // the vocal
            ((TheGame)parent.Game).MusicManager.DisposeOfVocalPlayer();
            ((TheGame)parent.Game).ConversationScreen.RemoveFocusHandler(pause, resume);
        }

        private int getDoneSeekbarWidth()
        {
            // Multiplying before dividing keeps the integer result exact. For example, 15000 ms of
            // 60000 ms on a 400px bar gives 100px. A zero duration would throw.
            return (musicManager.VocalPosition * seekbar.Bounds.Width) / musicManager.VocalDuration;
        }

        private static string getTimeFromMediaPlayerTime(int msecs)
        {
            // Formats as minutes:seconds. For example, 125000 ms gives 2 and 5, each padded by
            // PadTimeComponent.
            return $"{Utils.PadTimeComponent(msecs / 60000)}:{Utils.PadTimeComponent((Math.Floor(msecs / 1000f) % 60).ToString())}";
        }

        private void pause()
        {
            // These handlers check the isPlaying value captured in the last Update rather than
            // asking the player directly.
            if (musicManager.VocalPlayer != null && isPlaying)
                musicManager.VocalPlayer.Pause();
        }

        private void resume()
        {
            if (musicManager.VocalPlayer != null && isPlaying)
                musicManager.VocalPlayer.Resume();
        }
    }
}
