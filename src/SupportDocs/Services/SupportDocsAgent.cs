/*
 * Carries out the two support-document jobs, each on a thread-pool task: listing asks a
 * SupportDocumentProvider for the groups, and opening has SecurityChecker judge the path against
 * the provider's DocumentsFolder before starting the document through the Windows shell.
 */
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument;
using TalviRio.SupportDocs.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TalviRio.SupportDocs.Services
{
    public class SupportDocsAgent
    {
        private readonly ISupportDocumentProvider documentProvider = new SupportDocumentProvider();

        public Task<SupportDocumentsResponse> GetSupportDocumentsAsync(SupportDocumentsRequest request)
        {
            return Task.Run(() => new SupportDocumentsResponse
            {
                Groups = documentProvider.GetApplicableDocuments(request.PreferredLanguageCode, request.BackupLanguageCode)
            });
        }

        /// <summary>
        /// Opens the document only when its path is Secure.
        /// </summary>
        public Task<SupportDocumentLaunchResponse> LaunchSupportDocumentAsync(SupportDocumentLaunchRequest request)
        {
            return Task.Run(() =>
            {
                var response = new SupportDocumentLaunchResponse
                {
                    SecurityStatus = SecurityChecker.CheckPath(request.Path, SupportDocumentProvider.DocumentsFolder)
                };
                // NotFound and Unsecure leave IsLaunched at false, its default, and only log the
                // refusal.
                if (response.SecurityStatus == SecurityStatus.Secure)
                {
                    response.IsLaunched = LaunchDocument(request.Path);
                }
                else
                {
                    Logger.Log(Logger.Level.Info, $"Support document won't open for security status {response.SecurityStatus}: {request.Path}");
                }
                return response;
            });
        }

        /// <summary>
        /// Quotes the path so a name with spaces, such as Quick start.pdf, reaches explorer.exe as
        /// one argument; it logs and returns false instead of throwing when the process cannot be
        /// started.
        /// </summary>
        private bool LaunchDocument(string path)
        {
            bool succeed = false;
            try
            {
                // The Windows shell opens the document with its associated program.
                Process.Start("explorer.exe", "\"" + path + "\"");
                // Reached only when Process.Start did not throw; it says nothing of whether the
                // document then opened.
                succeed = true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"LaunchDocument failed, error message: {ex.Message}");
            }

            return succeed;
        }
    }
}
