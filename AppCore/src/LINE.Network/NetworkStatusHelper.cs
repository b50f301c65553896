/*
 * Records the internet connectivity level once each time Init runs; other code reads it later
 * through Level.
 */
using LINE.Log;
using Windows.Networking.Connectivity;

namespace LINE.Network
{
    public static class NetworkStatusHelper
    {
        public static NetworkConnectivityLevel Level { get; private set; }

        /// <summary>Reads the connectivity of this machine's internet connection.</summary>
        public static void Init(bool isBackground)
        {
            // With no internet connection profile, Level becomes None.
            Level = NetworkInformation.GetInternetConnectionProfile()?.GetNetworkConnectivityLevel() ?? NetworkConnectivityLevel.None;
            CommonLogger.Log.Debug("Network: " + Level);
        }
    }
}
