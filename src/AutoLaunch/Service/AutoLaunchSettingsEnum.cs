/*
 * Keys for IAutoLaunchSettingsProvider.GetSetting; values run from 0 in declared order, so
 * reordering members changes each key's number.
 */
namespace TalviRio.AutoLaunch.Service
{
    public enum AutoLaunchSettingsEnum
    {
        AutoLaunchEnabled = 0,
        ChancePercentage,
        TargetedLanguages,
        ExcludedLanguages,
        TargetedCountries,
        ExcludedCountries,
        TargetedThemes,
        ExcludedThemes,
        TimeToShow,
        ImControllerEventPrivilege,
        SpecialDaysToShow,
        NewWindowsMinVersion
    }
}
