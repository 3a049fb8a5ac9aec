// Stand-in for the host SDK's JSON base class, on Newtonsoft.Json.
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    public abstract class Serialization<T>
    {
        // Date-like strings stay strings, as the contracts declare them.
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static T FromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
