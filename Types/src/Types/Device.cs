using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using Google.Protobuf;
using Newtonsoft.Json;
using Sparkplug.Protobuf;
using NLog.Layouts;
using Core;
using Utilities;

namespace Types
{
    /// <summary>
    /// Base for every device. It holds the licensed commands and properties, builds its topics in
    /// init, publishes birth, data and death messages, and hands incoming commands to the command
    /// callbacks. Subclasses fill cmds and properties in setDataAccordingToLicense.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Last segment of every device topic, and the suffix added to metric names in
        /// non-distributed mode. init builds the topics from it, so changing it after init leaves
        /// the topics unchanged.
        /// </summary>
        public string myDeviceName = "LanreFen_Device";

        public eDeviceType type = eDeviceType.Software;

        // There are two types of sparkplug topics the older non proto encoded version and the newer proto encoded version. 
        
        // According to the Sparkplug specification, the topic namespace should be spBv1.0/group_id/message_type/node_id[/device_id]

        // Sparkplug Json messages from device - plain MQTT version
        protected string _textBirthTopic;
        protected string _textDeathTopic;
        protected string _textDataTopic;

        public string _textControlTopic;

        // Sparkplug Proto messages from device 
        protected string _spBirthTopic;
        protected string _spDeathTopic;
        protected string _spDataTopic;

        public  string _spControlTopic;

        /// <summary>
        /// Both dictionaries are keyed by metric name. They stay null until
        /// setDataAccordingToLicense assigns them, and most members below dereference them.
        /// </summary>
        protected ConcurrentDictionary<string, MetricClassAppCmd> cmds;
        protected ConcurrentDictionary<string, MetricClassAppProperty> properties;

        //Keep the Timestamp of the Birth Packet to compare it on shut down with the Death-Packet request
        protected Int64 timestampOfBirth;

        /// <summary>
        /// Static, so it is shared by all devices: the preferences and transport from the last init
        /// call are used by every instance.
        /// </summary>
        protected static SparkPreferences m_preferences;

        protected static MqttBaseClass m_transportLayer;
        protected m_sequenceManagement m_sequenceCounter = new m_sequenceManagement();

        // events
        public dlg_Void_StringStringEloglevel OnLogFunction;
        public dlg_ReturnVoid_ParamsBool_String_String_PublishError OnErrorFunction;
        public dlg_ReturnBool_ParamVoid OnGetSystemState;

        // will be overwritten by implenetation function
        public virtual List<AppCmdMetricDescriptionClass> getAvailableControls()
        {
             return new List<AppCmdMetricDescriptionClass>();
        }

        // will be overwritten by implenetation function
        public virtual List<AppPropertyMetricDescriptionClass> getAvailableProperties()
        {
            return new List<AppPropertyMetricDescriptionClass>();
        }

        /// <summary>
        /// Counts only the entries that survived license filtering in setDataAccordingToLicense.
        /// </summary>
        public virtual int getNumberOfLicensedCommands()
        {
            return cmds.Count;
        }
        public virtual int getNumberOfLicensedProperties()
        {
            return properties.Count;
        }

        /// <summary>
        /// Unknown names are ignored. A property is flagged for sending only when the new value
        /// differs from the stored one by Equals, so a boxed int and a boxed long of the same
        /// number still count as a change.
        /// </summary>
        public virtual void setProperty(string _select, object _value)
        {
            // only send if needed
            if (properties.ContainsKey(_select))
            {
                properties[_select].SetSpmValue(_value);
            }
        }

        public virtual bool hasProperty(string _select)
        {
            return properties.ContainsKey(_select);
        }

        /// <summary>
        /// Returns null both for an unknown name and for a property whose value is null.
        /// </summary>
        public virtual object getProperty(string _select)
        {
            if (properties.ContainsKey(_select))
            {
                return properties[_select].GetMetricValue();
            }
            else return null;
        }

        public virtual void setDataAccordingToLicense(List<Constants_Enums.eLicense> availableLicenses, dlg_ReturnBool_ParamString wildcarded = null)
        {             
        }

