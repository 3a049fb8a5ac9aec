/*
 * Supplies the installed and last run versions of the package named by VantagePackageName. The
 * installed version comes from the package manager for the current user; the last run version is
 * merged from a registry value and the LastRunVersion element of AppState.xml in the package's
 * LocalState folder, taking the higher. Saving writes only the registry value. Errors are logged
 * and replaced by fallbacks rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Windows.Management.Deployment;
using Evritra.Modern.Utilities.Services.SystemContext.Shared;
using System.IO;
using TalviRio.AutoLaunch.Model;
using Evritra.VantageService.Utilities.LogUtil;

namespace TalviRio.AutoLaunch.Service
{
    public class VantageVersionProvider : IVersionProvider
    {
        /// <summary>
        /// Files larger than this many bytes are not read and count as having no app state.
        /// </summary>
        private static readonly long AppStateFileSizeByteLimit = 1000;
        private static readonly string VantagePackageName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public static readonly string LastRunVersionRegName = "LastRunVersion";

        /// <summary>
        /// Defaults to the package's LocalState\AppState.xml under the local application data
        /// folder; the setter can replace it.
        /// </summary>
        public string AppStatePath { get; set; } = VantageAppStatePath;

        public IRegistryAgent VersionRegistryAgent { get; set; } = new AutoLaunchRegistryAgent();

        public string CurrentInstalledVersion
        {
            get
            {
                return GetCurrentInstalledVersion();
            }
        }

        public string LastRunVersion
        {
            get
            {
                return GetLastRunVersion();
            }
        }

        /// <summary>
        /// Finds packages by family name for the current user's SID, takes the first whose family
        /// name matches case-insensitively and formats its four-part version, e.g. 4.27.32.0.
        /// Returns an empty string when nothing matches or the lookup throws.
        /// </summary>
        private string GetCurrentInstalledVersion()
        {
            string installedVersion = string.Empty;
            try
            {
                var packageManager = new PackageManager();
                IEnumerable<Windows.ApplicationModel.Package> packages = packageManager.FindPackagesForUser(UserInformationProvider.Instance.GetUserInformation().SID, VantagePackageName);

                if (packages != null)
                {
                    foreach (var package in packages)
                    {
                        if (VantagePackageName.ToLowerInvariant().CompareTo(package.Id.FamilyName.ToLowerInvariant()) == 0)
                        {
                            installedVersion = new Version(package.Id.Version.Major, package.Id.Version.Minor, package.Id.Version.Build, package.Id.Version.Revision).ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetCurrentInstalledVersion failed with exception: " + ex.Message);
            }

            return installedVersion;
        }

        private string GetLastRunVersion()
        {
            string lastRunVersion = string.Empty;
            try
            {
                var regValue = VersionRegistryAgent.GetValue(LastRunVersionRegName);
                if (regValue != null)
                {
                    lastRunVersion = regValue.ToString();
                }

                // GetAppState never returns null, but its LastRunVersion is null when the file is
                // missing, too large or lacks that element.
                var appStateValue = this.GetAppState(AppStatePath).LastRunVersion;

                if (string.IsNullOrEmpty(lastRunVersion)
                    || (!string.IsNullOrEmpty(appStateValue) && new Version(appStateValue) > new Version(lastRunVersion)))
                {
                    lastRunVersion = appStateValue;
                }
            }
            catch (Exception ex)
            {
                // A version string that Version cannot parse, such as one with a single component,
                // lands here and the installed version is used instead.
                lastRunVersion = CurrentInstalledVersion;
                Logger.Log(Logger.Level.Error, "VantageVersionProvider - GetLastRunVersion failed, error message:" + ex.Message + ".");
            }

            return lastRunVersion;
        }

        /// <summary>
        /// Only the registry is written, so a higher value already in AppState.xml keeps winning in
        /// GetLastRunVersion.
        /// </summary>
        public void SaveLastRunVersion(string version)
        {
            try
            {
                VersionRegistryAgent.SetValue(LastRunVersionRegName, version);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "VantageVersionProvider - SaveLastRunVersion failed, error message:" + ex.Message + ".");
            }
        }


        /// <summary>
        /// Deserializes AppState with XmlSerializer, which maps the root AppState element and its
        /// LastRunVersion child by class and property names; the DataContract attributes play no
        /// part here. DTD processing is prohibited and no resolver is set. Returns an empty
        /// AppState when the file is absent, over the size limit or unreadable.
        /// </summary>
        private AppState GetAppState(string vantageAppStatePath)
        {
            AppState appState = new AppState();
            try
            {
                FileInfo fileInfo = new FileInfo(vantageAppStatePath);
                if (fileInfo.Exists && fileInfo.Length <= AppStateFileSizeByteLimit)
                {
                    string appStateContent = File.ReadAllText(vantageAppStatePath);
                    var settings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null,
                        CheckCharacters = false,
                        IgnoreWhitespace = true
                    };

                    using (var stringReader = new StringReader(appStateContent))
                    {
                        using (var reader = XmlReader.Create(stringReader, settings))
                        {
                            var xmlSerializer = new XmlSerializer(typeof(AppState));
                            appState = (AppState)xmlSerializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "VantageVersionProvider.GetAppState failed with " + ex.Message);
            }

            return appState;
        }

        private static string VantageAppStatePath
        {
            get
            {
                return Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData),
                    "Packages\\" +
                    VantagePackageName +
                    "\\LocalState\\AppState.xml");
            }
        }

        public static long AppStateFileSizeByteLimit1 => AppStateFileSizeByteLimit;
    }
}
