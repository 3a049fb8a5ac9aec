/*
 * A lazily created singleton that, on each daily event, builds fresh providers, waits for machine
 * info to load, and runs one auto-launch decision. Dependencies are created anew on every call, so
 * nothing carries over between events apart from what the providers persist. Machine info is
 * awaited before the agent is built because the agent reads its properties directly. The launch
 * result is discarded.
 */
using TalviRio.AutoLaunch.Service;
using System;
using System.Threading.Tasks;

namespace TalviRio.AutoLaunch
{
    public class VantageAutoLaunchResponder
    {
        /// <summary>
        /// Lazy's default mode runs the factory once even under concurrent first calls.
        /// </summary>
        private static Lazy<VantageAutoLaunchResponder> instance = new Lazy<VantageAutoLaunchResponder>(() => new VantageAutoLaunchResponder());
         
        private VantageAutoLaunchResponder()
        {       
        }

        public static VantageAutoLaunchResponder GetInstance()
        {
            return instance.Value;
        }

        public async Task RespondToDailyEventAsync()
        {
            IAutoLaunchSettingsProvider settingProvider = new AutoLaunchSettingsProvider();
            IInternetStatusProvider internetStatusProvider = new InternetStatusProvider();
            IVersionProvider versionAgent = new VantageVersionProvider();
            MachineRelatedInfoAgent machineInfoProvider = new MachineRelatedInfoAgent();
            await machineInfoProvider.InitializeMachineInfo();
            IAdPolicyProvider evritraAdPolicyProvider = new EvritraAdPolicyProvider();
            IOobeAgent oobeAgent = new OobeAgent();
            VantageAutoLaunchAgent autoLaunchVantageAgent = new VantageAutoLaunchAgent(
                machineInfoProvider, versionAgent, internetStatusProvider, settingProvider, oobeAgent, evritraAdPolicyProvider);
            await autoLaunchVantageAgent.AutoLaunchVantage();
        }
    }
}