        /// <summary>
        /// In distributed mode the device publishes its own birth. Otherwise it only appends its
        /// metrics to dataCollection, with "/" plus the device name on each name, and sends
        /// nothing. Properties are read through GetSpmValueChangeFlag, which clears their change
        /// flags, so values announced here are not sent again by the next sendProperties.
        /// </summary>
        public virtual void sendBirthCertificate(SparkBirthPayload dataCollection)
        {
            // set the timeStamp of birth certificate to the class
            SparkBirthPayload birthCollection = new SparkBirthPayload();
            // Stored so sendDeathCertificate can send the same value. It is taken even in
            // non-distributed mode, where this payload is not published.
            timestampOfBirth = birthCollection.timestamp;
            foreach (KeyValuePair<string, MetricClassAppCmd> pair in cmds)
            {
                if (m_preferences.Function.DistributedMode)
                {
                    birthCollection.metrics.Add(pair.Value.getSpmMetric());
                }
                else
                {
                    // A copy carries the device name, so the stored metric keeps its own.
                    SparkPlugMetricClass spm = pair.Value.getSpmMetric();
                    dataCollection.metrics.Add(new SparkPlugMetricClass(spm.name, spm.datatype, spm.value));
                    dataCollection.metrics[dataCollection.metrics.Count - 1].name += "/" + myDeviceName;
                }
            }
            foreach (KeyValuePair<string, MetricClassAppProperty> pair in properties)
            {
                if (m_preferences.Function.DistributedMode)
                {
                    birthCollection.metrics.Add(pair.Value.GetSpmValueChangeFlag());
                }
                else
                {
                    // A copy carries the device name, so the stored metric keeps its own.
                    SparkPlugMetricClass spm = pair.Value.GetSpmValueChangeFlag();
                    dataCollection.metrics.Add(new SparkPlugMetricClass(spm.name, spm.datatype, spm.value));
                    dataCollection.metrics[dataCollection.metrics.Count - 1].name += "/" + myDeviceName;
                }
            }

            // Non-distributed mode ends here; publishing dataCollection is left to the caller.
            if (!m_preferences.Function.DistributedMode) return;

            // send the Birth package
            if (m_preferences.MqttSetup.UseStandardMqtt)
            {
                string message = JsonConvert.SerializeObject(birthCollection);
                m_transportLayer.sendBytes(_textBirthTopic, Encoding.UTF8.GetBytes(message), m_preferences.MqttSetup.RetainBirthMessages);
            }

            // Both transports may be enabled, and each publishes its own copy of the birth.
            if (m_preferences.MqttSetup.UseSparkplugProtobuf)
            {
                // A conversion or send failure is only logged at Info, so no protobuf birth goes
                // out; the text birth above has already been sent.
                try
                {
                    Byte[] data = SparkplugProtoConverters.ConvertBirth(birthCollection, 0, false);

                    m_transportLayer.sendBytes(_spBirthTopic, data, m_preferences.MqttSetup.RetainBirthMessages);
                }
                catch (Exception e)
                {
                    // Log and skip whatever tries to break
                    OnLogFunction(myDeviceName, "Send Birth (proto)." + e.Message, Constants_Enums.eLogLevel.Info);
                }
            }
        }

        /// <summary>
        /// Only the text transport gets a death message here. Its body holds just the birth
        /// timestamp, e.g. {"timestamp":1580744005325}, so it can be matched to the birth it ends.
        /// </summary>
        public virtual void sendDeathCertificate()
        {
            if (m_preferences.MqttSetup.UseStandardMqtt)
            {
                // death certificate is timestamp only
                var deathMessage = new Dictionary<string, Int64>()
                {
                    { "timestamp", timestampOfBirth }
                };
                // Serialize the death message to JSON.
                string message = JsonConvert.SerializeObject(deathMessage);

                // Publish the Death for the ExternalSystem on the Topic
                m_transportLayer.sendBytes(_textDeathTopic, Encoding.UTF8.GetBytes(message), m_preferences.MqttSetup.RetainBirthMessages);
            }
        }

