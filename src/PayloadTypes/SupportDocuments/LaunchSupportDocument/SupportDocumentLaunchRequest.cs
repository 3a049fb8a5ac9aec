using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument
{
    /// <summary>
    /// Asks to open the support document at the given path.
    /// </summary>
    public class SupportDocumentLaunchRequest : Serialization<SupportDocumentLaunchRequest>
    {
        [JsonProperty("path")]
        public string Path
        {
            get;
            set;
        }
    }
}
