using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlriLin.Tools
{
    /// <summary>
    /// JSON text to and from plain values: objects come back as IDictionary&lt;string, object&gt;, arrays as
    /// List&lt;object&gt;, whole numbers as long and other numbers as double; text that is no JSON gives null.
    /// </summary>
    public static class MiniJson
    {
        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);

        public static object Deserialize(string json)
        {
            try
            {
                return Plain(JToken.Parse(json));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static object Plain(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JArray a:
                    return a.Select(Plain).ToList();
                case JValue v when v.Type == JTokenType.Integer:
                    return Convert.ToInt64(v.Value);
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
