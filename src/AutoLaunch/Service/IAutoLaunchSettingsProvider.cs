/*
 * Contract returning the raw string value of one auto-launch setting, chosen by enum key.
 */
namespace TalviRio.AutoLaunch.Service
{
    public interface IAutoLaunchSettingsProvider
    {
        string GetSetting(AutoLaunchSettingsEnum settingKey);
    }
}
