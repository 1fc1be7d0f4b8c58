/*
 * Shared Json.NET settings for both the API payload and the cache file. Property names are written
 * in camel case and null properties are left out, so a null DataVencimento simply does not appear
 * in the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ConnectLicenciamento.Client.Services
{
    internal static class JsonHelper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
