/*
 * Reports whether any non-loopback network interface is up; it says nothing about reaching a
 * server.
 */
using System.Net.NetworkInformation;

namespace Velsatec.Application.Service.Common
{
    public static class Network
    {
        public static bool IsNetworkConnect
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
