// Stand-in for Android.Content, .Content.PM and .Content.Res (Mono.Android): the context with its
// system services, intents, broadcast receivers, permissions and the APK's assets, which are the files
// laid beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using EMMA.Host;

namespace Android.Content
{
	public class Context
	{
		public const string NotificationService = "notification", AlarmService = "alarm",
			SensorService = "sensor", VibratorService = "vibrator";

		static readonly Dictionary<string, object> services = new Dictionary<string, object>
		{
			{ NotificationService, new App.NotificationManager() },
			{ AlarmService, new App.AlarmManager() },
			{ SensorService, new Hardware.SensorManager() },
			{ VibratorService, new OS.Vibrator() },
		};

		public Context ApplicationContext => App.Application.Context ?? this;
		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
		public string PackageName => "game." + AppDomain.CurrentDomain.FriendlyName.ToLowerInvariant();
		public PM.ApplicationInfo ApplicationInfo { get; } = new PM.ApplicationInfo();
		public Res.AssetManager Assets { get; } = new Res.AssetManager();

		public object GetSystemService(string name) => services.TryGetValue(name, out var s) ? s : null;

		/// <summary>Deletes a file of the app's private storage.</summary>
		public bool DeleteFile(string name)
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name);
			if (!File.Exists(path))
				return false;
			File.Delete(path);
			return true;
		}

		/// <summary>Starts what the intent asks: the host prints it (a browser, the store, a list).</summary>
		public void StartActivity(Intent intent) { HostLog.Print($"activity started: {intent.Action} {intent.Data}"); }
	}

	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public string Action { get; set; }
		public string Data { get; set; }
		/// <summary>The class the intent targets.</summary>
		public Type Component { get; }
		public ICollection<string> Categories { get; private set; }

		public Intent() { }
		public Intent(Context context, Type type) { Component = type; }
		public Intent(string action, Net.Uri uri) { Action = action; Data = uri.ToString(); }

		public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
		public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
		/// <summary>
		/// The flags are dropped in this stub, whereas Android's Intent.SetFlags stores them on the
		/// intent.
		/// </summary>
		public Intent SetFlags(ActivityFlags flags) => this;
		public Intent SetAction(string action) { Action = action; return this; }
		public Intent AddCategory(string category) { (Categories ??= new List<string>()).Add(category); return this; }
	}

	public abstract class BroadcastReceiver
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class DialogClickEventArgs : EventArgs { }
}

namespace Android.Content.PM
{
	public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
	public enum ScreenOrientation { SensorPortrait = 7 }
	[Flags]
	public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, ScreenSize = 0x400 }
	public enum Permission { Denied = -1, Granted = 0 }

	public class PackageInfo { public int VersionCode = 1; }

	public class PackageManager
	{
		/// <summary>
		/// Any package name and flags give a new PackageInfo whose VersionCode is 1; Android throws
		/// PackageManager.NameNotFoundException for a package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo();
	}

	public class ApplicationInfo
	{
		/// <summary>The app's label.</summary>
		public string LoadLabel(PackageManager pm) => AppDomain.CurrentDomain.FriendlyName;
	}
}

namespace Android.Content.Res
{
	public class AssetFileDescriptor : IDisposable
	{
		public Java.IO.FileDescriptor FileDescriptor { get; internal set; }
		public long StartOffset { get; internal set; }
		public long Length { get; internal set; }
		/// <summary>
		/// Dispose does nothing here, whereas Android's AssetFileDescriptor closes its file
		/// descriptor.
		/// </summary>
		public void Dispose() { }
	}

	/// <summary>The APK's assets: the files laid beside the program.</summary>
	public class AssetManager
	{
		static string Find(string name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name);
			if (!File.Exists(path))
				throw new Java.IO.FileNotFoundException(name);
			return path;
		}

		public Stream Open(string name) => File.OpenRead(Find(name));

		public AssetFileDescriptor OpenFd(string name)
		{
			string path = Find(name);
			return new AssetFileDescriptor { FileDescriptor = new Java.IO.FileDescriptor(path), StartOffset = 0, Length = new FileInfo(path).Length };
		}
	}
}
