/*
 * Reads auto-launch settings from the add-in's cloud settings by translating each setting enum
 * into its cloud key name. The method returns null when cloud settings are not loaded, when the
 * enum has no entry in the map, or when the lookup throws. Failures are logged as warnings and
 * never propagated, so callers treat null as "not configured" and apply their own defaults.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;

namespace TalviRio.AutoLaunch.Service
{
    public class AutoLaunchSettingsProvider : IAutoLaunchSettingsProvider
    {
        /// <summary>
        /// Every enum value a caller asks for needs an entry here. A missing entry makes the
        /// dictionary indexer throw KeyNotFoundException, which is caught below and turns into a
        /// null result.
        /// </summary>
        private Dictionary<AutoLaunchSettingsEnum, string> cloudSettingKeys = new Dictionary<AutoLaunchSettingsEnum, string>
        {
            {AutoLaunchSettingsEnum.AutoLaunchEnabled, "TalviRio.AutoLaunchVantage.IsEnabled"},
            {AutoLaunchSettingsEnum.ChancePercentage, "TalviRio.AutoLaunchVantage.ChancePercentage"},
            {AutoLaunchSettingsEnum.TargetedCountries, "TalviRio.AutoLaunchVantage.TargetedCountries"},
            {AutoLaunchSettingsEnum.ExcludedCountries, "TalviRio.AutoLaunchVantage.ExcludedCountries"},
            {AutoLaunchSettingsEnum.TargetedLanguages, "TalviRio.AutoLaunchVantage.TargetedLanguages"},
            {AutoLaunchSettingsEnum.ExcludedLanguages, "TalviRio.AutoLaunchVantage.ExcludedLanguages"},
            {AutoLaunchSettingsEnum.TargetedThemes, "TalviRio.AutoLaunchVantage.TargetedThemes"},
            {AutoLaunchSettingsEnum.ExcludedThemes, "TalviRio.AutoLaunchVantage.ExcludedThemes"},
            {AutoLaunchSettingsEnum.TimeToShow, "TalviRio.AutoLaunchVantage.TimeToShow"},
            {AutoLaunchSettingsEnum.ImControllerEventPrivilege, "ImController.Privilege.ReceiveEvents"},
            {AutoLaunchSettingsEnum.SpecialDaysToShow, "TalviRio.AutoLaunchVantage.SpecialDaysToShow"},
            {AutoLaunchSettingsEnum.NewWindowsMinVersion, "TalviRio.AutoLaunchVantage.NewWindowsMinVersion"}
        };

        public string GetSetting(AutoLaunchSettingsEnum settingKey)
        {
            string value = null;
            try
            {
                if (AddinEnvironment.CloudSettings != null)
                {
                    var actualKey = cloudSettingKeys[settingKey];
                    value = AddinEnvironment.CloudSettings[actualKey];
                }
            }
            catch(Exception ex)
            {
                // Covers both a map miss and any failure inside the cloud-settings lookup. In
                // either case value stays null.
                Logger.Warn($"GetSettings for key {settingKey} failed for exception: {ex.Message}");
            }
            return value;
        }
    }
}
