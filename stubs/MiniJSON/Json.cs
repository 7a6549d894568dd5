// Stand-in for the MiniJSON parser the project carries: it reads JSON through Newtonsoft.Json into
// the same shapes (objects as Dictionary<string, object>, arrays as List<object>, whole numbers
// as long, other numbers as double, dates left as text).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MiniJSON_LBF
{
    public static class Json
    {
        public static class Parser
        {
            /// <summary>
            /// Null when the text is not JSON.
            /// </summary>
            public static object Parse(string json)
            {
                try
                {
                    return Shape(JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None }));
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    return null;
                }
            }

            private static object Shape(JToken token)
            {
                switch (token)
                {
                    case JObject obj:
                        return obj.Properties().ToDictionary(p => p.Name, p => Shape(p.Value));
                    case JArray array:
                        return array.Select(Shape).ToList();
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }
}
