// Stand-in for Android.Views (Mono.Android): the game's view and the window's flags.
using System;

namespace Android.Views
{
	/// <summary>The surface the game draws on (here the game's own window).</summary>
	public class View
	{
		public StatusBarVisibility SystemUiVisibility { get; set; }
	}

	public enum StatusBarVisibility { Visible = 0 }
	[Flags]
	public enum SystemUiFlags { LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 0x100, LayoutHideNavigation = 0x200, LayoutFullscreen = 0x400, Immersive = 0x800, ImmersiveSticky = 0x1000 }
	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 0x80 }
	[Flags]
	public enum GravityFlags { CenterHorizontal = 1, Bottom = 0x50 }

	public class Window
	{
		public WindowManagerFlags Flags { get; private set; }
		public void AddFlags(WindowManagerFlags flags) { Flags |= flags; }
	}
}
