using System;
using System.Collections.Generic;
using Sparkplug.Protobuf;

namespace Types
{
    public class SparkplugTemplateList
    {
        public List<SparkPlugMetricClass> metrics;
        public SparkplugTemplateList()
        {
            this.metrics = new List<SparkPlugMetricClass>();
        }
        /// <summary>
        /// Stores the given list by reference, not a copy.
        /// </summary>
        public SparkplugTemplateList(List<SparkPlugMetricClass> templates)
        {
            this.metrics = templates;
        }
    }

    public class SparkplugTemplate
    {
        public List<SparkPlugMetricClass> metrics;
        public SparkplugTemplate()
        {
            this.metrics = new List<SparkPlugMetricClass>();
        }
        public SparkplugTemplate(List<SparkPlugMetricClass> _metrics)
        {
            // Stores the given list by reference, not a copy.
            this.metrics = _metrics;
        }
    }

    public class SparkplugTemplateItem
    {
        public string name;
        public Int32 type;
        public object value;
        public SparkplugTemplateItem(string _name, Int32 _type, object _value)
        {
            this.name = _name;
            this.type = _type;
            this.value = _value;

        }
    }

    public class SparkplugPropertyValue
    {
        public Int32 type;
        public bool is_null;
        public object value;

        public SparkplugPropertyValue(Int32 _type, bool _is_null, object _value)
        {
            this.type = _type;
            this.is_null = _is_null;
            this.value = _value;
        }
    }

    public class SparkplugPropertySet
    {
        public List<String> keys;
        public List<SparkplugPropertyValue> values;

        public SparkplugPropertySet(List<String> _keys, List<SparkplugPropertyValue> _values)
        {
            this.keys = _keys;
            this.values = _values;
        }
    }

    /// <summary>
    /// Json.NET writes property names as declared, so these lowercase names are the JSON field
    /// names; renaming one changes the message format.
    /// </summary>
    public class SparkPlugMetricClass
    {
        public string name { get; set; }
        public Int64 timestamp { get; set; }
        public Int32 datatype { get; set; }

        public object value { get; set; }

        public SparkPlugMetricClass(string _name, Int32 _dataType, Object _objvalue)
        {
            this.name = _name;
            // Epoch milliseconds at construction; later changes to value leave it as is unless the
            // caller updates it.
            this.timestamp = Core.Helper.GetEpochTimeMsec();
            this.datatype = _dataType;
            this.value = _objvalue;
        }
    }

    /// <summary>
    /// Json spec.
    /// 
    /// The following is an example membership of the Spark Plug B payload encoded using JSON.
    /// { "timestamp" : -1234566789009,
    ///   "metrics" : [
    ///       {"name" : "Inputs/0", "timestamp" : 1486144502122, "datatype" : 4, "value" : 17},
    ///       {"name" : "Outputs/0", "alias" : 7, "timestamp" : 1486144502122, "datatype" : 4, "value" : 20} 
    ///   ]
    /// }
    /// 
    /// 
    /// Proto spec.
    /// 
    /// The following is an example membership of the Spark Plug B payload encoded using Protocol Buffers. 
    ///  
    /// timestamp : 127656256
    /// metrics [ 
    ///   {name : "Inputs/0", timestamp : 1486144502122, datatype : 4, value : 17},
    ///   {name : "Outputs/0", alias : 7, timestamp : 1486144502122, datatype : 4, value : 20} 
    /// ]
    /// 
    /// Respectively.
    /// 
    /// </summary>
    public class SparkDataPayload
    {
        /// <summary>
        /// Set at construction. When Json.NET deserializes, the parameterless constructor runs
        /// first, and a timestamp in the JSON then overwrites this one.
        /// </summary>
        public Int64 timestamp { get; set; }
        public List<SparkPlugMetricClass> metrics { get; set; } = new List<SparkPlugMetricClass>();

        /// <summary>
        /// The following are characteristics of the sequence number:
        /// - Sequence number is an unsigned 8-bit integer in the range 0-255
        /// - Each message originated by a publisher MUST include a sequence number
        /// - Sequence number starts at 0
        /// - Sequence number increments by 1 with each published message
        /// - Maximum sequence number is 255 after which it MUST reset back to 0
        /// - The sequence number MUST be consecutive for all tag metrictopics published by a client
        /// </summary>
        public Int32 seq { get; set; }
        /// <summary>
        /// Json.NET uses this parameterless constructor to deserialize commands. seq stays 0 unless
        /// it is set.
        /// </summary>
        public SparkDataPayload()
        {
            this.timestamp = Core.Helper.GetEpochTimeMsec();
        }
        public SparkDataPayload(SparkPlugMetricClass _metric)
        {
            this.timestamp = Core.Helper.GetEpochTimeMsec();
            this.metrics.Add(_metric);
        }
    }

    /// <summary>
    /// Same shape as SparkDataPayload but without seq, so a serialized birth has no seq field.
    /// </summary>
    public class SparkBirthPayload
    {
        public Int64 timestamp { get; set; }
        public List<SparkPlugMetricClass> metrics { get; set; } = new List<SparkPlugMetricClass>();

        public SparkBirthPayload()
        {
            this.timestamp = Core.Helper.GetEpochTimeMsec();
        }

        public SparkBirthPayload(SparkPlugMetricClass _metric)
        {
            this.timestamp = Core.Helper.GetEpochTimeMsec();
            this.metrics.Add(_metric);
        }
    }
}
