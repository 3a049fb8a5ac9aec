/*
 * Decides whether to open the companion app through its protocol URI by running a chain of gates.
 * The gates are: quiet time after OOBE on new Windows, network availability, installed version,
 * cloud settings (enabled flag, random chance, country, language and theme targeting) and a
 * machine policy. Each gate logs why it blocks. A successful launch stores the current version as
 * the last run version, which keeps later calls blocked until an upgrade or a special day. Any
 * exception ends in false.
 */
using TalviRio.AutoLaunch.Service;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TalviRio.AutoLaunch
{
    public class VantageAutoLaunchAgent
    {
        /// <summary>
        /// Policy value name handed to the policy provider. A stored 0 under it disables auto
        /// launch.
        /// </summary>
        private readonly string AutoLaunchADKey = "6D0911B9-08E8-4A54-BEF5-CABD6761AEA8";

        private IVersionProvider versionAgent;
        private IInternetStatusProvider internetStatusProvider;
        private IAutoLaunchSettingsProvider settingsAgent;
        private IAdPolicyProvider adPolicyAgent;
        private IMachineInfoProvider machineInfoAgent;
        private IOobeAgent oobeAgent;

        /// <summary>
        /// Installed versions below this never launch, even on special days. It is parsed with
        /// System.Version, so it must stay in dotted numeric form.
        /// </summary>
        private string MinimumSupportedVersion = "4.25.1.0";
        /// <summary>
        /// Started through the shell, so Windows resolves the handler registered for this protocol.
        /// </summary>
        private readonly string VantageProtocol = "evritra-companion:PARAM?launchMode=AutoLaunch";
        /// <summary>
        /// Targeting lists may use any mix of these separators. For example, "US, CA;DE" splits
        /// into US, CA and DE once empty entries are dropped.
        /// </summary>
        private static readonly char[] ListSeparators = { ',', ';', ' ' };
        private readonly List<string> SmbFamilyPattern = new List<string> { "thinkpad e*", "evritra V*", "evritraV*", "evritra_V*", "evritra-V*" };

        public VantageAutoLaunchAgent(
            IMachineInfoProvider machineInfoAgent, 
            IVersionProvider versionAgent,
            IInternetStatusProvider internetStatusProvider, 
            IAutoLaunchSettingsProvider settingsAgent,
            IOobeAgent oobeAgent,
            IAdPolicyProvider adPolicyAgent)
        {
            this.machineInfoAgent = machineInfoAgent;
            this.adPolicyAgent = adPolicyAgent;
            this.versionAgent = versionAgent;
            this.internetStatusProvider = internetStatusProvider;
            this.settingsAgent = settingsAgent;
            this.oobeAgent = oobeAgent;
        }

        /// <summary>
        /// Contains no await, so the method runs synchronously and returns a completed task.
        /// </summary>
        public async Task<bool> AutoLaunchVantage()
        {
            var launchRes = false;
            try
            {
                // The quiet-time gate is negated, so launching requires not being inside the
                // post-OOBE hour. Because && stops at the first false, later gates run only when
                // earlier ones pass. The chance draw in the settings gate therefore happens only
                // when network and version checks already passed.
                if (!IsInWindowsNewAndWithinOOBEBeginTime() &&
                    IsInternetAvailable() &&
                    IsVersionUpdated() &&
                    IsAutoLaunchEnabledBySettings() &&
                    IsAutoLaunchEnabledByAd())
                {
                    launchRes = LaunchVantage();
                }
            }
            catch(Exception ex)
            {
                Logger.Error($"AutoLaunchVantage failed with exception: {ex.Message}");
            }
            return launchRes;
        }

        /// <summary>
        /// Returns true (meaning block) only when the OS meets the configured new-Windows minimum
        /// and the machine is in quiet time. On any other OS it returns false without consulting
        /// the OOBE sources.
        /// </summary>
        private bool IsInWindowsNewAndWithinOOBEBeginTime()
        {
            bool isInOOBETime = true;

            if (!IsWindowsNewVersion())
            {
                isInOOBETime = false;
            }
            else
            {
                isInOOBETime = IsWithinOobeOneHour();
            }

            if (isInOOBETime)
            {
                Logger.Log(Logger.Level.Info, $"AutoLaunch: Vantage won't launch for within one hour after OOBE in windows next.");
            }

            return isInOOBETime;
        }

        /// <summary>
        /// Tries three sources in order: the OOBE agent's request, then its registry read, then the
        /// machine's first-run date. A null from one source falls through to the next. A first-run
        /// date of MinValue counts as not within the hour. For example, with a first run at 10:00,
        /// a check at 10:45 gives 0.75 hours, which is quiet, while 11:30 gives 1.5 hours, which is
        /// not.
        /// </summary>
        private bool IsWithinOobeOneHour()
        {
            bool? isWithin = oobeAgent.RequestIsQuietTime();
            if (!isWithin.HasValue)
            {
                isWithin = oobeAgent.ReadIsQuietTimeRegistry();
            }

            if (!isWithin.HasValue)
            {
                DateTimeOffset oobeTime = machineInfoAgent.FirstRunDate;
                Logger.Log(Logger.Level.Info, $"AutoLaunch: Machine Info OOBE time is {oobeTime}");
                if (oobeTime > DateTimeOffset.MinValue)
                {
                   // The local DateTime converts implicitly to a DateTimeOffset carrying the local
                   // offset, so the subtraction compares actual instants.
                   isWithin = (DateTime.Now - oobeTime).TotalHours <= 1;
                }
                else
                {
                    isWithin = false;
                }
            }

            return isWithin.Value;
        }

        private bool IsWindowsNewVersion()
        {
            bool isNewWindows = false;
            try
            {
                // Both strings are compared with System.Version component by component. For
                // example, an OS of "10.0.22621" against a minimum of "10.0.22000" counts as new.
                string osVersion = machineInfoAgent.OsVersion;
                string minVersion = settingsAgent.GetSetting(AutoLaunchSettingsEnum.NewWindowsMinVersion);
                // The configured minimum or above; a missing or unparsable setting throws, is
                // caught, and counts as not new Windows.
                if (!string.IsNullOrEmpty(osVersion) && new Version(osVersion) >= new Version(minVersion))
                {
                    isNewWindows = true;
                    Logger.Log(Logger.Level.Info, $"AutoLaunch: Os version is windows next, osVersion: {osVersion}");
                }
                else
                {
                    Logger.Log(Logger.Level.Info, $"AutoLaunch: Os version is not windows next, osVersion: {osVersion}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"AutoLaunch: Exception when check is windows new version, error message:{ex.Message}");
            }

            return isNewWindows;
        }

        /// <summary>
        /// Returns true in three cases: a special day with a supported current version, no recorded
        /// last run, or a current version above the last run. An equal version, a lower version or
        /// any parse failure returns false.
        /// </summary>
        private bool IsVersionUpdated()
        {
            string currentVersion = versionAgent.CurrentInstalledVersion;
            string lastVersion = versionAgent.LastRunVersion;

            Logger.Log(Logger.Level.Info, "AutoLaunch currentVersion: " + currentVersion + ", lastrunVersion:" + lastVersion);

            // Special value means everyone should show.
            if (IsInSpecialDays() && !string.IsNullOrEmpty(currentVersion) && IsSupportedVersion(currentVersion))
            {
                return true;
            }

            if (string.IsNullOrEmpty(currentVersion) || !IsSupportedVersion(currentVersion))
            {
                Logger.Log(Logger.Level.Info, $"Vantage won't launch for Current Version not exist or not support auto launch. Current version: {currentVersion}.");
                return false;
            }

            // No recorded last run, as on the very first run, counts as an update.
            if (string.IsNullOrEmpty(lastVersion))
            {
                return true;
            }

            bool versionUpdated = false;
            try
            {
                if (lastVersion.Split('.').Length == 3)
                {
                    lastVersion += ".0";
                }

                Version current = new Version(currentVersion);
                Version last = new Version(lastVersion);
                if (current > last)
                {
                    versionUpdated = true;
                }
                else
                {
                    Logger.Log(Logger.Level.Info, $"Vantage won't launch for Version not updated. Current version: {currentVersion}, last run version: {lastVersion}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"Vantage won't launch for Check IsVersionUpdated failed. Current version: {currentVersion}, LastRunVersion: {lastVersion}, Error message: {ex.Message}");
            }

            return versionUpdated;
        }

        /// <summary>
        /// The setting is either "start,end" (an inclusive range, with parts after the second comma
        /// ignored) or a single date. DateTime.Parse uses the current culture. An unparsable value
        /// is logged and gives false.
        /// </summary>
        private bool IsInSpecialDays()
        {
            bool result = false;
            try
            {
                DateTime now = DateTime.Today;
                string specifiedDates = settingsAgent.GetSetting(AutoLaunchSettingsEnum.SpecialDaysToShow);
                if (!string.IsNullOrEmpty(specifiedDates) && specifiedDates.Contains(","))
                {
                    string[] dateRange = specifiedDates.Split(',');
                    string startDate = dateRange[0];
                    string endDate = dateRange[1];

                    DateTime start = DateTime.Parse(startDate);
                    DateTime end = DateTime.Parse(endDate);
                    // The product is at most 0 only when today falls on or between the two dates,
                    // in either order. For example, with a range of days 1 to 5, day 3 gives 1 ×
                    // -1 = -1 (inside) and day 6 gives 1 × 1 = 1 (outside).
                    result = now.CompareTo(start.Date) * now.CompareTo(end.Date) <= 0;
                    Logger.Log(Logger.Level.Info, $"Get Special days result {result}, start date: {start.ToShortDateString()}, end date: {end.ToShortDateString()}, current date: {now.ToShortDateString()}");
                }
                else if (!string.IsNullOrEmpty(specifiedDates))
                {
                    DateTime specialDay = DateTime.Parse(specifiedDates);
                    // Today is midnight, so the parsed date is also cut to its date part before
                    // comparing.
                    result = now.Equals(specialDay.Date);
                    Logger.Log(Logger.Level.Info, $"Get Special days result {result}, special date: {specialDay.ToShortDateString()}, current date: {now.ToShortDateString()}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"IsInSpecialDays check failed, error message: {ex.Message}");
            }

            return result;
        }

        private bool IsSupportedVersion(string version)
        {
            bool isVersionSupport = false;
            try
            {
                Version checkedVersion = new Version(version);
                Version minimumVersion = new Version(MinimumSupportedVersion);

                isVersionSupport = checkedVersion >= minimumVersion;
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"IsSupportedVersion false for exception: {ex.Message}");
            }
            return isVersionSupport;
        }

        private bool IsAutoLaunchEnabledByAd()
        {

            // The provider defaults to true, so only an explicit 0 in policy blocks.
            var isEnabled = adPolicyAgent.GetAdPolicyValue(AutoLaunchADKey);
            if (!isEnabled)
            {
                Logger.Log(Logger.Level.Info, $"Vantage won't launch for disabled by AD policy.");
            }
            return isEnabled;
        }

        /// <summary>
        /// The flag must read "true" in any case; "1" or "yes" count as disabled. The targeting
        /// checks that follow short-circuit in order.
        /// </summary>
        private bool IsAutoLaunchEnabledBySettings()
        {
            string isEnabled = settingsAgent.GetSetting(AutoLaunchSettingsEnum.AutoLaunchEnabled);
            if(string.IsNullOrEmpty(isEnabled))
            {
                Logger.Log(Logger.Level.Info, $"Auto launch setting is null, default as false, Vantage won't launch.");
                return false;
            }

            return isEnabled.ToUpperInvariant().Equals("TRUE") &&
                IsChancePercentageMet() &&
                IsTargetedCountry() &&
                IsTargetedLanguage() &&
                IsTargetedTheme();
        }

        private bool IsTargetedCountry()
        {
            string country = machineInfoAgent.CountryCode;
            return IsTargeted(AutoLaunchSettingsEnum.TargetedCountries, AutoLaunchSettingsEnum.ExcludedCountries, country);
        }

        private bool IsTargetedLanguage()
        {
            string language = machineInfoAgent.Locale.ToUpperInvariant();
            return IsTargeted(AutoLaunchSettingsEnum.TargetedLanguages, AutoLaunchSettingsEnum.ExcludedLanguages, language);
        }

        private bool IsTargetedTheme()
        {
            string theme = GetTheme().ToUpperInvariant();
            return IsTargeted(AutoLaunchSettingsEnum.TargetedThemes, AutoLaunchSettingsEnum.ExcludedThemes, theme);
        }

        /// <summary>
        /// An empty targeted list admits every value, and the excluded list is applied afterwards.
        /// For example, with targeted "US,CA" and excluded "CA", "us" passes but "ca" fails, since
        /// both sides are upper-cased.
        /// </summary>
        private bool IsTargeted(AutoLaunchSettingsEnum targeted, AutoLaunchSettingsEnum excluded, string actualValue)
        {
            var targetedValue = settingsAgent.GetSetting(targeted);
            var excludedValue = settingsAgent.GetSetting(excluded);
            var targetValue = true;

            if (!string.IsNullOrEmpty(targetedValue))
            {
                // The value must equal one of the list's entries, case ignored.
                targetValue = Array.IndexOf(targetedValue.ToUpperInvariant().Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries), actualValue.ToUpperInvariant()) >= 0;
            }

            if (!string.IsNullOrEmpty(excludedValue))
            {
                targetValue = targetValue && Array.IndexOf(excludedValue.ToUpperInvariant().Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries), actualValue.ToUpperInvariant()) < 0;
            }

            if (!targetValue)
            {
                Logger.Log(Logger.Level.Info, $"Vantage won't launch for not targeted setting, targeted: {targetedValue}, exclude:{excludedValue}, current value:{actualValue}.");
            }

            return targetValue;
        }

        /// <summary>
        /// An empty setting always passes. An unparsable one leaves percentage at 0, which never
        /// passes. A value of 100 or more always passes.
        /// </summary>
        private bool IsChancePercentageMet()
        {
            string chancePercentage = settingsAgent.GetSetting(AutoLaunchSettingsEnum.ChancePercentage);

            if (string.IsNullOrEmpty(chancePercentage))
            {
                return true;
            }

            int percentage = 0;
            int.TryParse(chancePercentage, out percentage);
            // Next(1, 101) returns 1 to 100, so a percentage P passes P times in 100.
            int randInt = new Random(Guid.NewGuid().GetHashCode()).Next(1, 101);
            bool isChancePercentageMet = randInt <= percentage;
            if (!isChancePercentageMet)
            {
                Logger.Log(Logger.Level.Info, $"Vantage won't launch for Chance percentage not met, percentage:{percentage}, randInt:{randInt}.");
            }
            return isChancePercentageMet;
        }

        /// <summary>
        /// Priority is the gaming flag, then the user profile, then brand and family. The result is
        /// upper-cased by the caller before being matched against the theme lists.
        /// </summary>
        private string GetTheme()
        {
            string theme = "consumer";
            var userProfile = machineInfoAgent.UserProfile;

            if (machineInfoAgent.IsGaming)
            {
                theme = "gaming";
            }
            else if (!string.IsNullOrEmpty(userProfile))
            {
                theme = userProfile;
            }
            else
            {
                theme = GetThemeByBrandInfo();
            }

            return theme;
        }

        /// <summary>
        /// A family matching an SMB pattern wins over brand. Otherwise the Think brand gives
        /// "commercial", and anything else stays "consumer".
        /// </summary>
        private string GetThemeByBrandInfo()
        {
            string theme = "consumer";

            BrandType brand = machineInfoAgent.Brand;
            string family = machineInfoAgent.Family;

            if (IsSmbFamily(family))
            {
                theme = "smb";
            }
            else if (brand == BrandType.Think)
            {
                theme = "commercial";
            }

            return theme;
        }

        private bool IsSmbFamily(string family)
        {
            bool isSmbFamily = false;
            foreach (string smbFamily in SmbFamilyPattern) 
            {
                // Patterns are wildcards over the whole family: "*" stands for any run of
                // characters, and case is ignored.
                Regex regex = new Regex("^" + Regex.Escape(smbFamily).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                if (regex.IsMatch(family))
                {
                    isSmbFamily = true;
                    break;
                }
            }
            return isSmbFamily;
        }

        private bool IsInternetAvailable()
        {
            var networkStatus = internetStatusProvider.IsInternetAvailable();
            if(!networkStatus)
            {
                Logger.Log(Logger.Level.Info, $"Vantage won't be auto launched for internet not available.");
            }
            return networkStatus;
        }

        private bool LaunchVantage()
        {
            bool succeed = false;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    UseShellExecute = true,
                    FileName = VantageProtocol
                };

                Process.Start(info);
                succeed = true;
                // This runs only after Process.Start returns without throwing. If saving throws,
                // succeed is already true, so the call still reports a launch but no version is
                // recorded, and the version gate will not block the next event.
                versionAgent.SaveLastRunVersion(versionAgent.CurrentInstalledVersion);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"LaunchVantage failed, error message: {ex.Message}");
            }

            return succeed;
        }
    }
}
