/*
 * Deserializes JSON into a type. When the text is null or malformed, it returns the type's default
 * (null for classes) instead of throwing.
 */
using Newtonsoft.Json;

namespace Lychee.API
{
    public static class JsonResolver
    {
        public static T ToObject<T>(string json)
        {
            if (json == null)
                return default(T);

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }
}
