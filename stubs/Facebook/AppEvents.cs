// Stand-in for the Facebook SDK's app events (Xamarin.Facebook): activating the app is printed.
using Android.Content;
using EMMA.Host;

namespace Xamarin.Facebook { }

namespace Xamarin.Facebook.AppEvents
{
	public static class AppEventsLogger
	{
		public static void ActivateApp(Context context) { HostLog.Print("facebook: app activated"); }
	}
}
