/*
 * Base serializable type with a version number stored in JSON under _v.
 */
using Newtonsoft.Json;
using System;

namespace Norvelia.Core.Client
{
    [Serializable]
    public class Object
    {
        [JsonProperty("_v")]
        public int Version { get; set; }
    }
}
