/*
 * Keeps auto-launch values as strings under a per-user registry key, opening the key or creating
 * it on every read and write. Whenever the new key is missing, it is created and every value under
 * the older key path is copied into it. Once the new key exists, the older path is never read
 * again. Each public call disposes the key it was handed.
 */
using Microsoft.Win32;
using System;

namespace TalviRio.AutoLaunch.Service
{
    public class AutoLaunchRegistryAgent : IRegistryAgent
    {
        public static readonly string AutoLaunchRegKey = "Evritra\\VantageService\\AddinData\\TalviRio\\AutoLaunch";
        public static readonly string AutoLaunchRegKeyLegacy = @"Evritra\ImController\PluginData\EvritraCompanionAppPlugin\AutoLaunch";

        /// <summary>
        /// Returns an open, writable subkey that the caller must dispose. The SOFTWARE root is
        /// disposed here, but the returned subkey stays open. Copied values go through
        /// SetValue(name, object), so their registry kind is inferred from their .NET type: an int
        /// becomes a DWORD. GetValue can therefore return non-string objects for carried-over
        /// names.
        /// </summary>
        private RegistryKey GetRegistry()
        {
            using (var userRoot = Registry.CurrentUser.OpenSubKey("SOFTWARE", true))
            {
                var subkey = userRoot.OpenSubKey(AutoLaunchRegKey, true);
                if (subkey == null)
                {
                    subkey = userRoot.CreateSubKey(AutoLaunchRegKey);
                    using (var legacyKey = userRoot.OpenSubKey(AutoLaunchRegKeyLegacy, true))
                    {
                        if (legacyKey != null)
                        {
                            foreach(var name in legacyKey.GetValueNames()) 
                            {
                                subkey.SetValue(name, legacyKey.GetValue(name));
                            }
                        }
                    }
                }
                return subkey;
            }
        }

        public object GetValue(string name)
        {
            object value = null;
            using (RegistryKey key = GetRegistry())
            {
                value = key.GetValue(name);
            }

            return value;
        }
        public void SetValue(string name, string value)
        {
            using (RegistryKey key = GetRegistry())
            {
                // Writes always use the string kind, so values written here come back from
                // GetValue as strings.
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }
    }
}
