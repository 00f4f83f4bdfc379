// Stand-in for Android.App (Mono.Android): the activity and its lifecycle, alerts, pending intents,
// alarms and notifications, as far as the game calls them. The host (stubs/Host) drives the lifecycle;
// what a phone would show (alerts, notifications) is printed, and an alert's OK is pressed at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using EMMA.Host;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher, AlwaysRetainTaskState, Immersive;
		public Content.PM.LaunchMode LaunchMode;
		public Content.PM.ScreenOrientation ScreenOrientation;
		public Content.PM.ConfigChanges ConfigurationChanges;
	}
	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute { public bool Exported; }

	public enum Result { Canceled = 0, Ok = -1 }

	public static class Application
	{
		/// <summary>The application's context: the running activity.</summary>
		public static Context Context { get; internal set; }
	}

	public class Activity : Context
	{
		public Window Window { get; } = new Window();
		public Intent Intent { get; } = new Intent { Action = "android.intent.action.MAIN" };
		public View ContentView { get; private set; }
		/// <summary>Between OnResume and OnPause.</summary>
		public bool Resumed { get; private set; }
		/// <summary>Between OnStop and OnRestart.</summary>
		public bool Stopped { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { Application.Context = this; }
		protected virtual void OnStart() { Stopped = false; }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { Resumed = true; }
		protected virtual void OnPause() { Resumed = false; }
		protected virtual void OnStop() { Stopped = true; }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
		public virtual void OnWindowFocusChanged(bool hasFocus) { }

		/// <summary>The system's part: runs the lifecycle callbacks named, in order ("create", "start",
		/// "restart", "resume", "pause", "stop"), as Android calls them.</summary>
		public void Perform(params string[] steps)
		{
			HostLog.Print("activity: " + string.Join(", ", steps));
			foreach (var step in steps)
				switch (step)
				{
					case "create": OnCreate(null); break;
					case "start": OnStart(); break;
					case "restart": OnRestart(); break;
					case "resume": OnResume(); OnWindowFocusChanged(true); break;
					case "pause": OnPause(); break;
					case "stop": OnStop(); break;
				}
		}

		public void SetContentView(View view) { ContentView = view; }

		/// <summary>The task goes behind the others: the activity pauses and stops (the host brings it
		/// back on the next click).</summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			HostLog.Print("task moved to the background");
			Looper.Post(() => { if (Resumed) Perform("pause", "stop"); });
			return true;
		}

		public void StartActivityForResult(Intent intent, int requestCode) { StartActivity(intent); }
	}

	public class AlertDialog
	{
		public const int ThemeDeviceDefaultLight = 5;
		internal string Message;

		public void Dismiss() { HostLog.Print("alert dismissed: " + Message); }

		public class Builder
		{
			readonly AlertDialog dialog = new AlertDialog();
			EventHandler<DialogClickEventArgs> neutral;

			public Builder(Context context) { }
			public Builder(Context context, int theme) { }
			public Builder SetCancelable(bool cancelable) => this;
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { neutral = handler; return this; }

			/// <summary>Prints the message; the user reads it and presses the neutral button, if any.</summary>
			public AlertDialog Show()
			{
				HostLog.Print("alert: " + dialog.Message);
				if (neutral != null)
					Looper.Post(() => neutral(dialog, new DialogClickEventArgs()));
				return dialog;
			}
		}
	}

	public enum ProgressDialogStyle { Spinner, Horizontal }

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context, int theme) { Message = "download"; }
		public bool Indeterminate { get; set; }
		public int Progress { get; set; }
		public void SetProgressStyle(ProgressDialogStyle style) { }
		public void SetCancelable(bool cancelable) { }
		public void SetProgressPercentFormat(Java.Text.NumberFormat format) { }
		public void Show() { HostLog.Print("progress dialog: " + Message); }
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 1 << 30, CancelCurrent = 1 << 28, UpdateCurrent = 1 << 27 }

	public class PendingIntent
	{
		internal Intent Intent;
		internal int RequestCode;

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
			=> new PendingIntent { Intent = intent, RequestCode = requestCode };
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
			=> new PendingIntent { Intent = intent, RequestCode = requestCode };

		/// <summary>Two pending intents are the same when their request code and target match.</summary>
		internal bool Matches(PendingIntent other) => RequestCode == other.RequestCode && Intent.Component == other.Intent.Component;
	}

	public enum AlarmType { RtcWakeup = 0, Rtc = 1 }

	public class AlarmManager
	{
		readonly List<(long at, PendingIntent operation)> alarms = new List<(long, PendingIntent)>();

		/// <summary>Sets an alarm; one set for the same pending intent replaces it.</summary>
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Cancel(operation);
			alarms.Add((triggerAtMillis, operation));
			HostLog.Print($"alarm {operation.RequestCode} set in {(triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis()) / 1000} s for {operation.Intent.Component.Name}");
		}

		public void Cancel(PendingIntent operation)
		{
			if (alarms.RemoveAll(a => a.operation.Matches(operation)) > 0)
				HostLog.Print($"alarm {operation.RequestCode} cancelled");
		}

		/// <summary>The system's part: alarms due at <paramref name="now"/> are removed and broadcast to
		/// the receiver their intent names.</summary>
		public void FireDue(long now)
		{
			foreach (var alarm in alarms.Where(a => a.at <= now).ToList())
			{
				alarms.Remove(alarm);
				var receiver = (BroadcastReceiver)Activator.CreateInstance(alarm.operation.Intent.Component, true);
				receiver.OnReceive(Application.Context, alarm.operation.Intent);
			}
		}
	}

	public enum NotificationImportance { Default = 3, High = 4 }
	[Flags]
	public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }

	public class NotificationChannel
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { }
	}

	public class Notification
	{
		public string Title, Text;
		public Style Styled;

		public class Builder
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetContentIntent(PendingIntent intent) => this;
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetChannelId(string id) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetColor(int argb) => this;
			public Builder SetStyle(Style style) { n.Styled = style; return this; }
			public Builder SetDefaults(NotificationDefaults defaults) => this;
			public Notification Build() => n;
		}

		public abstract class Style { }
		public class BigPictureStyle : Style
		{
			public Graphics.Bitmap Picture;
			public BigPictureStyle BigPicture(Graphics.Bitmap picture) { Picture = picture; return this; }
		}
	}

	public class NotificationManager
	{
		/// <summary>The notifications shown, by id.</summary>
		public readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();

		public void CreateNotificationChannel(NotificationChannel channel) { }

		public void Notify(int id, Notification notification)
		{
			Posted[id] = notification;
			HostLog.Print($"notification {id}: {notification.Title}: {notification.Text}");
		}

		public void Cancel(int id)
		{
			if (Posted.Remove(id))
				HostLog.Print($"notification {id} removed");
		}
	}
}
