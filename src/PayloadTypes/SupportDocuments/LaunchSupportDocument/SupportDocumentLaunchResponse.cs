using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;
using TalviRio.SupportDocs.Utilities;

namespace TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument
{
    /// <summary>
    /// The security status found for the path, and whether the document was opened.
    /// </summary>
    public class SupportDocumentLaunchResponse : Serialization<SupportDocumentLaunchResponse>
    {
        [JsonProperty("securityStatus")]
        public SecurityStatus SecurityStatus
        {
            get;
            set;
        }

        [JsonProperty("isLaunched")]
        public bool IsLaunched
        {
            get;
            set;
        }
    }
}
