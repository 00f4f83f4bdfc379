// Stand-in for the app's generated Resource.designer.cs (Xamarin.Android build): the drawable ids read.
namespace EMMA.Droid
{
	public partial class Resource
	{
		public static class Drawable
		{
			public const int emma_6_star = 0x7f020001, notification_popup = 0x7f020002;
		}
	}
}