        // Parse the message from the external System
        // message contains topic name and parameters
        // i.e "Sys/ApplSet/PeakSearchTreshold" and 20.0
        // a valid request from Umati to external system is e.g.
        // {"timestamp":"1580744005325","metrics":[{"name":"Sys/ApplSet/PeakSearchTreshold","datatype":18,"value":20}],"seq":1}
        public virtual void parseCommands(string topic, byte[] msgContent, bool satisfiedMachines =true)
        {
// for "text protocol" we need new this class to store the data from the JSON text data
            if (topic == _textControlTopic)
            {
                // A message is handled by at most one branch, chosen by exact topic match; any
                // other topic is ignored.
                SparkDataPayload dataCollection = new SparkDataPayload();

                try
                {
                    // first we need to deserialize the list of Metrics from JSON 
                    dataCollection = JsonConvert.DeserializeObject<SparkDataPayload>(Encoding.UTF8.GetString(msgContent));
                }
                catch (Exception e)
                {
// e.g. in development of the C#-HC some JSON NCMDs are send with missing "," in elements 
                    OnLogFunction(myDeviceName, "except:" + e.Message, Constants_Enums.eLogLevel.Error);
                    OnErrorFunction(false, myDeviceName, e.Message);
                    // Malformed JSON drops the whole message, so none of its metrics run.
                    return;
                }
                // Names not in cmds, and metrics whose datatype differs from the registered one,
                // are skipped with no log or error.
                foreach (SparkPlugMetricClass metric in dataCollection.metrics)
                {
                    if (cmds.ContainsKey(metric.name))
                    {
                        // Checks run in this order and the first match wins: system error (log
                        // only), machines not satisfied, automation disabled. Commands with
                        // allowedInError pass all three. OnGetSystemState must be assigned before
                        // commands arrive; true means the system is OK.
                        if (!OnGetSystemState() && !cmds[metric.name].allowedInError)
                        {
                            // sending an Error would result in an endless loop, so we just log and dont do anything
                            OnLogFunction(myDeviceName, metric.name + " refused due to system error.", Constants_Enums.eLogLevel.Info);
                        }
                        else if (!cmds[metric.name].allowedInError && !satisfiedMachines)
                        {
// will result in error to controller
                            OnErrorFunction(false, myDeviceName,metric.name + " was not executed since the system must be initialized and idle.");
                        }
                        else if (!cmds[metric.name].allowedInError && !m_preferences.Options.EnableAutomation)
                        {
// will result in error to controller
                            OnErrorFunction(false, myDeviceName,metric.name + " is not allowd, automation functionality is disabled by configuration.");
                        }
                        else if (cmds[metric.name].SparkPlugMetric.datatype == metric.datatype)
                        {
                            // Template values arrive as JSON and are decoded into a template
                            // first. Every other datatype is passed as Json.NET deserialized it;
                            // whole numbers, for example, arrive as long.
                            if(metric.datatype == (int)Sparkplug.Protobuf.Payload.Types.DataType.Template)
                            {
                                cmds[metric.name].cmdCallback(Helper.JSON_decodeToTemplate(metric.value));
                            }
                            else
                            {
                                // The callback's return value is ignored.
                                cmds[metric.name].cmdCallback(metric.value);
                            }
                            // Counts only commands whose callback ran, not refused or mismatched
                            // ones.
                            countSequenceCounter();

                            OnLogFunction(myDeviceName, metric.name + " set to new value: " + metric.value, Constants_Enums.eLogLevel.Info);
                        }
                    }                   
                }
            }

            if (topic == _spControlTopic)
            {
                // In this path a stalled system drops the command without logging. The automation
                // check applies to every command, including those with allowedInError.
                Payload pLoad = SparkplugProtoConverters.ConvertIncommingPayload(msgContent);

                foreach (Payload.Types.Metric metric in pLoad.Metrics)
                {
                    String _name = metric.Name;    // Name of the metric we need to decode
                    UInt32 _dataType = metric.Datatype;  // datatype of the metric

                    // Evaluated once per metric before the name lookup, so OnGetSystemState is
                    // called even for unknown names.
                    bool _stalled = !OnGetSystemState();

                    if (cmds.ContainsKey(_name))
                    {
                        // The registered datatype is Int32 and the wire datatype is UInt32; both
                        // are compared as long.
                        if (cmds[_name].SparkPlugMetric.datatype == (long)_dataType)
                        {
                            if (_stalled && !cmds[_name].allowedInError) { continue; }
                            if (!m_preferences.Options.EnableAutomation)
                            {
                                OnErrorFunction(false, myDeviceName, _name + " is not allowd, automation functionality is disabled by configuration.");
                            }
                            else
                            {
                                if (metric.Datatype == (int)Sparkplug.Protobuf.Payload.Types.DataType.Template)
                                {
                                    // A template is passed whole. For other datatypes sparkValue
                                    // yields a SparkPlugMetricClass, and only its value is passed.
                                    cmds[_name].cmdCallback(SparkplugProtoConverters.sparkValue(metric));
                                }
                                else
                                {
                                    cmds[_name].cmdCallback(((SparkPlugMetricClass)SparkplugProtoConverters.sparkValue(metric)).value);
                                }
                                countSequenceCounter();

                                // sparkValue converts the metric a second time just for the log
                                // text.
                                OnLogFunction(myDeviceName, _name + " set to new value: " + SparkplugProtoConverters.sparkValue(metric), Constants_Enums.eLogLevel.Info);
                            }
                        }
                        else
                        {
                            OnLogFunction(myDeviceName, "Invalid datatype in command", Constants_Enums.eLogLevel.Warn);
                        }
                    }
                    else
                    {
                        OnLogFunction(myDeviceName, "Key " + _name + " not in commands", Constants_Enums.eLogLevel.Warn);
                    }

                }
            }
        }

