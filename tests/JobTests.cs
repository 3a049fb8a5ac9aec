/*
 * Calls the three jobs by their real entry points: the daily event through
 * VantageAutoLaunchResponder, and the support-document commands through CommandDispatcher with
 * JSON payloads. Each test writes its input files through a TestHost and reads back from it the
 * launches made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using TalviRio.AutoLaunch;
using TalviRio.AutoLaunch.Service;
using TalviRio.Entry.Dispatcher;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument;
using TalviRio.SupportDocs.Utilities;
using Xunit;

namespace TalviRio.Tests
{
    /// <summary>
    /// The three jobs, called the way the host calls them.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The one launch the daily event is expected to make.
        /// </summary>
        private const string Companion = "evritra-companion:PARAM?launchMode=AutoLaunch";

        [Fact]
        public async Task DailyEventLaunchesTheCompanionOnceForANewVersion()
        {
            using (var host = new TestHost())
            {
                // A Think-brand ThinkPad X1, not gaming, on 10.0.22631: above the new-Windows
                // minimum set below, and a commercial machine by the theme rule, matching
                // TargetedThemes.
                host.Write("device-info.json", "{\"os\":{\"geo\":\"US\",\"locale\":\"en\",\"firstRunDate\":\"2024-05-01T08:00:00+00:00\"," +
                    "\"version\":\"10.0.22631\"},\"bios\":{\"brand\":\"Think\",\"family\":\"ThinkPad X1\",\"mtm\":\"21HM\"},\"isGaming\":false}");
                host.Write("packages.json", "[{\"id\":{\"familyName\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"," +
                    "\"version\":{\"major\":4,\"minor\":30,\"build\":2,\"revision\":0}}}]");
                AddinEnvironment.CloudSettings = new Dictionary<string, string>
                {
                    { "TalviRio.AutoLaunchVantage.IsEnabled", "true" },
                    { "TalviRio.AutoLaunchVantage.NewWindowsMinVersion", "10.0.22000" },
                    { "TalviRio.AutoLaunchVantage.TargetedThemes", "commercial" }
                };
                string autoLaunchKey = @"SOFTWARE\" + AutoLaunchRegistryAgent.AutoLaunchRegKey;
                // Clearing the key first leaves no stored last-run version, so the first event
                // sees a new one.
                TestHost.DeleteKey(Registry.CurrentUser, autoLaunchKey);
                try
                {
                    await VantageAutoLaunchResponder.GetInstance().RespondToDailyEventAsync();
                    Assert.Equal(new[] { Companion }, host.Launches(1));
                    Assert.Equal("4.30.2.0", Registry.CurrentUser.OpenSubKey(autoLaunchKey).GetValue("LastRunVersion"));

                    await VantageAutoLaunchResponder.GetInstance().RespondToDailyEventAsync();
                    Thread.Sleep(1000);
                    Assert.Equal(new[] { Companion }, host.Launches(1));
                }
                finally
                {
                    TestHost.DeleteKey(Registry.CurrentUser, autoLaunchKey);
                }
            }
        }

        /// <summary>
        /// de has its own folder and lists only its group; fr has none, so the en groups come back
        /// in path order.
        /// </summary>
        [Theory]
        [InlineData("de", "en", "Erste Schritte")]
        [InlineData("fr", "en", "Getting started|Warranty")]
        public void GetSupportDocumentsListsThePreferredLanguageElseTheBackup(string preferred, string backup, string expectedGroups)
        {
            using (var host = new TestHost())
            {
                host.Write("Evritra/SupportDocs/en/Warranty/Warranty.pdf", "x");
                host.Write("Evritra/SupportDocs/en/Getting started/Quick start.pdf", "x");
                host.Write("Evritra/SupportDocs/de/Erste Schritte/Schnellstart.pdf", "x");
                var request = new SupportDocumentsRequest { PreferredLanguageCode = preferred, BackupLanguageCode = backup };

                Response response = CommandDispatcher.Dispatch(new Request { Command = "Get-SupportDocuments", Payload = request.ToJson() });

                List<Group> groups = SupportDocumentsResponse.FromJson(response.Payload).Groups;
                Assert.Equal(expectedGroups.Split('|'), groups.Select(group => group.Name));
                // Each document's Path must exist and its Name must equal that path's file name.
                Assert.All(groups.SelectMany(group => group.Documents), document =>
                {
                    Assert.True(File.Exists(document.Path));
                    Assert.Equal(Path.GetFileName(document.Path), document.Name);
                });
            }
        }

        /// <summary>
        /// SupportDocsCopy starts with the folder's name but fails, since the root is compared with
        /// a trailing separator; the .. row resolves through GetFullPath to Other and fails too.
        /// Only the Secure row reaches explorer.exe.
        /// </summary>
        [Theory]
        [InlineData("Evritra/SupportDocs/en/Warranty/Warranty.pdf", true, SecurityStatus.Secure)]
        [InlineData("Other/Warranty.pdf", true, SecurityStatus.Unsecure)]
        [InlineData("Evritra/SupportDocsCopy/Warranty.pdf", true, SecurityStatus.Unsecure)]
        [InlineData("Evritra/SupportDocs/../Other/Warranty.pdf", true, SecurityStatus.Unsecure)]
        [InlineData("Evritra/SupportDocs/en/Warranty/Missing.pdf", false, SecurityStatus.NotFound)]
        public void LaunchSupportDocumentOpensOnlyASecureDocument(string relativePath, bool exists, SecurityStatus expected)
        {
            using (var host = new TestHost())
            {
                // A missing file is only named, never written, so CheckPath answers NotFound at
                // once.
                string path = exists ? host.Write(relativePath, "x") : Path.Combine(host.Folder, relativePath);
                var request = new SupportDocumentLaunchRequest { Path = path };

                Response response = CommandDispatcher.Dispatch(new Request { Command = "Launch-SupportDocument", Payload = request.ToJson() });

                var launch = SupportDocumentLaunchResponse.FromJson(response.Payload);
                Assert.Equal(expected, launch.SecurityStatus);
                Assert.Equal(expected == SecurityStatus.Secure, launch.IsLaunched);
                if (launch.IsLaunched)
                {
                    Assert.Equal(new[] { "explorer.exe " + path }, host.Launches(1));
                }
            }
        }

        /// <summary>
        /// An unknown command fails in Dispatch with ArgumentException; for a blank or empty
        /// payload the test expects ArgumentNullException from the handler.
        /// </summary>
        [Theory]
        [InlineData("Get-Something", "{}", typeof(ArgumentException))]
        [InlineData("Get-SupportDocuments", " ", typeof(ArgumentNullException))]
        [InlineData("Launch-SupportDocument", "", typeof(ArgumentNullException))]
        public void DispatcherRefusesAnUnknownCommandOrAnEmptyPayload(string command, string payload, Type expected)
        {
            Exception refusal = Record.Exception(() => CommandDispatcher.Dispatch(new Request { Command = command, Payload = payload }));

            // GetBaseException strips outer exceptions, such as an AggregateException, so the
            // innermost type is compared.
            Assert.IsType(expected, refusal.GetBaseException());
        }
    }
}
