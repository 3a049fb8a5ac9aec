/*
 * Wraps the groups listed by Get-SupportDocuments under the JSON key groups; an empty list means
 * neither language folder exists.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
    public class SupportDocumentsResponse : Serialization<SupportDocumentsResponse>
    {
        [JsonProperty("groups")]
        public List<Group> Groups
        {
            get;
            set;
        }
    }
}
