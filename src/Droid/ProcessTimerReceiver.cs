/*
 * Posts the message notifications queued by the Android conversation screen's alarms. Each
 * broadcast carries a notification id and a message text. Text that starts with IMAGE or PICTURE
 * gets a big-picture style from the bundled selfie assets, and any other text is shown as it is.
 * On API 26 and later, every notification goes to one channel that is created the first time it is
 * needed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System.Text.RegularExpressions;
using System.IO;

namespace EMMA.Droid
{
	[BroadcastReceiver]
	public class ProcessTimerReceiver : BroadcastReceiver
	{
		const string NOTIF_CHANNEL_ID = "emma_notification_channel";
		static NotificationChannel notifChannel;

		/// <summary>
		/// Fired by the alarm that queueNotification set; it builds and posts one message
		/// notification.
		/// </summary>
		public override void OnReceive(Context context, Intent intent)
		{
			// Group 2 holds the text after the keyword, for example "IMAGE beach" gives "beach",
			// which is loaded as Content/selfies/beach.png.
			Regex reg = new Regex(@"^(IMAGE|PICTURE)\s+(.*(@.*)?)");
            
			Intent targetIntent = new Intent(context, typeof(MainActivity));
			// Tapping the notification reopens MainActivity; all notifications share this pending
			// intent, which stays valid after a tap.
			PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, targetIntent, PendingIntentFlags.UpdateCurrent);

			Notification.Builder builder = new Notification.Builder(context);
			builder.SetContentIntent(pendingIntent);
			builder.SetAutoCancel(true);

			NotificationManager notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

			// Create a Notification Channel & add to it.
			if ((int)Build.VERSION.SdkInt >= 26)
			{
				// The static field keeps the channel across broadcasts while the process lives, so
				// it is registered only once.
				if (notifChannel == null)
				{
					notifChannel = new NotificationChannel(NOTIF_CHANNEL_ID, context.ApplicationInfo.LoadLabel(context.PackageManager), NotificationImportance.High);
					notificationManager.CreateNotificationChannel(notifChannel);
				}

				builder.SetContentTitle(Constants.Get("notification-title"));
				builder.SetChannelId(NOTIF_CHANNEL_ID);
				builder.SetSmallIcon(Resource.Drawable.emma_6_star);
				// Packs three 8-bit channel values into one int by shifting them into place.
				builder.SetColor(158 << 16 | 128 << 8 | 115);
			}
			else
			{
				builder.SetContentTitle(context.ApplicationInfo.LoadLabel(context.PackageManager));
				builder.SetSmallIcon(Resource.Drawable.notification_popup);
			}

			string msgContent = intent.GetStringExtra("EXTRA_MESSAGE_CONTENT");
			Match m = reg.Match(msgContent);

			if (m.Success && m.Groups[2].Value != null)
			{
				Notification.BigPictureStyle style = new Notification.BigPictureStyle();

				try
				{
					using (StreamReader sr = new StreamReader(
						context.Assets.Open(
							System.IO.Path.Combine("Content", "selfies", string.Format("{0}.png", m.Groups[2].Value))
						)))
						style.BigPicture(global::Android.Graphics.BitmapFactory.DecodeStream (sr.BaseStream));
					builder.SetStyle(style);
				}
				catch(Java.IO.FileNotFoundException)
				{
				}
				// If the asset is missing, the exception is swallowed and the notification still
				// posts, with the picture text but no picture.
				builder.SetContentText (Constants.Get("default-new-picture"));
			}
			else
				builder.SetContentText (msgContent);

			builder.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);

			// Posting under an id that is already shown replaces that notification, and a missing
			// extra falls back to id 0.
			notificationManager.Notify(intent.GetIntExtra("EXTRA_NOTIFICATION_ID", 0), builder.Build());
		}
	}
}
