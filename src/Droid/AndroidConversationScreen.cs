/*
 * Adapts the shared conversation screen to Android: Back sends the app to the background, and
 * message notifications are queued as AlarmManager broadcasts to ProcessTimerReceiver. Scheduling
 * and cancelling must build matching pending intents, with the same receiver class and the id as
 * request code, so that a cancel reaches a queued alarm.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Android.App;

namespace EMMA.Droid
{
	internal class AndroidConversationScreen : ConversationScreen.ConversationScreen
	{
		public override void HandleInputs (GameTime gameTime, TouchManager touchManager)
		{
			if (GamePad.GetState (PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                // Back is consumed here and never reaches the base handler, so the activity goes
                // to the background instead of finishing.
                Game.Activity.MoveTaskToBack (true);
				return;
			}
            
            base.HandleInputs (gameTime, touchManager);
		}

		protected override void queueNotification(int id, string text, long inMs)
        {
			// Picture messages are scheduled with a generic new-message text instead of their own
			// content.
			if (ConversationScreen.Message.IsPicture (ConversationScreen.MessageManager.CleanMessageContent (text)) != null)
				text = Constants.Get ("default-new-message");

			Android.App.AlarmManager alarm = Android.App.Application.Context.GetSystemService (Android.Content.Context.AlarmService) as Android.App.AlarmManager;
			Android.Content.Intent intent = new Android.Content.Intent(Android.App.Application.Context, typeof(ProcessTimerReceiver));

			intent.PutExtra ("EXTRA_NOTIFICATION_ID", id);
			intent.PutExtra ("EXTRA_MESSAGE_CONTENT", text);

            // The id is the request code, and UpdateCurrent reuses a matching pending intent, so
            // queueing the same id again replaces the earlier extras.
            Android.App.PendingIntent pint = Android.App.PendingIntent.GetBroadcast(Android.App.Application.Context, id, intent, Android.App.PendingIntentFlags.UpdateCurrent);

            // Rtc is wall-clock time, so the trigger is now plus inMs milliseconds.
            alarm.Set (Android.App.AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + inMs, pint);
		}

		protected override void dismissNotifications ()
		{
			Android.Content.Intent intent = new Android.Content.Intent(Android.App.Application.Context, typeof(ProcessTimerReceiver));

			AlarmManager alarm = Android.App.Application.Context.GetSystemService (Android.Content.Context.AlarmService) as Android.App.AlarmManager;
			NotificationManager notificationManager = Android.App.Application.Context.GetSystemService (Android.Content.Context.NotificationService) as Android.App.NotificationManager;

			foreach (int id in Utils.NotificationIDs)
			{
				// Intent matching ignores extras, so this intent without extras, under the same
				// id, finds the alarm that queueNotification set.
				Android.App.PendingIntent pint = Android.App.PendingIntent.GetBroadcast(Android.App.Application.Context, id, intent, Android.App.PendingIntentFlags.CancelCurrent);

				alarm.Cancel (pint);
				notificationManager.Cancel (id);
			}
		}
	}
}
