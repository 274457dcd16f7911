/*
 * Wraps Json.NET. Serialize writes camel-cased names, skips null members, ignores reference loops
 * and can indent its output. Deserialize uses Json.NET defaults, which match names
 * case-insensitively, so camel-cased output reads back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace A1207AndroidApp.Utils
{
    public static class JsonSerializer
    {
        public static String Serialize (Object data, Boolean pretty = false)
        {
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                Formatting = pretty ? Formatting.Indented : Formatting.None,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
        }

        public static T Deserialize<T> (String data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }
    }
}
