// Stand-in for Xam.Plugin.Connectivity: the network is up.
using System;

namespace Plugin.Connectivity.Abstractions
{
	public class ConnectivityChangedEventArgs : EventArgs { public bool IsConnected { get; set; } }

	public interface IConnectivity : IDisposable
	{
		bool IsConnected { get; }
		event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
	}
}

namespace Plugin.Connectivity
{
	using Plugin.Connectivity.Abstractions;

	public static class CrossConnectivity
	{
		class Network : IConnectivity
		{
			public bool IsConnected => true;
			/// <summary>
			/// Handlers are dropped and never called, unlike the plugin, which raises this event on
			/// network changes.
			/// </summary>
			public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
			public void Dispose() { }
		}

		public static IConnectivity Current { get; } = new Network();
	}
}
