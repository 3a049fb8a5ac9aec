/*
 * Serializes as JSON with keys name and documents; the provider fills Name from a folder's name
 * and Documents from that folder's files, in path order.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
    /// <summary>
    /// A named group of support documents.
    /// </summary>
    public class Group : Serialization<Group>
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("documents")]
        public List<SupportDocument> Documents
        {
            get;
            set;
        }
    }
}
