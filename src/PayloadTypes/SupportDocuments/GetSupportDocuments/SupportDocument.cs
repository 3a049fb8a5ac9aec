using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
    /// <summary>
    /// A support document: its name and its full path.
    /// </summary>
    public class SupportDocument : Serialization<SupportDocument>
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("path")]
        public string Path
        {
            get;
            set;
        }
    }
}
