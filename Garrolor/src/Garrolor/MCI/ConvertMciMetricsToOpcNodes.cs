/*
 * Turns MQTT messages that carry JSON metric payloads into OPC UA nodes and value updates. Topics
 * containing "BIRTH" record every metric in MciMqtt's shared dictionaries, register command
 * metrics, and create property, command and template nodes through the static nodeManager. Topics
 * containing "DATA" only push new values for property metrics, and only after some birth has been
 * handled. nodeManager must be assigned before CreateNodes is first called, because both branches
 * dereference it.
 */
using garrolor.mci.opc.server.mqtt;
using MciOpcServerCore.Helpers;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Garrolor.MCI
{
    internal static class ConvertMciMetricsToOpcNodes
    {
        /// <summary>
        /// Holds the raw payload of the most recent birth message of any device or node; each birth
        /// overwrites it.
        /// </summary>
        public static string DBIRTHJsonString = string.Empty;
        public static Dictionary<string, Dictionary<string, JToken>> BIRTHMetricsJObject = new Dictionary<string, Dictionary<string, JToken>>();
        public static MciCommands commands = new MciCommands();

        /// <summary>
        /// Set by the first birth and never cleared, and shared by all devices. After any one
        /// birth, data messages for every device are processed, even for devices that have had no
        /// birth yet.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Must be set before any message arrives; a birth or data message with this still null
        /// throws NullReferenceException.
        /// </summary>
        public static MciOpcNodeManager nodeManager;

        /// <summary>
        /// For topic "a/b/DBIRTH/c/Pump1", deviceTopicName is "Pump1" and the metrics go to the
        /// birth branch. The data object must have a "metrics" array, and each entry needs "name",
        /// "datatype" and "value".
        /// </summary>
        public static void CreateNodes(string topic, JToken data, string payload)
        {
            /*
              Split the topic to get the name of the device. 
              Last split is the name of the device as specified by the MCI Enabled App
            */

            string deviceTopicName = topic.Split('/').Last();
            // NBIRTH and NDATA topics name the node itself, so all node-level metrics are grouped
            // under the fixed key "Node" rather than the last topic segment.
            if(topic.Contains("NBIRTH") || topic.Contains("NDATA"))
            {
                deviceTopicName = "Node";
            }

            // This matches both NBIRTH and DBIRTH. It is tested before "DATA", and birth topics
            // never reach the data branch.
            if (topic.Contains("BIRTH"))
            {
                DBIRTHJsonString = payload;
                // Stored where MciMqtt reads them to send commands. A repeated birth for the same
                // device reuses its dictionary and replaces the metrics it stored before.
                if (!MciMqtt.MciMqtt.BIRTHMetricsJObject.ContainsKey(deviceTopicName)) 
                {
                    MciMqtt.MciMqtt.BIRTHMetricsJObject.Add(deviceTopicName, new Dictionary<string, JToken>());
                }
                // One container gathers every non-template metric of this birth. Its TypeOfMetric
                // is overwritten for each kept metric, so when AddANode runs it holds the category
                // of the last kept metric, while each item carries its own.
                var opcMetric = new MciOpcMetrics()
                {
                    DeviceName = deviceTopicName,
                    TypeOfMetric = MetricCategories.MetricType.Property,
                    Metrics = new List<MciOpcMetric>()
                };

                foreach (var metric in data["metrics"])
                {

                    var metricName = metric["name"].ToString();
                    // Every metric is recorded by its full name here, including the ones the
                    // checks below skip.
                    MciMqtt.MciMqtt.BIRTHMetricsJObject[deviceTopicName][metricName] = metric;

                    // "Prop" is checked first, so a name that contains both "Prop" and "NCon"
                    // counts as a property. Names that match neither check are stored above but
                    // get no node.
                    if (metricName.Contains("Prop"))
                    {
                        opcMetric.TypeOfMetric = MetricCategories.MetricType.Property;
                    }
                    else if (metricName.Contains("NCon") || metricName.Contains("DCon"))
                    {
                        opcMetric.TypeOfMetric = MetricCategories.MetricType.Command;
                    }
                    else
                    {
                        continue;
                    }


                    string[] splitName = metricName.Split('/');
                    // For "Prop/Speed" the node name is "Speed". Anything after a second '/' is
                    // dropped, and a name with no '/' throws IndexOutOfRangeException.
                    var opcMetricName = splitName[1];
                    // The datatype must be an integer string; anything else throws
                    // FormatException.
                    int dataType = int.Parse(metric["datatype"].ToString());
                    var val = metric["value"];
                    // A JSON scalar becomes its CLR value. A JSON array stays a JArray, the form
                    // that ArrayTypeConverter.ConvertJArrayToObject takes.
                    var value = val.ToObject<object>();

                    // Each template gets its own node right away and is not added to opcMetric.
                    // Its inner metrics keep their unsplit names, and the whole JSON is kept in
                    // JsonData.
                    if (dataType == (int)MCIDataType.MciTemplate)
                    {
                        var opcTemplateMetric = new MciOpcTemplateMetric()
                        {
                            Name = opcMetricName,
                            DeviceName = deviceTopicName,
                            TypeOfMetric = opcMetric.TypeOfMetric,
                            JsonData = metric

                        };

                        foreach (var templateMetric in val["metrics"])
                        {
                            var templateMetricName = templateMetric["name"].ToString();
                            int templateDataType = int.Parse(templateMetric["datatype"].ToString());
                            var templateMetricValue = templateMetric["value"];
                            var templateMetricValueAsObject = templateMetricValue.ToObject<object>();

                            var opcPropertyValue = new MciOpcMetric()
                            {
                                Name = templateMetricName,
                                Value = templateMetricValueAsObject,
                                DataType = templateDataType
                            };
                            opcTemplateMetric.Metrics.Add(opcPropertyValue);
                        }

                        nodeManager.AddATemplateNode(opcTemplateMetric);
                    }
                    else
                    {
                        var opcValue = new MciOpcMetric()
                        {
                            Name = opcMetricName,
                            TypeOfMetric = opcMetric.TypeOfMetric,
                            Value = value,
                            DataType = dataType
                        };
                        opcMetric.Metrics.Add(opcValue);
                        // For "DCon/Start" on Pump1, the key "Pump1.Start" maps to the full name
                        // "DCon/Start" and its datatype, so a command can be published under the
                        // original metric name. A repeated birth overwrites the entry.
                        if (opcMetric.TypeOfMetric == MetricCategories.MetricType.Command)
                        {
                            MciMqtt.MciMqtt.commands[deviceTopicName + "." + opcValue.Name] = new MciCommand
                            {
                                name = metricName,
                                datatype = dataType
                            };
                        }
                    }
                }

                // Skipped when the birth held only templates or unmatched metrics, so no empty
                // node is created.
                if(opcMetric.Metrics.Count > 0)
                {
                    nodeManager.AddANode(opcMetric);
                }
                // Set even when no node was added.
                initialized = true;
            }
            else if (topic.Contains("DATA"))
            {
                // Data that arrives before any birth is dropped, not queued.
                if (!initialized) { return; }

                foreach (var metric in data["metrics"])
                {
                    var metricName = metric["name"].ToString();

                    // Only property metrics are updated; command and unmatched metrics in data
                    // messages are ignored.
                    if (metricName.Contains("Prop"))
                    {
                        string[] splitName = metricName.Split('/');
                        var propertyMetricName = splitName[1];
                        int dataType = int.Parse(metric["datatype"].ToString());
                        var val = metric["value"];
                        // A template update sets each inner field by device name, template name
                        // and inner metric name, the same names the template node was built from.
                        if (dataType == (int)MCIDataType.MciTemplate)
                        {
                            foreach (var templateMetric in val["metrics"])
                            {
                                var templateMetricValueAsObject = templateMetric["value"].ToObject<object>();
                                Debug.WriteLine(String.Format("{0} - {1}",propertyMetricName,templateMetric["name"]));
                                nodeManager.SetPropertyTemplateValue(deviceTopicName, propertyMetricName, templateMetric["name"].ToString(), templateMetricValueAsObject);

                            }
                        }
                        else
                        {
                            var propertyValue = val.ToObject<object>();
                            nodeManager.SetPropertyValue(deviceTopicName, propertyMetricName, propertyValue);
                            Debug.WriteLine(String.Format("SetPropertyValue: {0}, {1}, {2}", deviceTopicName, propertyMetricName, propertyValue));
                        }
                    }
                }
            }
        }

    }
}
