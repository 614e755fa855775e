using System;
using Newtonsoft.Json.Linq;

namespace Core
{
    /// <summary>
    /// Time stamps in epoch milliseconds, and the decoding of JSON template commands.
    /// </summary>
    public static class Helper
    {
        public static Int64 GetEpochTimeMsec()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static double GetEpochTimeMsecAsDouble()
        {
            return GetEpochTimeMsec();
        }

        /// <summary>
        /// The value of a template command as Json.NET left it, {"metrics":[{name, datatype,
        /// value}, ...]}, becomes a SparkplugTemplate holding those metrics.
        /// </summary>
        public static Types.SparkplugTemplate JSON_decodeToTemplate(object value)
        {
            return JToken.FromObject(value).ToObject<Types.SparkplugTemplate>();
        }
    }
}