        /// <summary>
        /// After each executed command, increments the received-sequence property if that property
        /// is licensed. Example: a stored 41 becomes 42 and is flagged for sending. A null stored
        /// value converts to 0, so the first count gives 1, and 4294967295 wraps to 0.
        /// </summary>
        protected void countSequenceCounter()
        {
            // count sequencenumber
            if (properties.ContainsKey(Names.Node_Metrics["PropRecSeq"][Names.isExtended]))
            {
                UInt32 seqCounter = Convert.ToUInt32(properties[Names.Node_Metrics["PropRecSeq"][Names.isExtended]].SparkPlugMetric.value);
                seqCounter++;
                setProperty(Names.Node_Metrics["PropRecSeq"][Names.isExtended], seqCounter);
            }
        }

        // will be overridden by higher class
        public virtual void Start()
        {
        }

        // will be overridden by higher class
        public virtual void Stop()
        {
        }

        /// <summary>
        /// Sends each property whose change flag is set exactly once, because GetSpmValueChangeFlag
        /// clears the flag. In distributed mode the changes go out on this device's data topic.
        /// Otherwise they are appended to nodeCollection with "/" plus the device name. Low-memory
        /// properties are copied into dataSelection in both modes.
        /// </summary>
        public virtual void sendProperties(SparkDataPayload dataSelection, SparkDataPayload nodeCollection)
        {
            SparkDataPayload localSpd = new SparkDataPayload();

            // check if the properties need to be send
            foreach (KeyValuePair<string, MetricClassAppProperty> pair in properties)
            {
                if (pair.Value.isReadyToSend())   // send the status if the status changed
                {
                    SparkPlugMetricClass spm = pair.Value.GetSpmValueChangeFlag();
                    try
                    {
                        // distributed mode version will send messages for every device
                        if (m_preferences.Function.DistributedMode)
                        {
                            localSpd.metrics.Add(spm);
                        }
                        else
                        {
                            nodeCollection.metrics.Add(new SparkPlugMetricClass(spm.name, spm.datatype, spm.value));

                            // Manipulate the name of the metric to add the Device name. The external app needs to interpret that
                            // i.e. change the Device namespace for a specifice device instance (index)
                            nodeCollection.metrics[nodeCollection.metrics.Count - 1].name = spm.name + "/" + myDeviceName;
                        }

                        // send resources (aka proterties) for low memory systems which are needed in most cases
                        if (pair.Value.isForLowMemoryTopic())
                        {
                            // A new metric object, so the suffix leaves the stored metric's name
                            // unchanged.
                            dataSelection.metrics.Add(new SparkPlugMetricClass(spm.name + "/" + myDeviceName, spm.datatype, spm.value));
                        }
                    }
                    catch (Exception e)
                    {
                        OnLogFunction("updateProperties", "Add Metrics that are ready to send." + e.Message, Constants_Enums.eLogLevel.Info);
                    }
                }
            }
            // Only send updates if there is something to send
            if (localSpd.metrics.Count > 0)
            {
                // set sequence number
                localSpd.seq = m_sequenceCounter.getSequenceId();

                // The sequence number is drawn only when there is something to publish, so this
                // device's data messages carry consecutive numbers. Both transports carry the same
                // seq.
                if (m_preferences.MqttSetup.UseStandardMqtt)
                {
                    string update = JsonConvert.SerializeObject(localSpd);
                    m_transportLayer.sendBytes(_textDataTopic, Encoding.UTF8.GetBytes(update), m_preferences.MqttSetup.RetainDataMessages);
                }
                if (m_preferences.MqttSetup.UseSparkplugProtobuf)
                {
                    // Catch Exception due to some bug in the implementation
                    try
                    {
                        // A conversion or send failure is only logged at Info; the text copy has
                        // already been sent.
                        Byte[] data = SparkplugProtoConverters.Convert(localSpd);
                        m_transportLayer.sendBytes(_spDataTopic, data, m_preferences.MqttSetup.RetainDataMessages);
                    }
                    catch (Exception e)
                    {
                        OnLogFunction("updateProperties", "Send Metrics (proto)." + e.Message, Constants_Enums.eLogLevel.Info);

                    }
                }
            }
        }

