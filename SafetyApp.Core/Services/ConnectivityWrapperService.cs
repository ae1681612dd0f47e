/*
 * Puts the static Xamarin.Essentials Connectivity API behind an interface, so callers can be given
 * another implementation.
 */
using System;
using Xamarin.Essentials;

namespace SafetyApp.Core.Services
{
    public interface IConnectivityWrapperService
    {
        void AddConnectivityChangedHandler(EventHandler<ConnectivityChangedEventArgs> handler);

        NetworkAccess GetCurrentNetworkAccess();
    }

    /// <summary>
    /// The device's connectivity, through Xamarin.Essentials.
    /// </summary>
    public class ConnectivityWrapperService : IConnectivityWrapperService
    {
        public void AddConnectivityChangedHandler(EventHandler<ConnectivityChangedEventArgs> handler)
        {
            // The handler is added to a static event and never removed here, so it stays
            // referenced for the app's lifetime.
            Connectivity.ConnectivityChanged += handler;
        }

        public NetworkAccess GetCurrentNetworkAccess()
        {
            return Connectivity.NetworkAccess;
        }
    }
}
