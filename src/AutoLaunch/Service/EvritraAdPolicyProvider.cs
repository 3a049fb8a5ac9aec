/*
 * Reads one machine-wide policy value under HKLM and turns it into an allow flag that defaults to
 * true. Only a value that is stored as the integer 0 disables the feature.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;

namespace TalviRio.AutoLaunch.Service
{
    public class EvritraAdPolicyProvider : IAdPolicyProvider
    {
        private readonly string ADRegistryRoot = @"Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";

        public bool GetAdPolicyValue(string adKey)
        {
            bool result = true;
            try
            {
                object adValue = null;
                using(RegistryKey key = GetRegistry())
                {
                    adValue = key.GetValue(adKey);
                }
                // A non-integer value makes the unboxing cast throw. That exception is caught, so
                // the result stays true.
                if (adValue != null && (int)adValue == 0)
                {
                    result = false;
                }
            }
            catch(Exception ex)
            {
                Logger.Warn($"EvritraAdPolicyProvider.GetAdPolicyValue exception: {ex.Message}");
            }

            return result;
        }

        private RegistryKey GetRegistry()
        {
            // Opened read-only. When the policy key is absent this returns null, key.GetValue then
            // throws NullReferenceException, and the caller catches it, so a missing key means
            // allowed.
            using (var localRoot = Registry.LocalMachine.OpenSubKey("SOFTWARE", false))
            {
                return localRoot.OpenSubKey(ADRegistryRoot, false);
            }
        }
    }
}
