// Stand-in for the host (Windows Runtime): Windows.Networking.Connectivity, read from this
// machine's network interfaces.
using System.Linq;
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None, LocalAccess, ConstrainedInternetAccess, InternetAccess }

    public sealed class ConnectionProfile
    {
        private readonly NetworkInterface _networkInterface;

        internal ConnectionProfile(NetworkInterface networkInterface) => _networkInterface = networkInterface;

        /// <summary>Internet access when the interface has a gateway, else local access.</summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() =>
            _networkInterface.GetIPProperties().GatewayAddresses.Count > 0 ? NetworkConnectivityLevel.InternetAccess : NetworkConnectivityLevel.LocalAccess;
    }

    public static class NetworkInformation
    {
        /// <summary>The first interface that is up and not loopback, preferring one with a gateway; null when there is none.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Count > 0)
                .FirstOrDefault();
            return up == null ? null : new ConnectionProfile(up);
        }
    }
}
