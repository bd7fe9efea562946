/*
 * Named parameters read from JSON: DBParam holds the required name, and DBParamString and
 * DBParamNumber each add a required value, typed as a string or a decimal.
 */
using Newtonsoft.Json;

namespace PingMonitor
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DBParam
    {
        [JsonProperty(Required = Required.Always)]
        public string ParamName { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DBParamString : DBParam
    {
        [JsonProperty(Required = Required.Always)]
        public string ParamValue { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DBParamNumber : DBParam
    {
        [JsonProperty(Required = Required.Always)]
        public decimal ParamValue { get; set; }
    }
}
