/*
 * Converts objects to and from JSON; reading gives the type's default, not an exception, for null
 * or malformed text.
 */
using Newtonsoft.Json;

namespace Velsatec.Application.Service.Common
{
    public static class JsonResolver
    {
        public static string ToJsonString(object value)
        {
            // Unindented JSON contains no line breaks, so it fits the one-message-per-line socket
            // protocol.
            return JsonConvert.SerializeObject(value, Formatting.None);
        }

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
