/*
 * Contract with two sources for the OOBE quiet-time flag; null means no answer could be obtained.
 */
namespace TalviRio.AutoLaunch.Service
{
    public interface IOobeAgent
    {
        bool? RequestIsQuietTime();

        bool? ReadIsQuietTimeRegistry();
    }
}
