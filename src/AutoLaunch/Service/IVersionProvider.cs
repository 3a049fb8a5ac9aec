/*
 * Contract for reading installed and last run versions and saving the last run version.
 */
namespace TalviRio.AutoLaunch.Service
{
    public interface IVersionProvider
    {
        string CurrentInstalledVersion { get; }
        string LastRunVersion { get; }

        void SaveLastRunVersion(string version);
    }
}
