/*
 * Contract returning support document groups for a preferred language code, with a second language
 * code as backup.
 */
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using System.Collections.Generic;

namespace TalviRio.SupportDocs.Services
{
    public interface ISupportDocumentProvider
    {
        List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode);
    }
}
