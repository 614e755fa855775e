/*
 * Converts between the program's Sparkplug types and the protobuf Payload message, in both
 * directions. On the way out, ConvertBirth, ConvertDeathWill, ConvertOfflineState, Convert and
 * sparkPlugStateMetric each build a new Payload, fill in a timestamp, metrics or a sequence, and
 * serialize it with ToByteArray. Every outgoing metric ends up in sparkPlugBaseMetric, which picks
 * the wire type code and the value field from the declared data type; sparkPlugTemplateMetric and
 * the TEMPLATE case call it once per member. On the way in, ConvertIncommingPayload parses the
 * bytes and sparkValue maps each proto metric back to a SparkPlugMetricClass or SparkplugTemplate.
 * The class has no fields, so calls share no state and need no particular order.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using MQTTnet.Implementations;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Core
{
    /// <summary>
    /// Stateless: every method builds its own Payload or Metric locally and returns it or its
    /// bytes.
    /// </summary>
    public static class SparkplugProtoConverters
    {

        /// <summary>
        /// The Seq field is only written when addBdSequence is true. Otherwise it keeps its
        /// protobuf default and is left out of the bytes.
        /// </summary>
        public static byte[] ConvertBirth(Types.SparkBirthPayload message, ulong birthSequence, bool addBdSequence)
        {
            // The long timestamp is cast to ulong, so a negative value wraps; for example -1 would
            // be sent as 18446744073709551615.
            Sparkplug.Protobuf.Payload protoPayload = new Sparkplug.Protobuf.Payload();
            protoPayload.Timestamp = (ulong)message.timestamp;

            // Birth metrics go straight to sparkPlugBaseMetric, without the PROPERTY_SET and
            // template-list handling that Convert applies. A PROPERTY_SET metric here falls to
            // that method's default case and is sent with only its name. No try surrounds this
            // loop, so a value that does not match its declared type throws out of ConvertBirth.
            foreach (Types.SparkPlugMetricClass metricClass in message.metrics)
            {
                protoPayload.Metrics.Add(sparkPlugBaseMetric(metricClass.name, metricClass.datatype, metricClass.value));
            }
            // The sequence is set after the metrics are added. Order does not affect the
            // serialized field, so it can move without changing the output.
            if (addBdSequence == true)
            {
                protoPayload.Seq = birthSequence;
            }

            return Google.Protobuf.MessageExtensions.ToByteArray(protoPayload);

        }

        /// <summary>
        /// A death-will payload carries only a timestamp, with no metrics and no sequence. The
        /// timestamp gets the same long-to-ulong cast as in ConvertBirth.
        /// </summary>
        public static byte[] ConvertDeathWill(long timestamp)
        {
            Sparkplug.Protobuf.Payload protoPayload = new Sparkplug.Protobuf.Payload();
            protoPayload.Timestamp = (ulong)timestamp;
            return Google.Protobuf.MessageExtensions.ToByteArray(protoPayload);
        }

        /// <summary>
        /// Takes no input; both values come from Helper calls made while the payload is built.
        /// </summary>
        public static byte[] ConvertOfflineState()
        {
            Sparkplug.Protobuf.Payload protoPayload = new Sparkplug.Protobuf.Payload();
            protoPayload.Timestamp = (ulong)Helper.GetEpochTimeMsec();

            // An offline state is a payload with online=false plus the current time in epoch
            // milliseconds, sent both as a double metric and as the payload timestamp.
            protoPayload.Metrics.Add(sparkPlugBaseMetric("online", (int)Types.eSparkplugDataType.BOOLEAN, false));
            protoPayload.Metrics.Add(sparkPlugBaseMetric("timestamp", (int)Types.eSparkplugDataType.DOUBLE, Helper.GetEpochTimeMsecAsDouble()));

            return Google.Protobuf.MessageExtensions.ToByteArray(protoPayload);

        }

        /// <summary>
        /// Unlike ConvertBirth, no payload timestamp or sequence is set here, so both are absent
        /// from the data payload bytes.
        /// </summary>
        public static byte[] Convert(Types.SparkDataPayload message)
        {
            // Each metric is dispatched on its declared data type. PROPERTY_SET has its own path,
            // and every other type goes through the default branch, which also recognises template
            // lists by the runtime type of the value.
            Sparkplug.Protobuf.Payload protoPayload = new Sparkplug.Protobuf.Payload();
            foreach (Types.SparkPlugMetricClass metricClass in message.metrics)
            {
                Sparkplug.Protobuf.Payload.Types.Metric protoMetric = new Sparkplug.Protobuf.Payload.Types.Metric();
                //read path is: Sparkplug.Protobuf.Payload.Metrics.type.type

                Types.eSparkplugDataType intDataType = (Types.eSparkplugDataType)metricClass.datatype;
                // The int is cast to the enum without checking, so a code with no enum member
                // still lands in the default branch.
                switch (intDataType)
                {
                    // PROPERTY_SET metrics go out as a TEMPLATE metric built from the key/value
                    // set. When nothing can be built, the metric is dropped.
                    case Types.eSparkplugDataType.PROPERTY_SET:
                        {
                            // This call sits outside any try. An exception raised inside it, such
                            // as a null value or malformed JSON text, leaves Convert, and no bytes
                            // are returned for any metric.
                            protoMetric = sparkPlugTemplateMetric(metricClass);
                            if (protoMetric != null)
                            {
                                protoPayload.Metrics.Add(protoMetric);
                            }
                            break;
                        }
                    default:
                        {
                            // The try covers one outer metric only. A failing metric, for example
                            // a FLOAT declared with a boxed double, which makes
                            // sparkPlugBaseMetric throw InvalidCastException, is dropped and
                            // logged, and the loop goes on with the next metric.
                            try
                            {
                                // A null value gives a null type, so isList is false and the
                                // metric goes to ConvertToProtoMetric. What is sent then depends
                                // on the type: STRING sends an empty string, INT32 sends 0, and
                                // UINT64 throws and the metric is dropped.
                                Type valueType = metricClass.value?.GetType();
                                // The match is on the exact type, so a subclass of
                                // SparkplugTemplateList is not flattened.
                                bool isList = (valueType != null) && (valueType == typeof(Types.SparkplugTemplateList));
                                // A SparkplugTemplateList is flattened: each inner metric becomes
                                // its own top-level metric, and the list's own name is not sent.
                                if (isList)
                                {

                                    Types.SparkplugTemplateList sparkplugTemplateList = (Types.SparkplugTemplateList)metricClass.value;

                                    // Inner metrics skip the PROPERTY_SET branch, so a
                                    // PROPERTY_SET inner metric is sent with only its name. If one
                                    // inner metric throws, the inner metrics after it are lost,
                                    // while those already added stay in the payload.
                                    foreach (Types.SparkPlugMetricClass sparkPlugMetricClass in sparkplugTemplateList.metrics)
                                    {
                                        protoMetric = ConvertToProtoMetric(sparkPlugMetricClass);
                                        if (protoMetric != null)
                                        {
                                            protoPayload.Metrics.Add(protoMetric);
                                        }
                                    }
                                }
                                else
                                {
                                    protoMetric = ConvertToProtoMetric(metricClass);
                                    if (protoMetric != null)
                                    {
                                        protoPayload.Metrics.Add(protoMetric);
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                // Debug.WriteLine is compiled only into DEBUG builds, so in other
                                // builds a dropped metric leaves no trace.
                                Debug.WriteLine("Metric: "+ metricClass.name+ " - " + ex.Message);
                            }
                            break;
                        }
                }
            }
            return Google.Protobuf.MessageExtensions.ToByteArray(protoPayload);
        }

        /// <summary>
        /// Returns serialized bytes, not a Metric. The payload holds a single STRING metric named
        /// "state" with the value "ONLINE", and the timestamp is set on that metric, not on the
        /// payload.
        /// </summary>
        public static byte[] sparkPlugStateMetric(long timeStamp)
        {
            Sparkplug.Protobuf.Payload.Types.Metric metric = new Sparkplug.Protobuf.Payload.Types.Metric();
            metric.Name = "state";
            metric.Datatype = (uint)Types.eSparkplugDataType.STRING;
            metric.StringValue = "ONLINE";
            metric.Timestamp = (UInt64)timeStamp;

            Sparkplug.Protobuf.Payload protoPayload = new Sparkplug.Protobuf.Payload();
            protoPayload.Metrics.Add(metric);
            return Google.Protobuf.MessageExtensions.ToByteArray(protoPayload);
        }

        /// <summary>
        /// Nothing is caught here, so bytes that are not a valid Payload make ParseFrom throw to
        /// the caller.
        /// </summary>
        public static Sparkplug.Protobuf.Payload ConvertIncommingPayload(byte[] payloadData)
        {
            return Sparkplug.Protobuf.Payload.Parser.ParseFrom(payloadData);
        }

        /// <summary>
        /// Maps an incoming proto metric back to a SparkPlugMetricClass. Signed and unsigned
        /// 8/16/32-bit values all come back as UINT32 with the raw IntValue, and 64-bit values as
        /// UINT64. Data types not listed return null.
        /// </summary>
        public static object sparkValue(Sparkplug.Protobuf.Payload.Types.Metric metric)
        {
            // Switches on the raw uint code. Codes with no case, such as BYTE, DATETIME,
            // STRING_ARRAY and PROPERTY_SET, fall out of the switch and return null.
            switch (metric.Datatype)
            {
                case (uint)Types.eSparkplugDataType.UNKNOWN:
                    {
                        // UNKNOWN breaks instead of returning, so it ends up at the null return.
                        break;
                    }
                case (uint)Types.eSparkplugDataType.INT16:
                    {
                        // Signedness is lost on the round trip. An INT32 of -1 is written as
                        // IntValue 4294967295 by sparkPlugBaseMetric's unchecked cast, and it
                        // comes back here as a UINT32 holding 4294967295, not -1.
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT32, metric.IntValue);
                    }
                case (uint)Types.eSparkplugDataType.INT32:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT32, metric.IntValue);
                    }
                case (uint)Types.eSparkplugDataType.INT64:
                    {
                        // The same wrap applies to 64 bits: -1 sent as INT64 comes back as UINT64
                        // 18446744073709551615.
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT64, metric.LongValue);
                    }
                // A BYTE metric goes out under the UINT8 code with its value in BytesValue. For
                // example, byte 42 becomes BytesValue [42], and this case reads it back as UINT8
                // 42.
                case (uint)Types.eSparkplugDataType.UINT8:
                    {
                        // Only the first byte of BytesValue is kept; without bytes the value is in IntValue.
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT8, metric.BytesValue.IsEmpty ? (byte)metric.IntValue : metric.BytesValue.ToByteArray()[0]);
                    }
                case (uint)Types.eSparkplugDataType.UINT16:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT32, metric.IntValue);
                    }
                case (uint)Types.eSparkplugDataType.UINT32:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT32, metric.IntValue);
                    }
                case (uint)Types.eSparkplugDataType.UINT64:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.UINT64, metric.LongValue);
                    }
                case (uint)Types.eSparkplugDataType.FLOAT:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.FLOAT, metric.FloatValue);
                    }
                case (uint)Types.eSparkplugDataType.DOUBLE:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.DOUBLE, metric.DoubleValue);
                    }
                case (uint)Types.eSparkplugDataType.BOOLEAN:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.BOOLEAN, metric.BooleanValue);
                    }
                case (uint)Types.eSparkplugDataType.STRING:
                    {
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.STRING, metric.StringValue);
                    }
                case (uint)Types.eSparkplugDataType.DATASET:
                    {
                        // The proto DataSet object is passed on as it is, without conversion.
                        // sparkPlugBaseMetric has no DATASET case, so such a value cannot be sent
                        // back out as a dataset.
                        return new Types.SparkPlugMetricClass(metric.Name, (int)Types.eSparkplugDataType.DATASET, metric.DatasetValue);
                    }
                case (uint)Types.eSparkplugDataType.TEMPLATE:
                    {
                        // Only the member list is kept. The outer metric's name is not passed to
                        // SparkplugTemplate, and the result is not a SparkPlugMetricClass, which
                        // is why the method returns object.
                        List<Types.SparkPlugMetricClass> myList = new List<Types.SparkPlugMetricClass>();
                        // A member with a type this switch does not handle returns null, and the
                        // cast lets null through, so the list can hold null entries. The TEMPLATE
                        // case in sparkPlugBaseMetric skips null elements if the template is sent
                        // out again.
                        foreach (Sparkplug.Protobuf.Payload.Types.Metric element in metric.TemplateValue.Metrics)
                        {
                            // Templates are converted recursively. The cast assumes nested members
                            // are plain metrics, not further templates.
                            myList.Add((Types.SparkPlugMetricClass)sparkValue(element));
                        }
                        return new Types.SparkplugTemplate(myList);
                    }
            }
            // Reached for UNKNOWN and for every code without a case.
            return null;
        }

        /// <summary>
        /// Turns a PROPERTY_SET metric into a TEMPLATE metric with the same name. It returns null
        /// only when the value parses to a null SparkplugPropertySet.
        /// </summary>
        private static Sparkplug.Protobuf.Payload.Types.Metric sparkPlugTemplateMetric(Types.SparkPlugMetricClass sparkMetric)
        {
            Sparkplug.Protobuf.Payload.Types.Metric metric = new Sparkplug.Protobuf.Payload.Types.Metric();
            metric.Name = sparkMetric.name;
            metric.Datatype = (uint)Types.eSparkplugDataType.TEMPLATE;
            Sparkplug.Protobuf.Payload.Types.Template template = new Sparkplug.Protobuf.Payload.Types.Template();
            Types.SparkplugPropertySet sparkPlugTemplate = null;
            // The value may be a ready SparkplugPropertySet or its JSON text; anything else is
            // first turned into a string and parsed as JSON.
            if (sparkMetric.value.GetType() == typeof(Types.SparkplugPropertySet))
            {
                sparkPlugTemplate = (Types.SparkplugPropertySet)sparkMetric.value;
            }
            else
            {
                // The JSON text "null" deserializes to null, and the check below turns that into a
                // null return. Malformed text makes DeserializeObject throw out of this method,
                // and a null value fails earlier, on GetType.
                sparkPlugTemplate = JsonConvert.DeserializeObject<Types.SparkplugPropertySet>(sparkMetric.value.ToString());
            }

            if (sparkPlugTemplate == null)
            { return null; }

            // keys and values are parallel lists matched by index, with values driving the count.
            // For example, keys [a,b] and values [v1,v2] give the template members a=v1 and b=v2.
            for (Int32 index = 0; index < sparkPlugTemplate.values.Count; index++)
            {
                // The keys are indexed by the values count: extra keys are ignored, and fewer keys
                // than values makes the indexer throw. Each member goes through
                // sparkPlugBaseMetric with its own type, so the same unboxing rules apply to every
                // entry.
                template.Metrics.Add(sparkPlugBaseMetric(sparkPlugTemplate.keys[index], sparkPlugTemplate.values[index].type, sparkPlugTemplate.values[index].value));
            }
            metric.TemplateValue = template;
            return metric;
        }

        /// <summary>
        /// A thin public wrapper with no PROPERTY_SET or template-list handling, so callers get
        /// exactly sparkPlugBaseMetric's mapping.
        /// </summary>
        public static Sparkplug.Protobuf.Payload.Types.Metric ConvertToProtoMetric(Types.SparkPlugMetricClass sparkMetric)
        {
            return sparkPlugBaseMetric(sparkMetric.name, sparkMetric.datatype, sparkMetric.value);
        }

        /// <summary>
        /// Builds one proto metric from the wire type and a boxed value. Unlisted types yield a
        /// metric with only the name set. Int16 is sent with the INT32 type code, and BYTE with the
        /// UINT8 type code.
        /// </summary>
        internal static Sparkplug.Protobuf.Payload.Types.Metric sparkPlugBaseMetric(string name, int sparkDataTypeIntValue, object sparkDataValue)
        {
            Sparkplug.Protobuf.Payload.Types.Metric protoMetric = new Sparkplug.Protobuf.Payload.Types.Metric();
            protoMetric.Name = name;
            // The switch picks both the type code to send and the field that carries the value. A
            // code with no case leaves Datatype at its default and sets only the name.
            Types.eSparkplugDataType sparkDataType = (Types.eSparkplugDataType)sparkDataTypeIntValue;
            switch (sparkDataType)
            {
                case Types.eSparkplugDataType.BYTE:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.UINT8;
                        // Unboxing with (byte) needs a boxed byte; a boxed int throws
                        // InvalidCastException. The one byte becomes a one-byte ByteString.
                        protoMetric.BytesValue = Google.Protobuf.ByteString.CopyFrom((byte)sparkDataValue);
                        break;
                    }
                case Types.eSparkplugDataType.INT16:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.INT32;
                        // Starting from 0 means a null value is sent as 0.
                        protoMetric.IntValue = 0;
                        if (sparkDataValue != null)
                        {
                            // Convert.ToInt32 accepts other numeric types and numeric strings, so
                            // "12" becomes 12, and an out-of-range value such as 3000000000L
                            // throws OverflowException. The unchecked cast then keeps the bits, so
                            // -5 is stored as 4294967291.
                            protoMetric.IntValue = unchecked((UInt32)System.Convert.ToInt32(sparkDataValue));
                        }
                        break;
                    }
                case Types.eSparkplugDataType.INT32:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.INT32;
                        protoMetric.IntValue = 0;
                        if (sparkDataValue != null)
                        {
                            protoMetric.IntValue = unchecked((UInt32)System.Convert.ToInt32(sparkDataValue));
                        }
                        break;
                    }
                case Types.eSparkplugDataType.INT64:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.INT64;
                        protoMetric.LongValue = 0;
                        if (sparkDataValue != null)
                        {
                            // -1 is stored as 18446744073709551615, and a null value stays 0.
                            protoMetric.LongValue = unchecked((UInt64)System.Convert.ToInt64(sparkDataValue));
                        }
                        break;
                    }
                case Types.eSparkplugDataType.UINT32:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.UINT32;

                        // There is no null guard because Convert.ToUInt32(null) gives 0. A
                        // negative number throws OverflowException here instead of wrapping as the
                        // signed cases do.
                        protoMetric.IntValue = System.Convert.ToUInt32(sparkDataValue);
                        break;
                    }
                case Types.eSparkplugDataType.UINT64:
                    {
                        // These direct casts are unboxing conversions: the boxed value must
                        // already be exactly the target type, for example a boxed int will not
                        // unbox as UInt64.
                        protoMetric.LongValue = (UInt64)sparkDataValue;
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.UINT64;
                        break;
                    }
                case Types.eSparkplugDataType.FLOAT:
                    {
                        // Only a boxed float works here. A double literal such as 1.5 boxes as
                        // double and throws. Convert catches that and drops the metric, but
                        // ConvertBirth does not.
                        protoMetric.FloatValue = (float)sparkDataValue;
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.FLOAT;
                        break;
                    }
                case Types.eSparkplugDataType.DOUBLE:
                    {
                        protoMetric.DoubleValue = (double)sparkDataValue;
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.DOUBLE;
                        break;
                    }
                case Types.eSparkplugDataType.BOOLEAN:
                    {
                        protoMetric.BooleanValue = (bool)sparkDataValue;
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.BOOLEAN;
                        break;
                    }
                case Types.eSparkplugDataType.STRING:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.STRING;

                        // A null value is sent as an empty string. Any other object is sent as its
                        // ToString text.
                        protoMetric.StringValue = string.Empty;
                        if (sparkDataValue != null)
                        {
                            protoMetric.StringValue = sparkDataValue.ToString();
                        }
                        break;
                    }
                case Types.eSparkplugDataType.DATETIME:
                    {
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.DATETIME;
                        // A null value is sent as 0. For example, 1970-01-02 00:00 of any Kind is
                        // relabelled as UTC and sent as 86400000.
                        UInt64 epochMilliseconds = 0;
                        if (sparkDataValue != null)
                        {
                            try
                            {
                                DateTime dateTime = (System.DateTime)sparkDataValue;
                                // SpecifyKind only relabels the value as UTC and does not shift
                                // it, so a local time is sent as if it were already UTC. If the
                                // cast fails, 0 is sent.
                                DateTime utcDateTime = System.DateTime.SpecifyKind(dateTime, System.DateTimeKind.Utc);
                                epochMilliseconds = (UInt64)(new DateTimeOffset(utcDateTime)).ToUnixTimeMilliseconds();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine("Tool timestamp error: " + ex.Message);
                            }
                        }
                        protoMetric.LongValue = epochMilliseconds;
                        break;
                    }
                case Types.eSparkplugDataType.TEMPLATE:
                    {
                        // The value must be a SparkplugTemplate, so a null value throws on
                        // st.metrics. Nested TEMPLATE members recurse through this method, and
                        // null elements are skipped.
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.TEMPLATE;

                        protoMetric.TemplateValue = new Sparkplug.Protobuf.Payload.Types.Template();
                        Types.SparkplugTemplate st = (Types.SparkplugTemplate)sparkDataValue;

                        foreach (Types.SparkPlugMetricClass element in st.metrics)
                        {
                            if (element != null)
                            {
                                protoMetric.TemplateValue.Metrics.Add(sparkPlugBaseMetric(element.name, element.datatype, element.value));
                            }
                        }
                        break;
                    }
                case Types.eSparkplugDataType.STRING_ARRAY:
                    {
                        // A value that is not a string[], for example a List of strings, turns
                        // into null through the as cast and is sent as an empty array, which is a
                        // single NUL byte.
                        protoMetric.Datatype = (uint)Types.eSparkplugDataType.STRING_ARRAY;
                        string[] strArray = new string[0];
                        try
                        {
                            strArray = sparkDataValue as string[];
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine("Exception while casting StringArray. " + ex.Message);
                            break;
                        }
                        if (strArray == null)
                        {
                            strArray = new string[0];
                        }
                        // Each string is terminated with a NUL, including the last one, then UTF-8
                        // encoded. For example, ["a","b"] becomes "a\0b\0", which is 4 bytes, and
                        // an empty array becomes "\0", which is 1 byte.
                        String resString = String.Join("\0", strArray) + "\0";
                        byte[] intermByteArray = System.Text.Encoding.UTF8.GetBytes(resString);
                        Google.Protobuf.ByteString protoByteString = Google.Protobuf.ByteString.CopyFrom(intermByteArray);
                        protoMetric.BytesValue = protoByteString;

                        break;
                    }
                // Types with no case, including PROPERTY_SET, DATASET and UNKNOWN, give a metric
                // that carries only its name.
                default:
                    {
                        break;
                    }
            }

            // Always returns a new metric and never null, even when no case matched.
            return protoMetric;
        }
    }
}
