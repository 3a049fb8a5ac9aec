/*
 * Serializable reply saying whether a quiet period is active, read from the JSON field
 * "isQuietPeriod".
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace TalviRio.Model
{
    public class QuietPeriodResponse : Serialization<QuietPeriodResponse>
    {
        [JsonProperty("isQuietPeriod")]
        public bool IsQuietPeriod
        {
            get;
            set;
        }
    }
}
