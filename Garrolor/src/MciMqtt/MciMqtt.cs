/*
 * Bridges an MQTT broker to the OPC UA node manager. Init stores the preferences and node manager,
 * connects a managed client subscribed to node and device birth and data topics, and then starts a
 * worker thread. The receive callback only queues each message, and the worker parses its JSON
 * payload: birth messages create nodes and cache each metric's JSON in BIRTHMetricsJObject and in
 * commands, and data messages, accepted once any birth has been seen, push new values into
 * existing nodes. The Send methods build outgoing command payloads from those cached birth
 * entries, so a command can be sent only after the matching birth has been processed. Shutdown
 * completes the queue, stops the client and joins the worker.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Protocol;
using Garrolor.MCI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Core;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Garrolor.MCI.MetricCategories;

namespace MciMqtt
{
    public static class MciMqtt
    {
        /// <summary>
        /// These defaults hold only until connectToBroker overwrites them from the preferences.
        /// </summary>
        public static string HostAddress ="127.0.0.1";
        public static int Port =  1883;
        public static string ClientId = "MCIOPC";
        public static bool UseAuthentication=false;
        public static string Username = "";
        public static string Password = "";
        public static bool UseSecurity=false;

        public static string CertificatePath = "";
        public static bool IgnoreCertificateRevocationErrors = true;
        public static bool IgnoreCertificateChainErrors = true;
		public static bool UseTls = false;
        public static bool AllowUntrustedCertificates = true;
        public static bool AcceptAnyCert = false;

        /// <summary>
        /// Wildcard defaults; connectToBroker replaces all four with topics narrowed to the
        /// configured group and machine id before subscribing.
        /// </summary>
        public static string NdataTopic = "LanreFen1.0/+/NDATA/#";
        public static string NbirthTopic = "LanreFen1.0/+/NBIRTH/#";
        public static string DdataTopic = "LanreFen1.0/+/DDATA/#";
        public static string DbirthTopic = "LanreFen1.0/+/DBIRTH/#";


        /// <summary>
        /// Unbounded hand-off from the MQTT callback to the worker thread; calling CompleteAdding
        /// in Shutdown is what ends the worker loop.
        /// </summary>
        public static BlockingCollection<MqttApplicationMessage> ReceivedQueue = new BlockingCollection<MqttApplicationMessage>();
        public static IManagedMqttClient mqttClient;
        public static Thread MessageQueueThread = null;
        public static Action OnEndofMeasurementRoutine = null;
        /// <summary>
        /// Set by Init; connectToBroker reads every broker setting from it, so Connect has to run
        /// after Init has assigned it.
        /// </summary>
        private static SparkPreferences preferences = null;
        /// <summary>
        /// Set to true by the first birth message of any device, not per device; data messages that
        /// arrive before it are dropped.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Worker loop on MessageQueueThread that handles one message at a time, in arrival order.
        /// </summary>
        private static void ProcessMessageQueue()
        {
            while (true)
            {
                MqttApplicationMessage msg;
                // Blocks until an item is available; it returns false only once the queue is
                // marked complete and empty, which is the exit path after Shutdown.
                if (!ReceivedQueue.TryTake(out msg, Timeout.Infinite))
                {
                    return;
                }
                // Any exception, such as bad JSON, a missing key or a failed parse, is logged and
                // the loop moves on to the next message.
                try
                {
                string body = string.Empty;
                string deviceName;
                // Decodes only the segment's window of the underlying array, because the segment
                // need not start at offset 0 or span the whole buffer.
                body = System.Text.Encoding.UTF8.GetString(msg.PayloadSegment.Array, msg.PayloadSegment.Offset, msg.PayloadSegment.Count);

                JToken parms = JsonConvert.DeserializeObject<JToken>(body);
                // A payload whose single metric has a name containing "Echo" is skipped before it
                // is even logged.
                if (parms["metrics"].Count()==1)
                {
                    if(parms["metrics"][0]["name"].ToString().Contains("Echo"))
                    {
                        continue;
					}
                }
				log.Add(msg.Topic);
                log.Add(body);

                // The device name is the last topic segment, so ".../DDATA/<machine>/Press1" gives
                // "Press1"; node-level topics use "Node", the key the Send methods map to the node
                // command topic.
                deviceName = msg.Topic.Split('/').Last();
                if (msg.Topic.Contains("NBIRTH") || msg.Topic.Contains("NDATA"))
                {
                    deviceName = "Node";
				}
				// "BIRTH" matches both NBIRTH and DBIRTH, and it is tested before "DATA", so birth
				// topics never reach the data branch.
				if (msg.Topic.Contains("BIRTH"))
                {
                    // Holds the body of the most recent birth message from any device, overwritten
                    // each time.
                    DBIRTHJsonString = body;
                    //Add the device to the static BIRTHMetrics so the DATA method can update the values
                    if (!BIRTHMetricsJObject.ContainsKey(deviceName))
                    {
                        // On a repeated birth the existing dictionary is kept, so cached entries
                        // are overwritten by name rather than cleared.
                        BIRTHMetricsJObject.Add(deviceName, new Dictionary<string, JToken>());
                    }
					//Add the node to the address space
					MciOpcMetrics dev = new MciOpcMetrics();
					dev.DeviceName = deviceName;
					dev.TypeOfMetric = MetricType.Property;
                    dev.Metrics = new List<MciOpcMetric>();

					//Update the address space
                    foreach (JToken message in parms["metrics"])
                    {
                        // The metric's JSON is cached under its full name, for example
                        // "DCon/Start", before classification, so metrics skipped below are still
                        // cached.
                        string metricName = message["name"].ToString();
                        //Save the json object in case a COMMAND came in. Then it is easy to send back the original 
                        BIRTHMetricsJObject[deviceName][metricName] = message;

                        // Classification is by substring: "Prop" gives a property and "NCon" or
                        // "DCon" a command, while any other metric gets no node. Each metric
                        // copies the type current at its own step, and dev ends with the type of
                        // the last classified metric.
                        if (metricName.Contains("Prop"))
                        {
                            dev.TypeOfMetric = MetricType.Property;
                        }
                        else if(metricName.Contains("NCon")||metricName.Contains("DCon"))
                        {
                            dev.TypeOfMetric = MetricType.Command;
                        }
                        else
                        {
                            continue;
						}
						// names[1] is the segment after the first '/', so "Prop/Speed" gives
						// "Speed". A name without '/' throws here, and the outer handler then
						// drops the rest of this birth message.
						string[] names = metricName.Split('/');
						string currentMetricName = names[1];
						int dataType = int.Parse(message["datatype"].ToString());
						JToken valueArray = message["value"];
						object value = valueArray.ToObject<object>();
						// A template metric becomes its own node at once, with one child per entry
						// of its nested "metrics" array and its birth JSON kept in JsonData; it
						// goes into neither dev.Metrics nor commands.
						if(dataType == (int)MCIDataType.MciTemplate)
						{
							MciOpcTemplateMetric metric = new MciOpcTemplateMetric();
							metric.Name = currentMetricName;
							metric.DeviceName = deviceName;
							metric.TypeOfMetric = dev.TypeOfMetric;
							metric.JsonData = message;
							foreach (JToken t in valueArray["metrics"])
							{
                                string tMetricName = t["name"].ToString();
                                int tdataType = int.Parse(t["datatype"].ToString());
								JToken tvalueArray = t["value"];
								object tvalue = tvalueArray.ToObject<object>();
								MciOpcMetric tval = new MciOpcMetric();
								tval.Name = tMetricName;
								tval.Value = tvalue;
								tval.DataType = tdataType;
								metric.Metrics.Add(tval);
							}
							nodeManager.AddATemplateNode(metric);
						}
						else
						{
							MciOpcMetric metric = new MciOpcMetric();
							metric.Name = currentMetricName;
							metric.TypeOfMetric = dev.TypeOfMetric;
							metric.Value = value;
							metric.DataType = dataType;
							dev.Metrics.Add(metric);
							// Command metrics are registered under "device.shortName", for example
							// "Press1.Start", together with the full metric name and datatype,
							// which is the key SendCommand looks up.
							if (dev.TypeOfMetric == MetricType.Command)
							{
								commands[deviceName + "." + metric.Name] = new garrolor.mci.opc.server.mqtt.MciCommand() { name = metricName, datatype = dataType };
							}
						}
                    }
                    // A device whose birth holds only template or unclassified metrics gets no
                    // plain device node.
                    if (dev.Metrics.Count > 0)
					{
						nodeManager.AddANode(dev);
                    }

                    // Set after any birth that gets this far, even one that added no nodes.
                    initialized = true;
				}
				//Now process the data
				else if (msg.Topic.Contains("DATA"))
				{
					// Data received before any birth is discarded rather than held for later.
					if (!initialized)
					{
						continue;
					}
					foreach (JToken message in parms["metrics"])
					{
						string metricName = message["name"].ToString();

						// Only "Prop" metrics update values; any other metric in a data message is
						// ignored.
						if (metricName.Contains("Prop"))
						{
							string[] names = metricName.Split('/');
							string currentMetricName = names[1];
							int dataType = int.Parse(message["datatype"].ToString());
							JToken valueArray = message["value"];
							if(dataType == (int)MCIDataType.MciTemplate)
							{
								JToken metrics = valueArray["metrics"];
								foreach (JToken t in metrics)
								{
									JToken tvalueArray = t["value"];
									object tvalue = tvalueArray.ToObject<object>();
									Debug.WriteLine(string.Format("{0} - {1}", names, t["name"]));
									// Each template member is addressed by device, template name
									// and member name.
									nodeManager.SetPropertyTemplateValue(deviceName, currentMetricName, t["name"].ToString(), tvalue);
								}
							}
							else
							{
								object value = valueArray.ToObject<object>();

								nodeManager.SetPropertyValue(deviceName, currentMetricName, value);
								Debug.WriteLine($"SetPropertyValue: {deviceName}, {currentMetricName}, {value}");
							}

						}
					}
				}
                }
                catch (Exception ex)
                {
                    log.Add("Failed to process message on topic " + msg.Topic);
                    log.Add(ex.Message);
                }
            }
        }
        /// <summary>
        /// Only queues the message, so JSON parsing and node updates run on the worker thread
        /// instead of the client's receive path.
        /// </summary>
        static Task OnClientMessageReceivedCallback(MqttApplicationMessageReceivedEventArgs arg)
        {
            var payload = arg.ApplicationMessage.PayloadSegment;
            ReceivedQueue.Add(arg.ApplicationMessage);
            return Task.CompletedTask;
        }
        /// <summary>
        /// This function just changes the value and adds the metric to the payload
        /// </summary>
        /// <param name="device"></param>
        /// <param name="name"></param>
        /// <param name="datatype"></param>
        /// <param name="value"></param>
        public static void SendSimpleCommand(string device, string name, uint datatype, object value)
        {
            // Edits the metric's cached birth JSON in place and publishes it, so the cached token
            // keeps the last value sent.
            string topic = string.Empty;
            string metricName = string.Empty;
            // "Node" selects the node command topic and the "NCon/" prefix; any other device gets
            // cmdDeviceTopic plus "/device" and "DCon/", so device "Press1" with name "Start"
            // looks up "DCon/Start".
            if(device == "Node")
            {
                topic = cmdNodeTopic;
                metricName = "NCon/" + name;
			}
            else
            {
                topic = cmdDeviceTopic + "/" + device;
                metricName = "DCon/" + name;
			}
			// Throws KeyNotFoundException to the caller when no birth has cached this device or
			// metric.
			JToken firstMetric = BIRTHMetricsJObject[device][metricName];
			//Change the desired value
			var ret = firstMetric;
			var opcValue = MciOpcConverters.ConvertDataValue(value, datatype, -1);
			ret["value"] =  opcValue;
			//Now send it!
			var sendObj = JObject.Parse("{\"metrics\":[]}");
			((JArray)sendObj["metrics"]).Add(firstMetric);
			// The payload is {"metrics":[metric]}: a single metric carrying its birth fields and
			// the new value.
			byte[] bytesSend = Encoding.UTF8.GetBytes(sendObj.ToString());
			MqttApplicationMessage messageSend = new MqttApplicationMessageBuilder()
				.WithTopic(topic)
				.WithPayload(bytesSend)
				.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
				.WithRetainFlag(false)
				.Build();
			// Not awaited; the managed client queues the message and publishes it with QoS 1 once
			// it is connected.
			mqttClient.EnqueueAsync(messageSend);
		}
		/// <summary>
		/// Overwrites the named members of a cached template birth entry, then publishes the whole
		/// template, so members missing from metrics go out with their cached values.
		/// </summary>
		public static void SendTemplateCommand(string device, string name, garrolor.mci.opc.server.mqtt.MciCommandMetrics metrics)
		{
			string topic = string.Empty;
			string metricName = string.Empty;
			if (device == "Node")
			{
				topic = cmdNodeTopic;
				metricName = "NCon/" + name;
			}
			else
			{
				topic = cmdDeviceTopic + "/" + device;
				metricName = "DCon/" + name;
			}
            //Template command has multiple metrics, and we get the whole set back
            JToken jObj = BIRTHMetricsJObject[device][metricName];
            foreach(var metric in metrics.metrics)
            {
                // Each supplied member is converted with its own datatype before being written
                // into the matching cached member.
                var opcValue = MciOpcConverters.ConvertDataValue(metric.value, (uint)metric.datatype, -1);
                //Now update it with the new values
                var ret = jObj["value"]["metrics"]
                        .FirstOrDefault(x => x["name"].Value<string>() == metric.name);
                ret["value"] = opcValue;
            }
			//Now send it!
			var sendObj = JObject.Parse("{\"metrics\":[]}");
			((JArray)sendObj["metrics"]).Add(jObj);
			byte[] bytesSend = Encoding.UTF8.GetBytes(sendObj.ToString());
			MqttApplicationMessage messageSend = new MqttApplicationMessageBuilder()
				.WithTopic(topic)
				.WithPayload(bytesSend)
				.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
				.WithRetainFlag(false)
				.Build();
			mqttClient.EnqueueAsync(messageSend);
        }
        /// <summary>
        /// Read the command from the DBIRTH and change the value bnefore publishing it
        /// </summary>
        /// <param name="device"></param>
        /// <param name="command"></param>
        /// <param name="value"></param>
        public static void SendCommand(string device, string command, object value)
        {
            // Unlike the other two senders, this one builds its payload from the commands
            // registry, so it carries only the name, datatype and value of the registered command.
            string topic = string.Empty;
            if (device == "Node")
            {
                topic = cmdNodeTopic;
            }
            else
            {
                topic = cmdDeviceTopic + "/" + device;
            }
            // The key matches the one built during birth handling, for example "Press1.Start".
            var key = device + "." + command;
            var bob = commands[key];
            // Writes into the registry entry itself, so the entry keeps the last value sent.
            bob.value = value;
            garrolor.mci.opc.server.mqtt.MciCommandMetrics cmd = new garrolor.mci.opc.server.mqtt.MciCommandMetrics() { metrics = new List<garrolor.mci.opc.server.mqtt.MciCommand>() { bob } };
            string jsonCmd = JsonConvert.SerializeObject(cmd);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonCmd);
            MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(bytes)
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                .WithRetainFlag(false)
                .Build();
            mqttClient.EnqueueAsync(message);
        }

        /// <summary>
        /// Initialize the variables from the persisted setting file
        /// </summary>
        /// <param name="pref"></param>
        public static void Init(SparkPreferences pref, MciOpcNodeManager nm)
        {
            // The node manager and preferences are assigned before Connect because both
            // connectToBroker and the birth handler use them; a null pref falls back to default
            // settings.
            nodeManager = nm;
            preferences = pref ?? new SparkPreferences();
            Connect();
            // Started after Connect returns; messages that arrive earlier wait in ReceivedQueue.
            MessageQueueThread = new Thread(ProcessMessageQueue);
            MessageQueueThread.Start();
        }
        public static void Shutdown()
        {
            // After this call the worker drains whatever is still queued and then leaves its loop.
            ReceivedQueue.CompleteAdding();
            if (mqttClient != null)
            {
                disconnectFromBroker().Wait();
            }
            // Waits until the worker has finished the remaining queued messages.
            MessageQueueThread.Join();
        }

		#region Connect to MQTT Broker
		/// <summary>
		/// Blocks on the async setup; any exception is logged and swallowed, so Init still starts
		/// the worker after a failed setup.
		/// </summary>
		public static void Connect()
		{
			try
			{
				connectToBroker().GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				log.Add("Connection failed with an exception.");
				log.Add(ex.Message);
				log.Add(ex.StackTrace);
				if (ex.InnerException != null)
				{
					log.Add(ex.InnerException.Message);
				}
			}
		}
        static async Task connectToBroker()
        {
			HostAddress = preferences.MqttSetup.Broker;
			Port = preferences.MqttSetup.Port;
			ClientId = preferences.MqttSetup.Machine_id + "-MCIOPC";
            Username = preferences.MqttSetup.Username;
            Password = preferences.MqttSetup.Password;
            // Credentials are sent when either the username or the password is non-empty.
            UseAuthentication = !string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password);
            UseSecurity = preferences.MqttSetup.UseTLS;
            UseTls = preferences.MqttSetup.UseTLS;
            CertificatePath = preferences.MqttSetup.CertificatePath;
            IgnoreCertificateRevocationErrors = preferences.MqttSetup.IgnoreCertificateRevocationErrors;
            IgnoreCertificateChainErrors = preferences.MqttSetup.IgnoreCertificateChainErrors;
            AllowUntrustedCertificates = preferences.MqttSetup.AllowUntrustedCertificates;
			// Node birth and data topics match this machine id exactly, while the device topics
			// end in "/#" to match every device under it; command topics carry no wildcard because
			// the device name is appended when sending.
			string rootTopic = "LanreFen1.0";
			NbirthTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/NBIRTH/" + preferences.MqttSetup.Machine_id;
			NdataTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/NDATA/" + preferences.MqttSetup.Machine_id;
			DbirthTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/DBIRTH/" + preferences.MqttSetup.Machine_id + "/#";
			DdataTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/DDATA/" + preferences.MqttSetup.Machine_id + "/#";
			cmdNodeTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/NCMD/" + preferences.MqttSetup.Machine_id;
			cmdDeviceTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/DCMD/" + preferences.MqttSetup.Machine_id;

			
			log.Add("Broker Address: " + HostAddress);
            log.Add($"Broker Port: {Port}");
            log.Add("Client ID: " + ClientId);
            log.Add("Topic: " + NbirthTopic);
            log.Add("Topic: " + NdataTopic);

            log.Add("Topic: " + DbirthTopic);
            log.Add("Topic: " + DdataTopic);

            var optionsBuilder = new MqttClientOptionsBuilder();

            // An unspecified address family lets name resolution choose IPv4 or IPv6.
            optionsBuilder.WithTcpServer(HostAddress, Port, System.Net.Sockets.AddressFamily.Unspecified);
            optionsBuilder.WithClientId(ClientId);
            optionsBuilder.WithCleanSession(true);
            if (UseAuthentication)
            {
                log.Add("User Name: " + Username);
                optionsBuilder.WithCredentials(Username, Password);
            }
            // TLS options are added only when UseTLS is set in the preferences.
            if (UseSecurity)
            {
                log.Add("Creating Security Options...");
                if (UseSecurity)
                {
                    // The certificate from CertificatePath is passed as a client certificate; if
                    // it can't be read this is null.
                    var brokerCert = ReadCertificateWithLogging(CertificatePath);
                    MqttClientTlsOptions tlsOptions = new MqttClientTlsOptions();

                    optionsBuilder.WithTlsOptions(o =>
                    {
                        o.WithIgnoreCertificateRevocationErrors(IgnoreCertificateRevocationErrors);
                        o.WithIgnoreCertificateChainErrors(IgnoreCertificateChainErrors);
                        o.WithClientCertificates(new List<X509Certificate2> {
                            brokerCert
                        });
                        o.UseTls(UseTls);
                        o.WithAllowUntrustedCertificates(AllowUntrustedCertificates);
                        // Restricts the handshake to TLS 1.2 or 1.3.
                        o.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);
                        o.Build();
                    });
                }
                else
                {
                    if (AcceptAnyCert)
                    {
						optionsBuilder.WithTlsOptions(o =>
                        {
                            o.WithIgnoreCertificateRevocationErrors(IgnoreCertificateRevocationErrors);
                            o.WithIgnoreCertificateChainErrors(IgnoreCertificateChainErrors);
                            o.WithCertificateValidationHandler(_ => true);
                            o.UseTls(UseTls);
                            o.WithAllowUntrustedCertificates(AllowUntrustedCertificates);
                            o.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);
                            o.Build();
                        });
                    }
                    else
                    {
						optionsBuilder.WithTlsOptions(o =>
                        {
                            o.WithIgnoreCertificateRevocationErrors(IgnoreCertificateRevocationErrors);
                            o.WithIgnoreCertificateChainErrors(IgnoreCertificateChainErrors);
                            o.UseTls(UseTls);
                            o.WithAllowUntrustedCertificates(AllowUntrustedCertificates);
                            o.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);
                            o.Build();
                        });
                    }
                }
                log.Add("Security Options Created");
            }
            log.Add("Create Client Object");
            // A managed client keeps reconnecting on its own after a connection drops.
            mqttClient = new MqttFactory().CreateManagedMqttClient();

            log.Add("Build Options");
            // After a lost connection the client waits 60 seconds before each reconnect attempt.
            var options = new ManagedMqttClientOptionsBuilder()
                .WithAutoReconnectDelay(TimeSpan.FromSeconds(60))
                .WithClientOptions(optionsBuilder.Build())
                .Build();

            log.Add("Set up event handlers.");

            mqttClient.ConnectedAsync += OnClientConnectedCallback;
            mqttClient.ConnectingFailedAsync += OnClientConnectingFailedCallback;
            mqttClient.DisconnectedAsync += OnClientDisconnectedCallback;
            // Every received message goes through OnClientMessageReceivedCallback into
            // ReceivedQueue.
            mqttClient.ApplicationMessageReceivedAsync += OnClientMessageReceivedCallback;

            var topicList = new List<MQTTnet.Packets.MqttTopicFilter>() {
                new MQTTnet.Packets.MqttTopicFilter(){ //will fail but might be OK at times
                    Topic= NbirthTopic},
                new MQTTnet.Packets.MqttTopicFilter(){
                    Topic = NdataTopic},
                new MQTTnet.Packets.MqttTopicFilter(){ //will fail but might be OK at times
                    Topic= DbirthTopic},
                new MQTTnet.Packets.MqttTopicFilter(){
                    Topic = DdataTopic}
            };
            // The managed client accepts these filters before it is started.
            await mqttClient.SubscribeAsync(topicList);

            log.Add("Connect...");

            // Starts the managed connection; the outcome is reported later through the
            // ConnectedAsync and ConnectingFailedAsync handlers.
            await mqttClient.StartAsync(options);
            log.Add("Done");

        }
        /// <summary>
        /// The connect handlers are removed before StopAsync and the disconnect handler only after
        /// it, so the final disconnect is still logged.
        /// </summary>
        private static async Task disconnectFromBroker()
        {
            log.Add("Disconnect...");
            mqttClient.ConnectedAsync -= OnClientConnectedCallback;
            mqttClient.ConnectingFailedAsync -= OnClientConnectingFailedCallback;
            //This will log a "Disconnected"
            await mqttClient.StopAsync(true);

            mqttClient.DisconnectedAsync -= OnClientDisconnectedCallback;
            log.Add("Disconnected");
        }
        static Task OnClientConnectedCallback(MqttClientConnectedEventArgs arg)
        {
            log.Add("Client is Connected");
            return Task.CompletedTask;
        }


        static Task OnClientConnectingFailedCallback(ConnectingFailedEventArgs arg)
        {
            log.Add("Connection Failed: " + arg.Exception.Message);
            return Task.CompletedTask;
        }
        private static Task OnClientDisconnectedCallback(MqttClientDisconnectedEventArgs arg)
        {
            // Reports the disconnect reason and, when one is present, the exception message.
            var strResult = $"MQTT Disconnected: Reason is {arg.Reason}";
            if (arg.Exception != null)
            {
                strResult += $" - Exception: {arg.Exception.Message}";
            }
            log.Add($"{strResult}");

            return Task.CompletedTask;
        }
        /// <summary>
        /// Logs the certificate on success; on any read or parse failure it logs the error and
        /// returns null instead of throwing.
        /// </summary>
        static X509Certificate2 ReadCertificateWithLogging(string path)
        {
            log.Add("Reading Certificate...");
            try
            {
                var cert = ReadCertificate(path);
                log.Add("Done Reading Certificate");
                log.Add("Certificate Info: ");
                log.Add("-----------------------------------------------");
                log.Add(cert.ToString());
                log.Add("-----------------------------------------------");

                return cert;
            }
            catch (Exception ex)
            {
                log.Add("Error Reading Certificate");
                log.Add(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Reads the whole file into memory and throws if it is missing or not a valid certificate.
        /// </summary>
        static X509Certificate2 ReadCertificate(string path)
        {
            return new X509Certificate2(System.IO.File.ReadAllBytes(path));
        }
        #endregion
        /// <summary>
        /// Filled by birth handling with keys of the form "device.shortName" and read by
        /// SendCommand.
        /// </summary>
        public static garrolor.mci.opc.server.mqtt.MciCommands commands = new garrolor.mci.opc.server.mqtt.MciCommands();
        public static string DBIRTHJsonString = string.Empty;
        /// <summary>
        /// Maps device name to full metric name to that metric's birth JSON; the worker thread
        /// writes it and the Send methods read and edit it.
        /// </summary>
        public static Dictionary<string, Dictionary<string, JToken>> BIRTHMetricsJObject = new Dictionary<string, Dictionary<string, JToken>>();
        private static MciOpcNodeManager nodeManager = null;

		/// <summary>
		/// Both stay empty until connectToBroker builds them from the group and machine id.
		/// </summary>
		private static string cmdNodeTopic = string.Empty;
		private static string cmdDeviceTopic = string.Empty;
	}
}
