// Stand-in for Firebase Analytics (Xamarin.Firebase.Analytics): logged events are printed.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using EMMA.Host;

namespace Firebase { }

namespace Firebase.Analytics
{
	public class FirebaseAnalytics
	{
		public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();

		public void LogEvent(string name, Bundle parameters) { HostLog.Print($"analytics: {name} ({parameters})"); }
	}
}
