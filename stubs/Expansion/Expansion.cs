// Stand-in for the APK expansion libraries (Xamarin's Google.Android.Vending.Expansion.Downloader and
// .ZipFile). The content laid beside the program (AppContext.BaseDirectory/Content) is the installed
// expansion file. Without it a download is required, and the licence server that the downloader asks
// first always refuses: the client hears FailedUnlicensed and nothing is downloaded.
using System;
using System.IO;
using Android.Content;
using Android.OS;
using EMMA.Host;

namespace Google.Android.Vending.Expansion.ZipFile
{
	/// <summary>The expansion file: here a folder.</summary>
	public class ZipResourceFile
	{
		public string Path { get; }
		public ZipResourceFile(string path) { Path = path; }
	}

	public static class APKExpansionSupport
	{
		/// <summary>The installed expansion file of that version, or null when there is none.</summary>
		public static ZipResourceFile GetAPKExpansionZipFile(Context context, int mainVersion, int patchVersion)
		{
			string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Content");
			return Directory.Exists(path) ? new ZipResourceFile(path) : null;
		}
	}
}

namespace Google.Android.Vending.Expansion.Downloader
{
	using Google.Android.Vending.Expansion.ZipFile;

	public enum DownloaderClientState { Idle = 1, FetchingUrl, Connecting, Downloading, Completed, FailedUnlicensed = 15, Failed = 16 }
	public enum DownloaderServiceRequirement { NoDownloadRequired, LvlCheckRequired, DownloadRequired }

	public class DownloadProgressInfo { public long OverallTotal, OverallProgress; }
	public class DownloadInfo { public string Uri; }

	public interface IDownloaderClient
	{
		void OnServiceConnected(Messenger m);
		void OnDownloadStateChanged(DownloaderClientState newState);
		void OnDownloadProgress(DownloadProgressInfo progress);
	}

	public interface IDownloaderService { void OnClientUpdated(Messenger clientMessenger); }

	public interface IDownloaderServiceConnection
	{
		void Connect(Context context);
		void Disconnect(Context context);
		Messenger GetMessenger();
	}

	public class DownloadsDB
	{
		public static DownloadsDB GetDB() => new DownloadsDB();
		/// <summary>No download was ever recorded.</summary>
		public DownloadInfo[] GetDownloads() => null;
	}

	public abstract class DownloaderService
	{
		public abstract string PublicKey { get; }
		public abstract byte[] GetSalt();
		public abstract string AlarmReceiverClassName { get; }

		internal static DownloaderClientState State = DownloaderClientState.Idle;

		public static DownloaderServiceRequirement StartDownloadServiceIfRequired(Context context, global::Android.App.PendingIntent notificationClient, Type serviceType)
		{
			if (APKExpansionSupport.GetAPKExpansionZipFile(context, 1, 0) != null)
				return DownloaderServiceRequirement.NoDownloadRequired;
			var service = (DownloaderService)Activator.CreateInstance(serviceType, true);
			// The licence check: the stand-in licence server refuses every request.
			HostLog.Print("expansion download: licence refused");
			State = DownloaderClientState.FailedUnlicensed;
			return DownloaderServiceRequirement.DownloadRequired;
		}

		public static DownloaderServiceRequirement StartDownloadServiceIfRequired(Context context, Intent intent, Type serviceType)
			=> StartDownloadServiceIfRequired(context, (global::Android.App.PendingIntent)null, serviceType);
	}

	public static class DownloaderClientMarshaller
	{
		class Connection : IDownloaderServiceConnection
		{
			internal IDownloaderClient Client;
			public void Connect(Context context) { Client.OnDownloadStateChanged(DownloaderService.State); }
			public void Disconnect(Context context) { }
			public Messenger GetMessenger() => new Messenger();
		}

		public static IDownloaderServiceConnection CreateStub(IDownloaderClient client, Type serviceType) => new Connection { Client = client };
	}

	public static class DownloaderServiceMarshaller
	{
		class Proxy : IDownloaderService { public void OnClientUpdated(Messenger m) { } }
		public static IDownloaderService CreateProxy(Messenger m) => new Proxy();
	}
}