        /// <summary>
        /// Matches either control topic. init builds both topics whichever transports are enabled.
        /// </summary>
        public virtual bool isControlTopic(string topic)
        {
            return _spControlTopic == topic || _textControlTopic == topic;
        }

        /// <summary>
        /// Forces the property out with the next sendProperties even though its value did not
        /// change. Unknown names are ignored.
        /// </summary>
        public virtual void echoProperty(string _property)
        {
            if (properties.ContainsKey(_property))
            {
                properties[_property].HasValueChanged = true;
            }
        }

        /// <summary>
        /// This only sets the low-memory flag through sendProperty. value must be a bool unless the
        /// property is one of the IsOk names.
        /// </summary>
        public virtual void addProperty(string _property, object value)
        {
            if (properties.ContainsKey(_property))
            {
                properties[_property].sendProperty(value);
            }
        }

        /// <summary>
        /// Must run before any send or parse call, because it sets the topics and the shared
        /// preferences and transport. Example with group "G", machine "M" and device "FakedDevice":
        /// "spBv1.0/G/DCMD/M/FakedDevice" and "LanreFen1.0/G/DCMD/M/FakedDevice".
        /// </summary>
        public virtual void init(SparkPreferences preferences, MqttBaseClass transportLayer)
        {
            // Create the topics on which the device must publish and subscribe when sending data to the
            // external system
            _textBirthTopic = Constants_Enums.lanrefen_protocolversion + preferences.MqttSetup.Group_id + "/DBIRTH/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;
            _textDeathTopic = Constants_Enums.lanrefen_protocolversion + preferences.MqttSetup.Group_id + "/DDEATH/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;
            _textControlTopic = Constants_Enums.lanrefen_protocolversion + preferences.MqttSetup.Group_id + "/DCMD/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;
            _textDataTopic = Constants_Enums.lanrefen_protocolversion + preferences.MqttSetup.Group_id + "/DDATA/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;

            _spBirthTopic = Constants_Enums.sp_topicNamespace + preferences.MqttSetup.Group_id + "/DBIRTH/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;
            _spDeathTopic = Constants_Enums.sp_topicNamespace + preferences.MqttSetup.Group_id + "/DDEATH/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;
            _spControlTopic = Constants_Enums.sp_topicNamespace + preferences.MqttSetup.Group_id + "/DCMD/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;
            _spDataTopic = Constants_Enums.sp_topicNamespace + preferences.MqttSetup.Group_id + "/DDATA/" + preferences.MqttSetup.Machine_id + "/" + myDeviceName;

            // Overwrites the static fields for every device instance.
            m_preferences = preferences;
            m_transportLayer = transportLayer;

            // subscribe to the device control topic - plain MQTT commands same as Sparkplug with JSON text encoding
            if (m_preferences.MqttSetup.UseStandardMqtt)
            {
                // Only the control topics of enabled transports are subscribed here.
                transportLayer.subscribeDevice(_textControlTopic);
            }
            if (m_preferences.MqttSetup.UseSparkplugProtobuf)
            {
                transportLayer.subscribeDevice(_spControlTopic);
            }
        }

        /// <summary>
        /// The base device always reports itself satisfied.
        /// </summary>
        public virtual bool isSatisfied()
        {
            return true;
        }
    }

    /// <summary>
    /// Sequence counter for data payloads. It yields 0, 1, ..., 255 and then 0 again.
    /// </summary>
    public class m_sequenceManagement
    {
        private short sequenceId;

        public m_sequenceManagement()
        {
            sequenceId = 0;
        }

        // returns the current sequence number, wrapping from 255 back to 0
        public short getSequenceId()
        {
            // Returns the value before incrementing, so the first call returns 0. After a call
            // returns 255 the counter resets, and the next call returns 0.
            short currentId = sequenceId;
            sequenceId++;
            if (sequenceId > 255)
            {
                sequenceId = 0;
            }
            return currentId;
        }
    }
}
