using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
    /// <summary>
    /// Asks for the support documents in the preferred language, or in the backup language when
    /// the preferred one has none.
    /// </summary>
    public class SupportDocumentsRequest : Serialization<SupportDocumentsRequest>
    {
        [JsonProperty("preferredLanguageCode")]
        public string PreferredLanguageCode
        {
            get;
            set;
        }

        [JsonProperty("backupLanguageCode")]
        public string BackupLanguageCode
        {
            get;
            set;
        }
    }
}
