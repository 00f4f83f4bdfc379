using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Gms.Common.Apis;
using Android.Gms.Games;
using Android.Gms.Common;

using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Content.Res;
using Android.Widget;
using Google.Android.Vending.Expansion.Downloader;
using Google.Android.Vending.Expansion.ZipFile;

using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

using Environment = System.Environment;

using Firebase;
using Firebase.Analytics;
using Bundle = Android.OS.Bundle;
using PackageManager = Android.Content.PM.PackageManager;
using ActivityFlags = Android.Content.ActivityFlags;

namespace EMMA.Droid
{
	[Activity(Label = "@string/app_name"
		, MainLauncher = true
		, Icon = "@drawable/icon"
		, Theme = "@style/Theme.Splash"
		, AlwaysRetainTaskState = true
		, LaunchMode = LaunchMode.SingleInstance
		, Immersive = true
		, ScreenOrientation=Android.Content.PM.ScreenOrientation.SensorPortrait
		, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout)]
	public class MainActivity : Microsoft.Xna.Framework.AndroidGameActivity,
	GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, IDownloaderClient
	{
		private AndroidGame game;
		View view;

		public static FirebaseAnalytics Analytics;

		public static GoogleApiClient GoogleApi;

		private const int OBB_PERMISSIONS_REQUEST_CODE = 1;
		IDownloaderService service;
		IDownloaderServiceConnection connection;
		DownloaderClientState downloaderState;
		ProgressDialog obbDownloadProgressDialog;
        public static bool OBB_READY = false;

        AlertDialog dialogNetworkRequiredInfo;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

#if !DEBUG
			Utils.Log ("FirebaseAnalytics");
			Analytics = FirebaseAnalytics.GetInstance (this);
#endif
			AppEventsLogger.ActivateApp (this);

			game = new AndroidGame ();

            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

			view = (View)game.Services.GetService (typeof(View));
			setImmersive ();

			GravityFlags gravFlags = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
			GoogleApi = new GoogleApiClient.Builder(this)
				.AddConnectionCallbacks(this)
				.AddOnConnectionFailedListener(this)
				.AddApi(GamesClass.API)
				.AddScope(GamesClass.ScopeGames)
				.SetViewForPopups(view)
				.SetGravityForPopups((int)gravFlags)
				.Build();

			game.AndroidInit (this);

			SignIn ();

            if (!GetOBBPermissionsGranted())
				RequestOBBPermissions();
            else
                OnPermissionsForOBBGranted();
            
		}

		static string[] PERMISSIONS_OBB =
		{
			Android.Manifest.Permission.ReadExternalStorage,
			Android.Manifest.Permission.WriteExternalStorage,
		};

		void RequestOBBPermissions()
		{
			PermissionsWarningMessage ();
		}

		void PermissionsWarningMessage()
		{
			ShowNeutralAlert (Constants.Get ("android-permissions"), OnPermissionsWarningMessageDone);
		}

		void OnPermissionsWarningMessageDone()
		{
			ActivityCompat.RequestPermissions(this, PERMISSIONS_OBB, OBB_PERMISSIONS_REQUEST_CODE);
		}

        AlertDialog ShowNeutralAlert(String message, Action onDone, bool skippable = true)
        {
            AlertDialog.Builder dialog;
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                dialog = new AlertDialog.Builder(this, global::Android.Resource.Style.ThemeDeviceDefaultLightDialogAlert);
            }
            else
            {
                dialog = new AlertDialog.Builder(this);
            }
            dialog.SetCancelable(false);
            dialog.SetMessage(message);
            
            if (skippable)
                dialog.SetNeutralButton("OK", (senderAlert, args) => onDone?.Invoke());
			
