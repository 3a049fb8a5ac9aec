/*
 * Contract reporting whether an internet connection is currently available.
 */
namespace TalviRio.AutoLaunch.Service
{
    public interface IInternetStatusProvider
    {
        bool IsInternetAvailable();
    }
}
