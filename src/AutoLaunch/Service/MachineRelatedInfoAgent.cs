/*
 * Provides machine facts from two sources: a device-info snapshot fetched over RPC and
 * current-user registry values. InitializeMachineInfo must run first; it fills a static snapshot
 * shared by every instance, and until then each snapshot-backed property logs an error and returns
 * a default (empty string, BrandType.None, false or DateTimeOffset.MinValue). UserProfile does not
 * use the snapshot and reads the registry on every access. Failures are logged and turned into
 * defaults rather than thrown.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Evritra.Vantage;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.DeviceInfo.Contract;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace TalviRio.AutoLaunch.Service
{
    public class MachineRelatedInfoAgent : IMachineInfoProvider
    {
        private static readonly object Mlock = new object();
        private static readonly object Alock = new object();
        /// <summary>
        /// Shared by all instances and written once under Mlock; stays null if the RPC fetch
        /// failed, so a later InitializeMachineInfo call can retry.
        /// </summary>
        private static MachineInfo machineInfo;

        /// <summary>
        /// Relative to HKEY_CURRENT_USER; fallback location for the UserProfile value when no
        /// segment is found.
        /// </summary>
        string EvritraRegistryPath = @"Software\Evritra";
        string UserProfileRegistryKey = "UserProfile";

        /// <summary>
        /// Opened under HKEY_CURRENT_USER with the default view, so the Wow6432Node part is read as
        /// a literal sub key path.
        /// </summary>
        string VantageServicePath = @"Software\Wow6432Node\Evritra\VantageService";
        string SegmentValueName = "Segment";

        public string CountryCode
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get CountryCode value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Os.Geo;
            }
        }

        public string Locale
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get Locale value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Os.Locale;
            }
        }

        public BrandType Brand
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get Brand value failed for Machine Info has not been initialized.");
                    return BrandType.None;
                }

                BrandType brandValue = BrandType.None;
                // Case-insensitive parse, e.g. "think" gives Think; a numeric string such as "3"
                // also parses, to Think. On failure TryParse leaves brandValue at its default,
                // BrandType.None.
                if (!Enum.TryParse<BrandType>(machineInfo.Bios.Brand, true, out brandValue))
                {
                    Logger.Log(Logger.Level.Error, "Get Brand value failed for parse bios.brand failed." + machineInfo.Bios.Brand);
                }

                return brandValue;
            }
        }

        public string Family
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get family value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Bios.Family;
            }
        }

        public string Mtm
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get Mtm value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Bios.Mtm;
            }
        }

        public DateTimeOffset FirstRunDate
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get FirstRunDate value failed for Machine Info has not been initialized.");
                    return DateTimeOffset.MinValue;
                }

                DateTimeOffset firstRunDateTime = DateTimeOffset.MinValue;
                // On a parse failure TryParse sets firstRunDateTime to its default, which equals
                // DateTimeOffset.MinValue, so callers see the same value as in the uninitialized
                // case.
                if (!DateTimeOffset.TryParse(machineInfo.Os.FirstRunDate, out firstRunDateTime))
                {
                    Logger.Log(Logger.Level.Error, "Get FirstRunDate value failed for parse DateTimeOffset." + machineInfo.Os.FirstRunDate);
                }

                return firstRunDateTime;
            }
        }

        public string OsVersion
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get OsVersion value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Os.Version;
            }
        }

        /// <summary>
        /// Evaluated on every read and independent of InitializeMachineInfo, so it works before the
        /// snapshot exists.
        /// </summary>
        public string UserProfile =>
             GetUserProfile();

        public bool IsGaming
        {
            get
            {
                if (machineInfo == null)
                {
                    Logger.Log(Logger.Level.Error, "Get IsGaming value failed for Machine Info has not been initialized.");
                    return false;
                }

                return machineInfo.IsGaming;
            }
        }

        /// <summary>
        /// Prefers the Segment value from GetSegment and falls back to the UserProfile value under
        /// Software\Evritra only when that is null or empty. Returns null when neither value
        /// exists; if an exception is thrown, whatever was read so far is returned (string.Empty if
        /// GetSegment itself threw).
        /// </summary>
        private string GetUserProfile()
        {
            string capiSegment = string.Empty;
            try
            {
                capiSegment = this.GetSegment();
                if (string.IsNullOrEmpty(capiSegment))
                {
                    using (RegistryKey currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                    {
                        using (RegistryKey evritraKey = currentUserKey.OpenSubKey(EvritraRegistryPath))
                        {
                            capiSegment = evritraKey?.GetValue(UserProfileRegistryKey)?.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "MachineRelatedInfoAgent.GetUserProfile failed for exception, error message: " + ex.Message);
            }

            return capiSegment;
        }

        private string GetSegment()
        {
            string segment;
            using (var currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                // Opened read-only and closed explicitly; a missing key yields null through the
                // null-conditional calls rather than an exception.
                var vantageServiceKey = currentUserKey.OpenSubKey(VantageServicePath);
                segment = vantageServiceKey?.GetValue(SegmentValueName)?.ToString();
                vantageServiceKey?.Close();
            }

            return segment;
        }

        /// <summary>
        /// The method has no await, so the RPC call runs synchronously on the caller's thread. The
        /// fetch happens outside the lock, so concurrent first callers may each query the service;
        /// the second null check under Mlock keeps the first stored result and discards the others.
        /// </summary>
        public async Task InitializeMachineInfo()
        {
            if (machineInfo == null)
            {
                MachineInfo infoGot = this.GetMachineInfo();
                lock (Mlock)
                {
                    if (machineInfo == null)
                    {
                        machineInfo = infoGot;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the UI culture to a short language code: zh-CN gives zh-hans, zh-TW and zh-HK give
        /// zh-hant, pt-BR stays pt-br, other zh-* names stay whole, and anything else keeps its
        /// part before the first hyphen, e.g. en-US gives en. An empty culture name gives an empty
        /// string.
        /// </summary>
        private string GetMachineCurrentLanguage()
        {
            string customizedLang = "";
            string currCultureName = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
            if (!string.IsNullOrWhiteSpace(currCultureName))
            {
                switch (currCultureName)
                {
                    case "zh-cn":
                        customizedLang = "zh-hans";
                        break;
                    case "zh-tw":
                    case "zh-hk":
                        customizedLang = "zh-hant";
                        break;
                    case "pt-br":
                        customizedLang = "pt-br";
                        break;
                    default:
                        if (currCultureName.StartsWith("zh-", StringComparison.OrdinalIgnoreCase))
                        {
                            customizedLang = currCultureName;
                        }
                        else
                        {
                            // Split always returns at least one element, so the first segment is
                            // always taken; a name without a hyphen is kept whole.
                            var cultureNames = currCultureName.Split('-');
                            if (cultureNames != null && cultureNames.Length >= 1)
                            {
                                customizedLang = cultureNames[0] ?? currCultureName;
                            }
                            // Replace acts on each occurrence of "no" in the code, so "no" from no
                            // or no-NO becomes "nb".
                            customizedLang = customizedLang.Replace("no", "nb");
                        }
                        break;
                }
            }

            return customizedLang;
        }

        /// <summary>
        /// Looks up the user's nation geo ID and default LCID, then has GetGeoInfo write into a
        /// 100-character buffer and returns the text trimmed; if nothing is written the result is
        /// an empty string.
        /// </summary>
        private string GetMachineCurrentLocation()
        {
            int geoId = Utilities.Kernel32Native.GetUserGeoID(Utilities.GeoClass.Nation);
            int lcId = Utilities.Kernel32Native.GetUserDefaultLCID();

            var str = new StringBuilder(100);
            Utilities.Kernel32Native.GetGeoInfo(geoId, 4, str, str.Capacity, lcId);
            return str.ToString().Trim();
        }

        /// <summary>
        /// Sends a Get-DeviceInfo request with no payload to the DeviceInfo contract, logs the raw
        /// reply, then parses the response envelope and its payload into MachineInfo. Any
        /// exception, from the RPC call or either parse, is logged and yields null.
        /// </summary>
        private MachineInfo GetMachineInfo()
        {
            MachineInfo machineInfo = null;

            try
            {
                var client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

                var request = new Request
                {
                    Contract = "VantageService.DeviceInfo",
                    Command = "Get-DeviceInfo",
                    Payload = null
                };
                var response = client.MakeRequest(request.ToJson());
                Logger.Log(Logger.Level.Info, $"VantageService.DeviceInfo Get-DeviceInfo response: {response}");

                var result = Response.FromJson(response);
                machineInfo = MachineInfo.FromJson(result.Payload);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"VantageService.DeviceInfo Get-DeviceInfo exception: {ex.Message}");
            }

            return machineInfo;
        }
    }

}
