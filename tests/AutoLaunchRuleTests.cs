/*
 * Each test changes one fact or setting on FakeProviders, which serves as all six providers of a
 * fresh VantageAutoLaunchAgent, and checks whether AutoLaunchVantage decides to launch. xUnit
 * builds a new instance for every row, so fakes never carry over, and disposes the TestHost after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviRio.AutoLaunch;
using TalviRio.AutoLaunch.Service;
using Xunit;

namespace TalviRio.Tests
{
    /// <summary>
    /// The rules of the daily auto-launch, through VantageAutoLaunchAgent with fake providers.
    /// </summary>
    public class AutoLaunchRuleTests : IDisposable
    {
        private readonly TestHost host = new TestHost();
        private readonly FakeProviders fakes = new FakeProviders();

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// With NewWindowsMinVersion 10.0.22000, 10.0.19045 launches without any quiet-time lookup,
        /// while 10.0.22000 and later are checked. A non-null service answer decides alone (true
        /// blocks, false launches); otherwise the registry answer decides; with both null the
        /// first-run date does, so 10 minutes ago blocks while 120 minutes or no date launches.
        /// </summary>
        [Theory]
        [InlineData("10.0.19045", true, true, 10, true, 0)]
        [InlineData("10.0.22000", true, false, -1, false, 1)]
        [InlineData("10.0.22631", false, true, 10, true, 1)]
        [InlineData("10.0.22631", null, true, -1, false, 2)]
        [InlineData("10.0.22631", null, false, 10, true, 2)]
        [InlineData("10.0.22631", null, null, 10, false, 2)]
        [InlineData("10.0.22631", null, null, 120, true, 2)]
        [InlineData("10.0.22631", null, null, -1, true, 2)]
        public void NewWindowsWaitsOutTheQuietHourAskingServiceThenRegistryThenFirstRunDate(
            string osVersion, bool? service, bool? registry, int firstRunMinutesAgo, bool launches, int lookups)
        {
            fakes.Settings[AutoLaunchSettingsEnum.NewWindowsMinVersion] = "10.0.22000";
            fakes.OsVersion = osVersion;
            fakes.QuietTimeFromService = service;
            fakes.QuietTimeFromRegistry = registry;
            // -1 means no first-run date, given as DateTimeOffset.MinValue like the fake's
            // default.
            fakes.FirstRunDate = firstRunMinutesAgo < 0 ? DateTimeOffset.MinValue : DateTimeOffset.Now.AddMinutes(-firstRunMinutesAgo);

            fakes.AssertLaunch(launches);
            Assert.Equal(lookups, fakes.OobeLookups);
        }

        [Theory]
        [InlineData("4.26.1.0", "4.26.0.0", null, true)]
        [InlineData("4.26.1.0", "4.26.1.0", null, false)]
        [InlineData("4.26.1.0", "4.26.1", null, false)]
        [InlineData("4.26.1.0", "", null, true)]
        [InlineData("4.26.1.0", "not a version", null, false)]
        [InlineData("4.25.0.0", "", null, false)]
        [InlineData("", "", null, false)]
        [InlineData("4.26.1.0", "4.26.1.0", "0", true)]
        [InlineData("4.26.1.0", "4.26.1.0", "-1,1", true)]
        [InlineData("4.26.1.0", "4.26.1.0", "1,-1", true)]
        [InlineData("4.26.1.0", "4.26.1.0", "-3,-2", false)]
        [InlineData("4.25.0.0", "", "0", false)]
        public void LaunchesForANewerSupportedVersionOrOnASpecialDay(string current, string lastRun, string specialDayOffsets, bool launches)
        {
            fakes.CurrentInstalledVersion = current;
            fakes.LastRunVersion = lastRun;
            if (specialDayOffsets != null)
            {
                // Offsets such as "-1,1" become yesterday's and tomorrow's dates in yyyy-MM-dd
                // form, comma-joined.
                fakes.Settings[AutoLaunchSettingsEnum.SpecialDaysToShow] = string.Join(",",
                    specialDayOffsets.Split(',').Select(offset => DateTime.Today.AddDays(int.Parse(offset)).ToString("yyyy-MM-dd")));
            }

            fakes.AssertLaunch(launches);
        }

        [Theory]
        [InlineData("0", 100, 0, 0)]
        [InlineData("100", 100, 100, 100)]
        [InlineData("99", 1000, 900, 999)]
        public void ChancePercentagePassesThatManyTimesInAHundred(string percentage, int tries, int fewest, int most)
        {
            fakes.Settings[AutoLaunchSettingsEnum.ChancePercentage] = percentage;

            int launches = Enumerable.Range(0, tries).Count(_ => fakes.Launch());

            Assert.InRange(launches, fewest, most);
        }

        /// <summary>
        /// The fakes report country US and locale en; matching ignores case, so excluding "us"
        /// refuses and targeting "FR,EN" launches. The default IdeaPad machine has theme consumer,
        /// which "CONSUMER" excludes.
        /// </summary>
        [Theory]
        [InlineData(AutoLaunchSettingsEnum.TargetedCountries, "CA,US", true)]
        [InlineData(AutoLaunchSettingsEnum.TargetedCountries, "DE,FR", false)]
        [InlineData(AutoLaunchSettingsEnum.ExcludedCountries, "us", false)]
        [InlineData(AutoLaunchSettingsEnum.TargetedLanguages, "FR,EN", true)]
        [InlineData(AutoLaunchSettingsEnum.ExcludedLanguages, "EN", false)]
        [InlineData(AutoLaunchSettingsEnum.ExcludedThemes, "CONSUMER", false)]
        public void LaunchesOnlyForTargetedAndNotExcludedCountryLanguageAndTheme(AutoLaunchSettingsEnum setting, string value, bool launches)
        {
            fakes.Settings[setting] = value;

            fakes.AssertLaunch(launches);
        }

        /// <summary>
        /// Each row targets only the theme it names, so the launch proves the agent derived it.
        /// Gaming beats a smb profile, a profile beats hardware, and an empty profile counts as
        /// none; then an E14 family gives smb, other Think-brand families give commercial, and the
        /// Idea brand gives consumer.
        /// </summary>
        [Theory]
        [InlineData(true, "smb", "ThinkPad E14 Gen 5", BrandType.Think, "gaming")]
        [InlineData(false, "smb", "IdeaPad 5", BrandType.Idea, "smb")]
        [InlineData(false, "", "ThinkPad E14 Gen 5", BrandType.Think, "smb")]
        [InlineData(false, null, "evritra Yoga 7", BrandType.Think, "commercial")]
        [InlineData(false, null, "ThinkPad X1 Carbon", BrandType.Think, "commercial")]
        [InlineData(false, null, "IdeaPad 5", BrandType.Idea, "consumer")]
        public void ThemeIsGamingThenUserProfileThenSmbFamilyThenThinkBrand(bool isGaming, string userProfile, string family, BrandType brand, string theme)
        {
            fakes.IsGaming = isGaming;
            fakes.UserProfile = userProfile;
            fakes.Family = family;
            fakes.Brand = brand;
            fakes.Settings[AutoLaunchSettingsEnum.TargetedThemes] = theme;

            fakes.AssertLaunch(true);
        }

        /// <summary>
        /// "TRUE" launches, so the enabled flag ignores case; false, a null setting, no internet or
        /// a false AD policy value each refuse.
        /// </summary>
        [Theory]
        [InlineData("TRUE", true, true, true)]
        [InlineData("false", true, true, false)]
        [InlineData(null, true, true, false)]
        [InlineData("true", false, true, false)]
        [InlineData("true", true, false, false)]
        public void LaunchesOnlyWhenEnabledOnlineAndAllowedByAdPolicy(string enabled, bool online, bool adPolicy, bool launches)
        {
            fakes.Settings[AutoLaunchSettingsEnum.AutoLaunchEnabled] = enabled;
            fakes.InternetAvailable = online;
            fakes.AdPolicy = adPolicy;

            fakes.AssertLaunch(launches);
        }

        /// <summary>
        /// The six providers that the agent asks, answering as each test sets them.
        /// </summary>
        private sealed class FakeProviders : IMachineInfoProvider, IVersionProvider, IInternetStatusProvider,
            IAutoLaunchSettingsProvider, IOobeAgent, IAdPolicyProvider
        {
            /// <summary>
            /// Only AutoLaunchEnabled is present by default; any other setting, or one assigned
            /// null, reads as null through GetSetting.
            /// </summary>
            public Dictionary<AutoLaunchSettingsEnum, string> Settings { get; } =
                new Dictionary<AutoLaunchSettingsEnum, string> { { AutoLaunchSettingsEnum.AutoLaunchEnabled, "true" } };

            /// <summary>
            /// The defaults, a US consumer IdeaPad on 10.0.19045 with an installed version newer
            /// than the last-run one, are what the launching rows build on.
            /// </summary>
            public string CountryCode { get; set; } = "US";
            public string Locale { get; set; } = "en";
            public string UserProfile { get; set; }
            public BrandType Brand { get; set; } = BrandType.Idea;
            public string Family { get; set; } = "IdeaPad 5";
            public bool IsGaming { get; set; }
            public string Mtm { get; set; } = "82SF";
            public DateTimeOffset FirstRunDate { get; set; } = DateTimeOffset.MinValue;
            public string OsVersion { get; set; } = "10.0.19045";
            public string CurrentInstalledVersion { get; set; } = "4.26.1.0";
            public string LastRunVersion { get; set; } = "4.26.0.0";
            public bool InternetAvailable { get; set; } = true;
            public bool? QuietTimeFromService { get; set; }
            public bool? QuietTimeFromRegistry { get; set; }
            public bool AdPolicy { get; set; } = true;
            /// <summary>
            /// Counts service and registry quiet-time calls together.
            /// </summary>
            public int OobeLookups { get; private set; }
            public List<string> SavedVersions { get; } = new List<string>();

            public void SaveLastRunVersion(string version) => SavedVersions.Add(version);
            public bool IsInternetAvailable() => InternetAvailable;
            public string GetSetting(AutoLaunchSettingsEnum settingKey) => Settings.TryGetValue(settingKey, out string value) ? value : null;
            public bool GetAdPolicyValue(string adKey) => AdPolicy;

            public bool? RequestIsQuietTime()
            {
                OobeLookups++;
                return QuietTimeFromService;
            }

            public bool? ReadIsQuietTimeRegistry()
            {
                OobeLookups++;
                return QuietTimeFromRegistry;
            }

            public bool Launch()
            {
                // Blocking on Result wraps any exception from the agent in an AggregateException.
                return new VantageAutoLaunchAgent(this, this, this, this, this, this).AutoLaunchVantage().Result;
            }

            /// <summary>
            /// A launch returns true and stores the installed version as the last-run version.
            /// </summary>
            public void AssertLaunch(bool expected)
            {
                Assert.Equal(expected, Launch());
                // The exact compare also fails if a version is saved twice or saved on a refusal.
                Assert.Equal(expected ? new[] { CurrentInstalledVersion } : new string[0], SavedVersions);
            }
        }
    }
}
