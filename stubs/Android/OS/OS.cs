// Stand-in for Android.OS, Android.Util, Android.Runtime, Android.Graphics, Android.Net, Android.Widget,
// Android.Manifest, Android.Resource and the support library's ActivityCompat/ContextCompat
// (Mono.Android, Xamarin.Android.Support.v4): the device, the main thread's queue, the vibrator, the
// log, and run-time permissions (denied until asked for, then granted).
using System;
using System.Collections.Generic;
using System.IO;
using EMMA.Host;

namespace Android.OS
{
	public class Bundle
	{
		public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
		public void PutString(string key, string value) { Values[key] = value; }
		public override string ToString() => string.Join(", ", Values);
	}

	public static class Build
	{
		public static string Model = "Pixel 3";
		public static class VERSION { public static int SdkInt = 28; }
	}

	public class Messenger { }

	public class Vibrator
	{
		public void Vibrate(long milliseconds) { HostLog.Print($"vibrate {milliseconds} ms"); }
	}

	/// <summary>The main thread's queue: what the UI does after the current call (an alert's button, a
	/// permission answer) runs when the host drains it, between lifecycle calls and at each frame.</summary>
	public static class Looper
	{
		static readonly Queue<Action> queue = new Queue<Action>();
		public static void Post(Action action) { lock (queue) queue.Enqueue(action); }
		public static void Drain()
		{
			while (true)
			{
				Action next;
				lock (queue)
					if (!queue.TryDequeue(out next))
						return;
				next();
			}
		}
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static void Info(string tag, string message) { Console.WriteLine($"I/{tag}: {message}"); }
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Graphics
{
	public class Bitmap { public byte[] Data; }
	public static class BitmapFactory
	{
		public static Bitmap DecodeStream(Stream stream)
		{
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			return new Bitmap { Data = ms.ToArray() };
		}
	}
}

namespace Android.Net
{
	public class Uri
	{
		string text;
		public static Uri Parse(string text) => new Uri { text = text };
		public override string ToString() => text;
	}
}

namespace Android.Widget { }

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Style
		{
			public const int ThemeDeviceDefaultDialogAlert = 16974126, ThemeDeviceDefaultLightDialogAlert = 16974131;
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		internal static readonly HashSet<string> Granted = new HashSet<string>();
		public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
			=> Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}
}

namespace Android.Support.V4.App
{
	public static class ActivityCompat
	{
		/// <summary>The user is asked and grants them; the answer reaches the activity afterwards.</summary>
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			HostLog.Print("permissions granted: " + string.Join(", ", permissions));
			var results = new Android.Content.PM.Permission[permissions.Length];
			foreach (var p in permissions)
				Content.ContextCompat.Granted.Add(p);
			Android.OS.Looper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}
}
