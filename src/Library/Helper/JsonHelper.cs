/*
 * Deserializes JSON text into the requested type with Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace Library.Helper
{
    public static class JsonHelper
    {
        public static T ParseString<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
