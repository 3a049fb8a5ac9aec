/*
 * Reports network availability through NetworkInterface.GetIsNetworkAvailable. That tells whether
 * a network connection exists, not whether the internet is actually reachable.
 */
using System.Net.NetworkInformation;

namespace TalviRio.AutoLaunch.Service
{
    public class InternetStatusProvider : IInternetStatusProvider
    {
        public bool IsInternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
