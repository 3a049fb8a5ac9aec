/*
 * Lists documents from a folder tree under the user's local application data; DocumentsFolder is
 * also the root that the launch check requires a path to lie in.
 */
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalviRio.SupportDocs.Services
{
    /// <summary>
    /// Reads the support documents from the local documents folder, laid out as
    /// language code, then group, then the group's files.
    /// </summary>
    public class SupportDocumentProvider : ISupportDocumentProvider
    {
        public static string DocumentsFolder
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "SupportDocs");
            }
        }

        public List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode)
        {
            // Path.Combine throws on a null code; an empty one gives DocumentsFolder itself.
            string languageFolder = Path.Combine(DocumentsFolder, preferredLanguageCode);
            if (!Directory.Exists(languageFolder))
            {
                languageFolder = Path.Combine(DocumentsFolder, backupLanguageCode);
            }

            // When the backup folder is missing too, the result is an empty list, not an error.
            if (!Directory.Exists(languageFolder))
            {
                return new List<Group>();
            }

            // Only direct subfolders and their direct files count, each ordered by full path;
            // en/Warranty/Warranty.pdf gives group Warranty holding a document named Warranty.pdf.
            return Directory.GetDirectories(languageFolder).OrderBy(folder => folder).Select(folder => new Group
            {
                Name = Path.GetFileName(folder),
                Documents = Directory.GetFiles(folder).OrderBy(file => file)
                    .Select(file => new SupportDocument { Name = Path.GetFileName(file), Path = file }).ToList()
            }).ToList();
        }
    }
}
