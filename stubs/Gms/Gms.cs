// Stand-in for Google Play services (Xamarin.GooglePlayServices.Base/.Games): the sign-in client,
// which always connects, and Play Games achievements, which are printed when unlocked or shown.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using EMMA.Host;

namespace Android.Gms.Common
{
	public class ConnectionResult
	{
		public const int Success = 0;
		public bool HasResolution => false;
		public void StartResolutionForResult(Activity activity, int requestCode) { }
	}

	public class GoogleApiAvailability
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		/// <summary>
		/// Always reports Success in this stub, whatever the device.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
	}
}

namespace Android.Gms.Common.Apis
{
	public class Api { }
	public class Scope { }

	public class GoogleApiClient
	{
		public interface IConnectionCallbacks
		{
			void OnConnected(Bundle connectionHint);
			void OnConnectionSuspended(int cause);
		}
		public interface IOnConnectionFailedListener
		{
			void OnConnectionFailed(Common.ConnectionResult result);
		}

		readonly List<IConnectionCallbacks> callbacks = new List<IConnectionCallbacks>();
		public bool IsConnected { get; private set; }
		public bool IsConnecting => false;

		/// <summary>Signs in at once and tells the callbacks.</summary>
		public void Connect()
		{
			// Here connecting succeeds at once and calls OnConnected before returning; Google Play
			// services connect asynchronously and can report failure to the failed listener, which
			// this stub drops.
			IsConnected = true;
			HostLog.Print("play games: signed in");
			foreach (var c in callbacks)
				c.OnConnected(null);
		}

		public void Disconnect() { IsConnected = false; }
		public void Dispose() { }

		public class Builder
		{
			readonly GoogleApiClient client = new GoogleApiClient();
			public Builder(Context context) { }
			public Builder AddConnectionCallbacks(IConnectionCallbacks c) { client.callbacks.Add(c); return this; }
			public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener l) => this;
			public Builder AddApi(Api api) => this;
			public Builder AddScope(Scope scope) => this;
			public Builder SetViewForPopups(View view) => this;
			public Builder SetGravityForPopups(int gravity) => this;
			public GoogleApiClient Build() => client;
		}
	}
}

namespace Android.Gms.Games
{
	using Android.Gms.Common.Apis;

	public static class GamesClass
	{
		public static Api API { get; } = new Api();
		public static Scope ScopeGames { get; } = new Scope();
		public static Achievements Achievements { get; } = new Achievements();
		public static void SignOut(GoogleApiClient client) { HostLog.Print("play games: signed out"); }
	}

	public class Achievements
	{
		/// <summary>The achievements unlocked so far.</summary>
		public readonly HashSet<string> Unlocked = new HashSet<string>();

		public void Unlock(GoogleApiClient client, string id)
		{
			if (Unlocked.Add(id))
				HostLog.Print("achievement unlocked: " + id);
		}

		public Intent GetAchievementsIntent(GoogleApiClient client)
			=> new Intent { Action = "achievements", Data = string.Join(", ", Unlocked) };
	}
}