            return dialog.Show();
        }

		bool GetOBBPermissionsGranted()
		{
			bool granted = true;
			for (int i = 0; i < PERMISSIONS_OBB.Length; i++)
			{
				var res = ContextCompat.CheckSelfPermission(this, PERMISSIONS_OBB[i]);
				granted &= (res == Permission.Granted);
			}
			return granted;
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			if (requestCode == OBB_PERMISSIONS_REQUEST_CODE)
			{
				if (GetOBBPermissionsGranted())
					OnPermissionsForOBBGranted();
				else
					OnPermissionsForOBBDenied();
			}
		}

		void OnPermissionsForOBBDenied()
		{
			ShowNeutralAlert(Constants.Get("android-expansion-access"), null, false);
		}

		static bool signedOut = true;
		public static bool SignedOut
		{
			get { return signedOut; }
			set
			{
				if (signedOut != value)
					signedOut = value;
			}
		}

		void GoogleApiClient.IConnectionCallbacks.OnConnected (Bundle connectionHint)
		{
			resolving = false;
			SignedOut = false;
			signingin = false;
		}

		void GoogleApiClient.IConnectionCallbacks.OnConnectionSuspended (int cause)
		{
			resolving = false;
			SignedOut = false;
			signingin = false;
			GoogleApi.Disconnect ();
		}

		const int RC_RESOLVE = 9001;
		void GoogleApiClient.IOnConnectionFailedListener.OnConnectionFailed (ConnectionResult result)
		{
			if (resolving)
				return;

			if (result.HasResolution)
			{
				resolving = true;
				result.StartResolutionForResult (this, RC_RESOLVE);
			}
			else
			{
				resolving = false;
				SignedOut = false;
				signingin = false;
			}
		}

		private void Start()
		{
			if (SignedOut && !signingin)
				return;
			
			if (GoogleApi != null && !GoogleApi.IsConnected)
				GoogleApi.Connect ();
		
		}

		protected override void OnStart()
		{
			base.OnStart();
			string oldDbPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.Personal), "emma.db3");
			if (File.Exists(oldDbPath))
			{
				AlertDialog.Builder builder;

				builder = new AlertDialog.Builder(this, global::Android.Resource.Style.ThemeDeviceDefaultDialogAlert);
				builder.SetMessage(Constants.Get("blast-saves-excuses"));
				builder.SetCancelable(false);
				builder.SetNeutralButton(Constants.Get("options-restart-confirm"), delegate (object dialog, DialogClickEventArgs which) {
					if (File.Exists(oldDbPath))
						File.Delete(oldDbPath);
				});

				builder.Show();
			}

			Start ();
		}

		private void Stop()
		{
			if (GoogleApi != null && GoogleApi.IsConnected)
				GoogleApi.Disconnect ();
		}

		protected override void OnStop()
		{
			Stop ();

			if (connection != null)
				connection.Disconnect(this);

			base.OnStop();
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == RC_RESOLVE)
				if (resultCode == Result.Ok)
					Start ();

			base.OnActivityResult (requestCode, resultCode, data);
		}

		bool signingin = false;
		bool resolving = false;

		/// <summary>
		/// Sign out the user from google play.
		/// </summary>
		public void SignOut()
		{
			SignedOut = true;

			if (GoogleApi.IsConnected)
			{
				GamesClass.SignOut (GoogleApi);

				Stop ();
			}
		}

		/// <summary>
		/// Sign in the user from google play that is not currently signed in.
		/// </summary>
		public void SignIn()
		{
			signingin = true;

			if (GoogleApi.IsConnected)
				return;
			
			if (GoogleApi.IsConnecting)
				return;

			if(GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this) != ConnectionResult.Success)
				return;

			Start ();
		}

		ZipResourceFile TryOpeningOBB()
		{
			try
			{ 
				return APKExpansionSupport.GetAPKExpansionZipFile(
					Game.Activity.ApplicationContext, Game.Activity.ApplicationContext.PackageManager.GetPackageInfo(
						Game.Activity.ApplicationContext.PackageName, 0).VersionCode, 0);
			}
			catch (global::System.Exception)
			{
				return null;
			}
		}

        void OnPermissionsForOBBGranted()
        {
            if (TryOpeningOBB() == null)
            {
                if (CrossConnectivity.Current.IsConnected)
                    TryOpeningOBBElseDownload();
                else
                {
                    dialogNetworkRequiredInfo = ShowNeutralAlert(Constants.Get("android-expansion-download"), null, false);
                    CrossConnectivity.Current.ConnectivityChanged += OnNetworkAvailabilityChanged;
                }
            }
            else
                OBB_Data_Ready();
        }
  

		void TryOpeningOBBElseDownload()
		{
			if (TryOpeningOBB() == null)
			{
				var downloads = DownloadsDB.GetDB().GetDownloads();
                if (downloads != null)
                    foreach (DownloadInfo info in downloads)
                    {
                        Utils.Log("obb url: " + info.Uri);
                        if (!info.Uri.Contains("http"))
							DeleteFile(info.Uri);
                    }

				var intent = new Intent(this, typeof(MainActivity));
				intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
				intent.SetAction(Intent.Action);
				if (Intent.Categories != null)
					foreach (string category in Intent.Categories)
						intent.AddCategory(category);

				var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);

				var startResult = DownloaderService.StartDownloadServiceIfRequired(
					Game.Activity.ApplicationContext, 
					pendingIntent, typeof(SampleDownloaderService));


				if (obbDownloadProgressDialog == null)
				{
					obbDownloadProgressDialog = new ProgressDialog(this, AlertDialog.ThemeDeviceDefaultLight);
					obbDownloadProgressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
					obbDownloadProgressDialog.Indeterminate = false;
					obbDownloadProgressDialog.SetCancelable(false);
					obbDownloadProgressDialog.SetProgressPercentFormat(global::Java.Text.NumberFormat.PercentInstance);
					obbDownloadProgressDialog.Show();
				}
                                
				if (startResult != DownloaderServiceRequirement.NoDownloadRequired)
				{
					connection = DownloaderClientMarshaller.CreateStub(this, typeof(SampleDownloaderService));
				}
				else
				{
					obbDownloadProgressDialog.Dismiss();
                    OBB_Data_Ready();
				}
			}
			else
                OBB_Data_Ready();
		}

        void OBB_Data_Ready()
        {
			game.Run();
			this.SetContentView(view);
            OBB_READY = true;
        }

		public void OnDownloadProgress(DownloadProgressInfo progress)
		{
			int percent = (int)Math.Round( (float)progress.OverallProgress / (float)progress.OverallTotal * 100f );

			if (obbDownloadProgressDialog != null)
				obbDownloadProgressDialog.Progress = percent;
		}

		public void OnDownloadStateChanged(DownloaderClientState newState)
		{
			Utils.Log("obb state: " + newState.ToString());

			if (downloaderState != newState)
			{
				downloaderState = newState;

				if(newState == DownloaderClientState.Completed)
				{
					if (obbDownloadProgressDialog != null)
						obbDownloadProgressDialog.Dismiss();

                    Utils.Log("obb completed");

                    OBB_Data_Ready();
				}
			}
		}

		public void OnServiceConnected(Messenger m)
		{
			service = DownloaderServiceMarshaller.CreateProxy(m);
			service.OnClientUpdated(connection.GetMessenger());
		}

		private void setImmersive()
		{
            view.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.Immersive | SystemUiFlags.ImmersiveSticky);
		}

		protected override void OnPause()
		{
			game.ToBackground ();

			base.OnPause();
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			game.ToForeground();

			if(connection != null)
				connection.Connect (this);
		}

		public override void OnWindowFocusChanged (bool hasFocus)
		{
			base.OnWindowFocusChanged (hasFocus);
            if (hasFocus)
                setImmersive ();
		}

        void OnNetworkAvailabilityChanged (object sender, ConnectivityChangedEventArgs e)
        {
            OnNetworkAvailability (e.IsConnected);
        }

        void OnNetworkAvailability(bool isAvailable)
        {
			if (isAvailable)
            {
                if (dialogNetworkRequiredInfo != null)
                    dialogNetworkRequiredInfo.Dismiss();
				TryOpeningOBBElseDownload();
                CrossConnectivity.Current.Dispose();
            }
        }
    }

    [Service]
	class SampleDownloaderService : DownloaderService
	{
		// You must use the public key belonging to your publisher account
		public override string PublicKey
		{
			get { return "YOUR_LICENSE_PUBLIC_KEY"; }
		}

		// You should also modify this salt
		public override byte[] GetSalt()
		{
			return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		}

		// Do not just use "MyDownloaderService" here.  This MUST
		// reference the fully-qualified name of the service, i.e.
		// "com.example.android.market.downloader.MyDownloaderService".
		public override string AlarmReceiverClassName
		{
			get { return Java.Lang.Class.FromType(typeof(SampleAlarmReceiver)).CanonicalName; }
		}
	}

	[BroadcastReceiver(Exported = false)]
	class SampleAlarmReceiver : BroadcastReceiver
	{
		public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
		{
			DownloaderService.StartDownloadServiceIfRequired(context, intent, typeof(SampleDownloaderService));
		}
	}

	class MediaPlayer : EMMA.MediaPlayer
    {
		Android.Media.MediaPlayer player;

		public MediaPlayer(string file)
		{
			using (Android.Content.Res.AssetFileDescriptor afd = global::Android.App.Application.Context.Assets.OpenFd (file))
			{
				if (afd == null)
					throw new global::Microsoft.Xna.Framework.Content.ContentLoadException ();

				player = new Android.Media.MediaPlayer ();
				player.SetDataSource (afd.FileDescriptor, afd.StartOffset, afd.Length);
				player.Prepare ();
			}
		}

		public override bool Looping
		{
			get { return player.Looping; }
			set { player.Looping = value; }
		}

		public override float Volume
		{
			set { player.SetVolume (value, value); }
		}

		public override void Start()
		{
            player.Start ();
		}

		public override void Stop()
		{
			player.Stop ();
		}

		public override void Pause()
		{
			player.Pause ();
		}

		public override void Resume()
		{
			player.Start ();
		}

		public override bool IsPlaying
		{
			get { return player.IsPlaying; }
		}
		public override int Duration
		{
			get { return player.Duration; }
		}
		public override int CurrentPosition
		{
			get { return player.CurrentPosition; }
		}

		public override void SeekTo (int position)
		{
			player.SeekTo (position);
		}

		public override void Dispose ()
		{
			player.Stop ();
			player.Release ();
			player.Dispose ();
		}
	}
}
