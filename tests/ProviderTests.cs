/*
 * Exercises the auto-launch providers against the live registry and, for the version test, an
 * AppState.xml written into a TestHost folder. The tests cover the registry agent's copy from a
 * legacy key, the version provider's choice between registry and AppState, the ad policy reading,
 * and the OOBE quiet-time check. Each test writes its keys, asserts on a freshly built provider,
 * and in a finally block removes the keys through TestHost.DeleteKey, which also deletes parents
 * left empty.
 */
using Microsoft.Win32;
using TalviRio.AutoLaunch.Service;
using Xunit;

namespace TalviRio.Tests
{
    /// <summary>
    /// The real providers of the daily auto-launch, on Mono's registry and a temporary AppState.xml.
    /// </summary>
    public class ProviderTests
    {
        /// <summary>
        /// The agent's key names carry no hive prefix, so the tests add SOFTWARE\ to reach the same
        /// keys under the current-user hive.
        /// </summary>
        private static readonly string AutoLaunchKey = @"SOFTWARE\" + AutoLaunchRegistryAgent.AutoLaunchRegKey;
        private static readonly string LegacyKey = @"SOFTWARE\" + AutoLaunchRegistryAgent.AutoLaunchRegKeyLegacy;

        [Fact]
        public void RegistryAgentCopiesTheLegacyValuesOnce()
        {
            // Clearing the new key first leaves the agent with no values of its own, so the values
            // it returns can only come from the legacy copy.
            TestHost.DeleteKey(Registry.CurrentUser, AutoLaunchKey);
            try
            {
                using (RegistryKey legacy = Registry.CurrentUser.CreateSubKey(LegacyKey))
                {
                    legacy.SetValue("LastRunVersion", "4.20.0.0");
                    legacy.SetValue("Launches", "3");
                }

                var agent = new AutoLaunchRegistryAgent();
                Assert.Equal("4.20.0.0", agent.GetValue("LastRunVersion"));
                Assert.Equal("3", agent.GetValue("Launches"));

                using (RegistryKey legacy = Registry.CurrentUser.CreateSubKey(LegacyKey))
                {
                    legacy.SetValue("LastRunVersion", "4.21.0.0");
                }

                Assert.Equal("4.20.0.0", agent.GetValue("LastRunVersion"));
            }
            finally
            {
                TestHost.DeleteKey(Registry.CurrentUser, AutoLaunchKey);
                TestHost.DeleteKey(Registry.CurrentUser, LegacyKey);
            }
        }

        [Theory]
        [InlineData("4.26.0.0", "4.27.0.0", "4.27.0.0")]
        [InlineData("4.27.0.0", "4.26.0.0", "4.27.0.0")]
        [InlineData(null, "4.26.0.0", "4.26.0.0")]
        [InlineData("4.26.0.0", null, "4.26.0.0")]
        [InlineData("not a version", "4.27.0.0", "")]
        public void LastRunVersionIsTheNewerOfRegistryAndAppState(string registryValue, string appStateValue, string expected)
        {
            using (var host = new TestHost())
            {
                TestHost.DeleteKey(Registry.CurrentUser, AutoLaunchKey);
                try
                {
                    var provider = new VantageVersionProvider();
                    if (registryValue != null)
                    {
                        provider.SaveLastRunVersion(registryValue);
                    }

                    if (appStateValue != null)
                    {
                        host.Write("Packages/E046963F.EvritraCompanion_k1h2ywk1493x8/LocalState/AppState.xml",
                            $"<AppState><LastRunVersion>{appStateValue}</LastRunVersion></AppState>");
                    }

                    Assert.Equal(expected, provider.LastRunVersion);
                }
                finally
                {
                    TestHost.DeleteKey(Registry.CurrentUser, AutoLaunchKey);
                }
            }
        }

        /// <summary>
        /// Only an integer 0 turns the policy off; the string "0" and an absent value both read as
        /// true.
        /// </summary>
        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        [InlineData("0", true)]
        [InlineData(null, true)]
        public void AdPolicyIsOffOnlyForAZeroNumber(object value, bool expected)
        {
            const string policyKey = @"SOFTWARE\Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";
            const string autoLaunchValue = "6D0911B9-08E8-4A54-BEF5-CABD6761AEA8";
            try
            {
                // A null row writes nothing, so that case checks the result when the value is
                // absent.
                if (value != null)
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(policyKey))
                    {
                        key.SetValue(autoLaunchValue, value);
                    }
                }

                Assert.Equal(expected, new EvritraAdPolicyProvider().GetAdPolicyValue(autoLaunchValue));
            }
            finally
            {
                TestHost.DeleteKey(Registry.LocalMachine, policyKey);
            }
        }

        /// <summary>
        /// With a 10-minute interval and 60 quiet minutes, counts 5 and 6 give 50 and 60, within
        /// the period, so quiet; count 7 gives 70, past it. Without QuietPeriodMinutes the reading
        /// is null.
        /// </summary>
        [Theory]
        [InlineData(5, 10, 60, true)]
        [InlineData(6, 10, 60, true)]
        [InlineData(7, 10, 60, false)]
        [InlineData(5, 10, null, null)]
        public void OobeRegistryIsQuietWhileCountTimesIntervalIsWithinTheQuietPeriod(int count, int interval, int? quietMinutes, bool? expected)
        {
            const string oobeKey = @"SOFTWARE\Evritra\OOBE";
            // The key is written in the 32-bit view, and the assertion relies on OobeAgent reading
            // that same view.
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (RegistryKey key = machine.CreateSubKey(oobeKey))
                    {
                        key.SetValue("OobeTimeCount", count);
                        key.SetValue("OobeTimeCountInterval", interval);
                        if (quietMinutes.HasValue)
                        {
                            key.SetValue("QuietPeriodMinutes", quietMinutes.Value);
                        }
                    }

                    Assert.Equal(expected, new OobeAgent().ReadIsQuietTimeRegistry());
                }
                finally
                {
                    // Deleting through the view's base key keeps the pruning of empty parents in
                    // the same 32-bit view.
                    TestHost.DeleteKey(machine, oobeKey);
                }
            }
        }
    }
}
