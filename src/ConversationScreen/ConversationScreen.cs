/**
 * This file contains all the logic and view handling of the conversation screen
 **/

using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA.ConversationScreen
{
    /**
     * Class for the conversation screen
     * */
    internal abstract class ConversationScreen : Screen
    {
        /// <summary>
        /// Raised only through EmitImageReceived; subscribers receive this screen as the sender and
        /// the name string unchanged.
        /// </summary>
        public event EventHandler<string> ImageReceived;

        /// <summary>
        /// Created in Initialize, so it is null until then. Update, HandleInputs, ToBackground and
        /// ToForeground all drive it, and LoadContent fills it from the story file.
        /// </summary>
        public StoryManager Story;
        private Header header;

        private MessageManager messages;

        private Rectangle senderBackground;
        private TextMessageToSend sender;
        private Footer footer;

        private PictureGameElement scrollToBottom;

        /// <summary>
        /// Milliseconds left before Story.Update may run again. Update subtracts the frame time, so
        /// the value can end slightly below zero.
        /// </summary>
        private double pauseFor;

        private IList<VoidVoidDelegate> whenLoseFocus;
        private IList<VoidVoidDelegate> whenGainFocus;
        /// <summary>
        /// Delayed callbacks, each paired with its remaining milliseconds; Update counts them down
        /// and ToForeground drops all of them.
        /// </summary>
        private IList<Pair<int, VoidVoidDelegate>> callInMs;

        /// <summary>
        /// Subclasses implement both hooks; NoNotificationConversationScreen makes them do nothing.
        /// </summary>
        protected abstract void queueNotification(int id, string text, long inMs);

        protected abstract void dismissNotifications();

        public void EmitImageReceived(string name)
        {
            ImageReceived?.Invoke(this, name);
        }

        /// <summary>
        /// dismissNotifications is virtual dispatch from the base constructor, so the subclass
        /// override runs before the subclass constructor body. The lists are created here so
        /// handlers and timers can be registered before Initialize.
        /// </summary>
        public ConversationScreen()
        {
            dismissNotifications();
            whenLoseFocus = new List<VoidVoidDelegate>();
            whenGainFocus = new List<VoidVoidDelegate>();
            callInMs = new List<Pair<int, VoidVoidDelegate>>();
        }

        /// <summary>
        /// Order matters: the footer must exist before the sender, which is placed from footer.Top,
        /// and the message area's height depends on the header and footer sizes. Story must exist
        /// before LoadContent uses it.
        /// </summary>
        public override void Initialize(ScreenManager screenManager)
        {
            base.Initialize(screenManager);
            header = new Header(Manager.Game, this);
            header.Initialize();
            footer = new Footer(Manager.Game);
            footer.Initialize();

            sender = new TextMessageToSend(Manager.Game, Manager.Viewport.Width, footer.Top);
            sender.Initialize();
            // The sender starts with its top at footer.Top and is lifted by its height plus one
            // margin. With footer.Top 1000, height 80 and margin 20, its top lands at 900.
            sender.MoveBy(new Point(0, -(sender.Bounds.Height + DayOfMessages.MessageMargin.Y)));
            // The band wraps the sender with one margin above and below. With the same numbers its
            // top is 1000 - 80 - 40 = 880 and its height is 120, so it ends at the footer.
            senderBackground = new Rectangle(
                0,
                footer.Top - sender.Bounds.Height - 2 * DayOfMessages.MessageMargin.Y,
                Manager.Viewport.Width,
                sender.Bounds.Height + 2 * DayOfMessages.MessageMargin.Y);

            // The message area starts under the header and stops one margin above the visible part
            // of the footer.
            messages = new MessageManager(Manager.Game, this, header.Bounds.Height,
                Manager.Viewport.Height - header.Bounds.Height - footer.VisibleHeight - DayOfMessages.MessageMargin.Y);
            messages.Initialize();

            Story = new StoryManager(Manager.Game, this);

            scrollToBottom = new PictureGameElement(
                Manager.Game,
                "pictos/conv_scrollDown",
                new Point(footer.Bounds.Width - DayOfMessages.MessageMargin.X, senderBackground.Top - DayOfMessages.MessageMargin.Y),
                new Point(-1, sender.Bounds.Height),
                new Vector2(1));
            scrollToBottom.Initialize();

            pauseFor = 0;
        }

        public override void LoadContent()
        {
            loadStory(false);
        }

        /// <summary>
        /// When catching up a language, stored messages and language data are cleaned first; the
        /// story JSON is then reloaded and CatchUpLanguage runs. If the file for the language is
        /// not found, the exception is caught and nothing is loaded.
        /// </summary>
        private void loadStory(bool callCatchUpLanguageOnStory = false)
        {
            try
            {
                if (callCatchUpLanguageOnStory)
                {
                    Database db = Database.GetDB();
                    db.CleanMessages();
                    db.CleanLang(Configuration.CurrentLanguage);
                }

               // For example, language "en" reads Content/ink/prototype-en.json.
               using (StreamReader reader = new StreamReader(TitleContainer.OpenStream("Content/ink/prototype-" + Configuration.CurrentLanguage + ".json")))
                    Story.LoadContent(reader.ReadToEnd());

                if (callCatchUpLanguageOnStory)
                {
                    Story.CatchUpLanguage();
                }
            }
            catch(FileNotFoundException)
            {

            }
        }

        /// <summary>
        /// Rebuilds the list from the dates stored in the database: every date becomes a day, but
        /// only the last day's messages are loaded.
        /// </summary>
        public void Start()
        {
            IList<DateTime> dates = Database.GetDB().GetDates();

            for (int i = 0; i < dates.Count; i++)
            {
                string dayID = Utils.DayID(dates[i]);
                messages.AddDay(dayID, false);

                if (i == dates.Count - 1)
                {
                    messages.LoadDay(dayID, false);
                }
            }

            // ToForeground sets pauseFor to 3000, so the backup taken next is that value.
            ToForeground();

            double backupPauseFor = pauseFor;
            // Zero pause lets this single Update advance the story at once. The 3000 ms pause is
            // restored only when stored dates existed, so a fresh conversation starts without
            // waiting.
            pauseFor = 0;
            Update(new GameTime());

            if (dates.Count > 0)
            {
                pauseFor = backupPauseFor;
            }

            // An already finished story goes straight to its end layout without animation.
            if(Story.ReachedTheEnd())
            {
                thisIsTheEnd(false);
            }
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Clears what is on screen, reloads the story with the language catch-up, then Start
        /// rebuilds the days from the database.
        /// </summary>
        public override void UpdateLanguage()
        {
            header.UpdateLanguage();

            messages.Clear();
            footer.EmptyAndClose();
            sender.Reset();

            loadStory(true);
            Start();
        }

        public override void Update(GameTime gameTime)
        {
            // Positions are saved before updating so that changes can cascade: footer height moves
            // the sender and band, sender top resizes messages and refits the band, and the band
            // moves the scroll button.
            int savedFooterHeight = footer.VisibleHeight;
            int savedSenderTop = sender.Top;
            int savedSenderBackgroundTop = senderBackground.Top;

            if (pauseFor <= 0)
            {
                Story.Update(gameTime, messages, footer);
            }
            else
            {
                pauseFor -= gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            IList<Pair<int, VoidVoidDelegate>> toDelete = new List<Pair<int, VoidVoidDelegate>>();
            // Each timer loses the frame's milliseconds, truncated to int, and runs on the first
            // frame it reaches zero or less. Removal waits until after the loop because the list
            // cannot change while it is enumerated.
            foreach (Pair<int, VoidVoidDelegate> pair in callInMs)
            {
                pair.Item1 = pair.Item1 - (int)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (pair.Item1 <= 0)
                {
                    pair.Item2();
                    toDelete.Add(pair);
                }
            }

            foreach (Pair<int, VoidVoidDelegate> pair in toDelete)
            {
                callInMs.Remove(pair);
            }

            toDelete.Clear();
            toDelete = null;

            header.Update(gameTime);
            footer.Update(gameTime);

            // For example, visible height 100 then 300 gives -200, so the sender and band move up
            // 200 px together.
            if (savedFooterHeight != footer.VisibleHeight)
            {
                int footerDifferenceY = savedFooterHeight - footer.VisibleHeight;
                sender.MoveBy(new Point(0, footerDifferenceY));
                senderBackground.Location = new Point(senderBackground.Location.X, senderBackground.Location.Y + footerDifferenceY);
            }

            sender.Update(gameTime);
            if (savedSenderTop != sender.Top)
            {
                // The viewport spans from the header's bottom to one margin above the sender, and
                // the band is refit around the sender's new height.
                messages.ResizeViewportOnY(sender.Top - DayOfMessages.MessageMargin.Y - header.Bottom);
                senderBackground.Height = sender.Bounds.Height + 2 * DayOfMessages.MessageMargin.Y;
                senderBackground.Location = new Point(senderBackground.Location.X, sender.Location.Y - DayOfMessages.MessageMargin.Y);
            }

            if (savedSenderBackgroundTop != senderBackground.Top)
            {
                scrollToBottom.MoveBy(new Point(0, senderBackground.Top - savedSenderBackgroundTop));
                scrollToBottom.Update(gameTime);
            }

            if (messages.Bottom - senderBackground.Top > 0)
            {
                // Fades in with overlap: 50 px past the band gives 0.5. With no overlap the
                // previous alpha is kept.
                scrollToBottom.Alpha = (float)(messages.Bottom - senderBackground.Top) / 100;
            }

            messages.Update(gameTime);
        }

        public void Choose()
        {
            // Uses choice 0 when nothing was clicked, then scrolls down and clears the footer and
            // sender.
            Story.Choose(footer.LastClickedChoiceID ?? 0, true);
            messages.ScrollToBottom(true);

            footer.EmptyAndClose();
            sender.Reset();
        }

        /// <summary>
        /// With text, shows it and returns 0. With null, resets the sender and returns how much its
        /// reset height differs from BaseHeight.
        /// </summary>
        public int SetTextInSender(string text = null)
        {
            int diff = 0;
            if (text != null)
            {
                sender.ChangeText(text);
            }
            else
            {
                sender.Reset();

                diff = sender.Bounds.Height - sender.BaseHeight;
            }

            return diff;
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            // The scroll button only reacts when the list is not fully scrolled; consuming
            // gestures keeps the tap from reaching the message list below.
            if(!messages.IsFullScrolled)
            {
                if (touchManager.IsTapped(scrollToBottom))
                {
                    touchManager.ConsumeGestures();
                    messages.OpenLastDayAndScrollToBottom(false);
                }
            }

            // While the story waits for a choice, a tapped choice is previewed in the sender, and
            // sending is only possible once a choice has been clicked. Otherwise the sender sends
            // its own text through the story.
            if (Story.State == StoryState.Waiting && footer.IsOpen)
            {
                int? choice = footer.HandleInput(Manager.TouchManager);
                if (choice != null)
                {
                    SetTextInSender(MessageManager.CleanMessageContent(Story.GetChoiceText((int)choice)));
                }

                if (footer.LastClickedChoiceID != null && sender.IsTriggered(Manager.TouchManager))
                {
                    (Manager.Game as TheGame).Vibrate(false);
                    Choose();
                }
            }
            else if (sender.HasText && sender.IsTriggered(Manager.TouchManager))
            {
                (Manager.Game as TheGame).Vibrate(false);
                Story.SendMajdMessage(messages, this);
            }

            header.HandleInput(touchManager);
            messages.HandleInput(touchManager);
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw order: background, messages, then the band and scroll button when scrolled up,
            // then the sender. The mask is reset before the header and footer draw on top.
            Manager.SpriteBatch.Draw(
                Configuration.PlainColor,
                Manager.Viewport,
                Manager.Viewport,
                Configuration.BackgroundColor);

            messages.Draw(gameTime, Manager.SpriteBatch);
            if (!messages.IsFullScrolled)
            {
                Manager.SpriteBatch.Draw(Configuration.PlainColor, senderBackground, Configuration.LightLightGrey * sender.Alpha);
                scrollToBottom.Draw(gameTime, Manager.SpriteBatch);
            }
            sender.Draw(gameTime, Manager.SpriteBatch);

            Manager.ResetMask();

            header.Draw(gameTime, Manager.SpriteBatch);
            footer.Draw(gameTime, Manager.SpriteBatch);
        }

        public override void ToBackground()
        {
            // The state is read before saving and clearing, since the notification choice below
            // depends on it.
            StoryState previous = Story.State;
            SetTextInSender();
            messages.RemoveTypebox();
            Story.Save(true, false);
            footer.EmptyAndClose();

            LoseFocus();

            if (Configuration.Time == Configuration.SpeedType.Normal)
            {
                Notification? nextNotification = Story.GetNextNotification();
                // At normal speed, the next story message becomes a notification only when the
                // story was running and that message is due 200 ms or more ahead.
                if (previous == StoryState.Running && nextNotification != null && nextNotification?.Time >= 200)
                {
                    queueNotification(Utils.NotificationIDs[0],
                        TextMessage.SanitizeText(nextNotification?.Content),
                        Math.Max((long)nextNotification?.Time, 0));
                }
            }
            else if (Configuration.Time == Configuration.SpeedType.Quick)
            {
                // 86400000 ms is 24 hours; the second notification slot below is always queued for
                // 259200000 ms, or 72 hours.
                queueNotification(Utils.NotificationIDs[0], Constants.Get("default-needs-you-message"), 86400000L);
            }

            queueNotification(Utils.NotificationIDs[1], Constants.Get("default-needs-you-message"), 259200000L);
        }

        /// <summary>
        /// Clears timers and notifications, shows the latest day, and holds the story for 3000 ms
        /// before starting it. A status separator is added unless the state is InStore.
        /// </summary>
        public override void ToForeground()
        {
            callInMs.Clear();

            dismissNotifications();
            messages.OpenLastDayAndScrollToBottom(true);
            pauseFor = 3000;
            if (Story.NourState != NourState.InStore)
            {
                messages.AddStatusSeparator(Story.NourState);
            }

            Story.Start(messages);
        }

        public void PauseFor(int ms)
        {
            // Clears the negative remainder left by Update, so -16 followed by PauseFor(500) gives
            // 500, not 484.
            if (pauseFor < 0)
            {
                pauseFor = 0;
            }
            
            pauseFor += ms;
        }

        public override void LoseFocus()
        {
            foreach (VoidVoidDelegate del in whenLoseFocus)
            {
                del();
            }
        }

        public override void GainFocus()
        {
            foreach(VoidVoidDelegate del in whenGainFocus)
            {
                del();
            }
        }

        /// <summary>
        /// Either delegate may be null. Adding the same delegate twice makes it run twice.
        /// </summary>
        public void AddFocusHandler(VoidVoidDelegate lose = null, VoidVoidDelegate gain = null)
        {
            if (lose != null)
            {
                whenLoseFocus.Add(lose);
            }

            if (gain != null)
            {
                whenGainFocus.Add(gain);
            }
        }

        /// <summary>
        /// Removes one occurrence of each given delegate.
        /// </summary>
        public void RemoveFocusHandler(VoidVoidDelegate lose = null, VoidVoidDelegate gain = null)
        {
            if (lose != null && whenLoseFocus.Contains(lose))
            {
                whenLoseFocus.Remove(lose);
            }

            if (gain != null && whenGainFocus.Contains(gain))
            {
                whenGainFocus.Remove(gain);
            }
        }

        /// <summary>
        /// The delay's precision is one frame; pending calls are dropped by ToForeground.
        /// </summary>
        public void CallInMs(int ms, VoidVoidDelegate del)
        {
            callInMs.Add(new Pair<int, VoidVoidDelegate>(ms, del));
        }

        /// <summary>
        /// Hides the sender and gives messages all the height below the header; animate false is
        /// passed to End inverted.
        /// </summary>
        private void thisIsTheEnd(bool animate = true)
        {
            sender.Alpha = 0;
            sender.Update(new GameTime(), Point.Zero);
            messages.ResizeViewportOnY(Manager.Viewport.Height - header.Bottom);
            messages.End(!animate);
        }

        public void VocalHasEnded()
        {
            if(Story.ReachedTheEnd())
            {
                // Fades the sender from its current alpha to 0 over 1000 ms, then lays out the
                // end.
                new Animation(Manager.Game, delegate (float value, bool isdone)
                {
                    sender.Alpha = value;
                    if (isdone)
                    {
                        thisIsTheEnd();
                    }
                },
                new LinearInterpolator(sender.Alpha, 0, 1000));
            }
        }

        public void NewLocation()
        {
            header.MakeMapButtonGlow();
        }
    }

    /// <summary>
    /// Conversation screen whose notification hooks do nothing.
    /// </summary>
    internal class NoNotificationConversationScreen : ConversationScreen
    {
        protected override void queueNotification(int id, string text, long inMs)
        {
        }

        protected override void dismissNotifications()
        {
        }
    }
}
