/*
 * Connects to an MQTT broker via MQTTnet's managed client, subscribes to node and device birth and
 * data topics built from the preferences, and passes each received JSON payload to NewMessage. The
 * broker callback only enqueues; a thread started by Init takes messages off one at a time, drops
 * single-metric echo messages and hands the rest on. The send methods fill in a stored metric or
 * command, wrap it in a metrics array and queue it on the node or device command topic. All state
 * is static; Init sets it up and must come first.
 */
using Core;
using garrolor.mci.opc.server.mqtt;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.PacketDispatcher;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MciMqtt
{
    public static class MciMqtt
    {
        /// <summary>
        /// Called on the queue thread, not on the broker's callback thread, with the topic, the
        /// parsed payload and the raw JSON text.
        /// </summary>
        public static Action<string, JToken, string> NewMessage;
        /// <summary>
        /// Created by connectToBroker; it stays null if connecting fails before that point, which
        /// Shutdown checks for.
        /// </summary>
        public static IManagedMqttClient mqttClient;
        // MQTT Client settings
        public static string HostAddress = "127.0.0.1";
        /// <summary>
        /// Each setting here except AcceptAnyCert is overwritten from preferences.MqttSetup by
        /// connectToBroker before the client is built.
        /// </summary>
        public static int Port = 1883;
        public static string ClientId = "MCIOPC";
        public static bool UseAuthentication = false;
        public static string Username = "";
        public static string Password = "";
        public static bool UseSecurity = false;
        public static string CertificatePath = "";
        public static bool IgnoreCertificateRevocationErrors = true;
        public static bool IgnoreCertificateChainErrors = true;
        //Used in 3.1.1 
        public static bool UseTls = false;
        //Used in 3.1.1
        public static bool AllowUntrustedCertificates = true;
        //For V3.1.1
        public static bool AcceptAnyCert = false;

        /// <summary>
        /// Wildcard defaults; connectToBroker replaces each one with a topic for the configured
        /// group and machine before subscribing.
        /// </summary>
        public static string NdataTopic = "LanreFen1.0/+/NDATA/#";
        public static string NbirthTopic = "LanreFen1.0/+/NBIRTH/#";

        public static string DdataTopic = "LanreFen1.0/+/DDATA/#";
        public static string DbirthTopic = "LanreFen1.0/+/DBIRTH/#";

        /// <summary>
        /// Unbounded hand-off from the broker callback (producer) to ProcessMessageQueue
        /// (consumer); Shutdown completes it to release the consumer.
        /// </summary>
        public static BlockingCollection<MqttApplicationMessage> ReceivedQueue = new BlockingCollection<MqttApplicationMessage>();
        public static Thread MessageQueueThread = null;

        public static Action OnEndofMeasurementRoutine = null;

        /// <summary>
        /// Cleared by Shutdown; the loop checks it only between messages, so on its own it cannot
        /// wake a blocked Take.
        /// </summary>
        private static bool isRunning = true;

        /// <summary>
        /// Runs on MessageQueueThread until Shutdown. Take blocks while the queue is empty; once
        /// CompleteAdding has been called and the queue is empty, it throws
        /// InvalidOperationException, which ends the loop. Messages still queued when isRunning
        /// turns false are left unhandled, since the loop stops at its next check.
        /// </summary>
        private static void ProcessMessageQueue()
        {
            while (isRunning)
            {
                MqttApplicationMessage nextMessage;
                try
                {
                    nextMessage = ReceivedQueue.Take();
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                // A message that can't be read or handled is logged and skipped, so the thread
                // goes on with the next one.
                try
                {
                    string json = Encoding.UTF8.GetString(nextMessage.Payload);
                    JToken payload = JsonConvert.DeserializeObject<JToken>(json);

                    // A payload without a metrics member throws here and is logged by the catch
                    // below. Only a payload with exactly one metric is checked, so
                    // {"metrics":[{"name":"Echo1"}]} is dropped without logging, while an echo
                    // metric sent together with others is passed on.
                    if(payload["metrics"].Count() == 1)
                    {
                        string metricName = payload["metrics"][0]["name"].ToString();
                        if(metricName.Contains("Echo"))
                        {
                            continue;
                        }
                    }

                    log.Add(nextMessage.Topic);
                    log.Add(json);

                    // Runs synchronously, so a slow handler delays every later message; a null
                    // NewMessage throws and is logged as a failure.
                    NewMessage(nextMessage.Topic, payload, json);
                }
                catch (Exception ex)
                {
                    log.Add("Failed to process message on topic " + nextMessage.Topic);
                    log.Add(ex.Message);
                }

            } // while(isRunning)
        } //private static void ProcessMessageQueue()

        private static Task OnClientMessageReceivedCallback(MqttApplicationMessageReceivedEventArgs arg)
        {
            //This method returns before all queued messages are processed.
            //It is critical to not block it
            ReceivedQueue.Add(arg.ApplicationMessage);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends one metric to the node (device "Node") or to the named device. For device "D1" and
        /// name "Speed", the metric key is "DCon/Speed" and the topic is cmdDeviceTopic + "/D1".
        /// The metric must already be in BIRTHMetricsJObject, or the dictionary throws
        /// KeyNotFoundException.
        /// </summary>
        public static void SendSimpleCommand(string device, string name, uint datatype, object value)
        {
            string commandTopic = string.Empty;
            string metricName = string.Empty;

            if (device == "Node")
            {
                commandTopic = cmdNodeTopic;
                metricName = "NCon/" + name;
            }
            else
            {
                commandTopic = cmdDeviceTopic + "/" + device;
                metricName = "DCon/" + name;
            }

            JToken msgJObject = BIRTHMetricsJObject[device][metricName];
            // Assigns into the token held in BIRTHMetricsJObject itself; the dynamic cast lets
            // JToken's implicit conversions choose the JSON type from the runtime type of value.
            msgJObject["value"] = (dynamic)value;

            // The payload has the form {"metrics":[<metric>]}, the same wrapper shape that
            // ProcessMessageQueue reads.
            JObject msgWrapper = JObject.Parse(@"{""metrics"":[]}");
            ((JArray)msgWrapper["metrics"]).Add(msgJObject);            

            byte[] jsonbytes = Encoding.UTF8.GetBytes(msgWrapper.ToString());

            var message = new MqttApplicationMessageBuilder()
                .WithTopic(commandTopic)
                .WithPayload(jsonbytes)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .WithRetainFlag(false)
                .Build();

            // The returned task is not awaited, so this method returns before the message is sent.
            mqttClient.EnqueueAsync(message);
        }

        /// <summary>
        /// Like SendSimpleCommand, but the stored metric is a template whose value holds a nested
        /// metrics array. Each incoming MciCommand is passed to converter with its value, its
        /// datatype and -1, and the result is written into the nested metric with the same name. A
        /// name with no nested match leaves target null, and the assignment then throws
        /// NullReferenceException.
        /// </summary>
        public static void SendTemplateCommand(string device, string name, MciCommandMetrics metrics, Func<object, uint, int, object> converter)
        {
            string commandTopic = string.Empty;
            string metricName = string.Empty;

            if (device == "Node")
            {
                commandTopic = cmdNodeTopic;
                metricName = "NCon/" + name;
            }
            else
            {
                commandTopic = cmdDeviceTopic + "/" + device;
                metricName = "DCon/" + name;
            }

            JToken msgJObject = BIRTHMetricsJObject[device][metricName];

            foreach (MciCommand metric in metrics.metrics)
            {
                var newVal = converter(metric.value, (uint)metric.datatype, -1);              
                var target = msgJObject["value"]["metrics"].FirstOrDefault(x => x["name"].Value<string>() == metric.name);

                target["value"] = (dynamic)newVal;
            }

            JObject msgWrapper = JObject.Parse(@"{""metrics"":[]}");
            ((JArray)msgWrapper["metrics"]).Add(msgJObject);

            byte[] jsonbytes = Encoding.UTF8.GetBytes(msgWrapper.ToString());

            var message = new MqttApplicationMessageBuilder()
                .WithTopic(commandTopic)
                .WithPayload(jsonbytes)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .WithRetainFlag(false)
                .Build();

            mqttClient.EnqueueAsync(message);
        }

        /// <summary>
        /// Builds the payload from the MciCommand registered in commands under
        /// "&lt;device&gt;.&lt;command&gt;", e.g. "Node.Reset", not from BIRTHMetricsJObject; a
        /// missing key throws before anything is sent. The value is set on that shared instance,
        /// and Newtonsoft serializes the list with the property names name, datatype and value,
        /// plus Name as null unless it is set.
        /// </summary>
        public static void SendCommand(string device, string command, object value)
        {
            string commandTopic = string.Empty;
            if (device == "Node")
            {
                commandTopic = cmdNodeTopic;
            }
            else
            {
                commandTopic = cmdDeviceTopic + "/" + device;
            }
            var cmd = commands[device + "." + command];
            cmd.value = value;
            MciCommandMetrics metrics = new MciCommandMetrics()
            {
                metrics = new List<MciCommand>()
                {                   
                     cmd
                }
            };
            string str = JsonConvert.SerializeObject(metrics);

            byte[] data = Encoding.UTF8.GetBytes(str);

            var message = new MqttApplicationMessageBuilder()
                .WithTopic(commandTopic)
                .WithPayload(data)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .WithRetainFlag(false)
                .Build();

            mqttClient.EnqueueAsync(message);
        }

        private static SparkPreferences preferences = null;
        private static bool initialized = false;



        public static MciCommands commands = new MciCommands();


        /// <summary>
        /// The outer key is the device name, or "Node" for the node itself; the inner key is the
        /// metric name with its NCon/ or DCon/ prefix. The send methods read these tokens and write
        /// values into them.
        /// </summary>
        public static Dictionary<string, Dictionary<string, JToken>> BIRTHMetricsJObject = new Dictionary<string, Dictionary<string, JToken>>();


        /// <summary>
        /// Set by connectToBroker; device commands append "/" plus the device name to
        /// cmdDeviceTopic.
        /// </summary>
        private static string cmdNodeTopic = string.Empty;
        private static string cmdDeviceTopic = string.Empty;


        /// <summary>
        /// A null pref falls back to default SparkPreferences. Connect logs and swallows failures,
        /// so the queue thread is started whether or not the connection attempt succeeded.
        /// </summary>
        public static void Init(SparkPreferences pref)
        {
            preferences = pref != null ? pref : new SparkPreferences();


            Connect();

            MessageQueueThread = new Thread(new ThreadStart(ProcessMessageQueue));
            MessageQueueThread.Start();
        }



        /// <summary>
        /// Order matters: isRunning is cleared and the queue completed first, so a Take blocked on
        /// an empty queue throws and the thread can exit. The broker disconnect is awaited, and
        /// then Join waits for the thread, which Init must have created.
        /// </summary>
        public static void Shutdown()
        {
            isRunning = false;
            ReceivedQueue.CompleteAdding();
            // A connection that failed before the client was created leaves nothing to stop.
            if (mqttClient != null)
            {
                disconnectFromBroker().Wait();
            }
            MessageQueueThread.Join();
        }

        /// <summary>
        /// Blocks until connectToBroker finishes. Exceptions are only logged, with the stack trace
        /// and the inner exception message, so callers cannot tell that connecting failed.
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



        /// <summary>
        /// Copies the broker settings from preferences, builds the topics, sets up TCP, credentials
        /// and optional TLS, creates the managed client, registers callbacks and subscriptions, and
        /// starts it. With Group_id "G" and Machine_id "M", the node topics are
        /// "LanreFen1.0/G/NBIRTH/M" and "LanreFen1.0/G/NDATA/M", and the device topics end in "M/#"
        /// so they match every device under the node. Commands go to "LanreFen1.0/G/NCMD/M" and
        /// "LanreFen1.0/G/DCMD/M", and the client ID is "M-MCIOPC".
        /// </summary>
        private static async Task connectToBroker()
        {


            HostAddress = preferences.MqttSetup.Broker;
            Port = preferences.MqttSetup.Port;
            ClientId = preferences.MqttSetup.Machine_id + "-MCIOPC";

            Username = preferences.MqttSetup.Username;
            Password = preferences.MqttSetup.Password;
            // Credentials are sent when either is set, as MqttRepresentive sends them.
            UseAuthentication = !string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password);

            UseSecurity = preferences.MqttSetup.UseTLS;
            UseTls = preferences.MqttSetup.UseTLS;
            CertificatePath = preferences.MqttSetup.CertificatePath;
            IgnoreCertificateRevocationErrors = preferences.MqttSetup.IgnoreCertificateRevocationErrors;
            IgnoreCertificateChainErrors = preferences.MqttSetup.IgnoreCertificateChainErrors;
            AllowUntrustedCertificates = preferences.MqttSetup.AllowUntrustedCertificates;

            string rootTopic = "LanreFen1.0";

            NbirthTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/NBIRTH/" + preferences.MqttSetup.Machine_id;
            NdataTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/NDATA/" + preferences.MqttSetup.Machine_id;

            DbirthTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/DBIRTH/" + preferences.MqttSetup.Machine_id + "/#";
            DdataTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/DDATA/" + preferences.MqttSetup.Machine_id + "/#";

            cmdNodeTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/NCMD/" + preferences.MqttSetup.Machine_id;
            cmdDeviceTopic = rootTopic + "/" + preferences.MqttSetup.Group_id + "/DCMD/" + preferences.MqttSetup.Machine_id;




            log.Add("Broker Address: " + HostAddress);
            log.Add(string.Format("Broker Port: {0}", Port));
            log.Add("Client ID: " + ClientId);
            log.Add("Topic: " + NbirthTopic);
            log.Add("Topic: " + NdataTopic);
            log.Add("Topic: " + DbirthTopic);
            log.Add("Topic: " + DdataTopic);

            // Create TCP based options using the builder.
            var optionsBuilder = new MqttClientOptionsBuilder();

            optionsBuilder.WithTcpServer(HostAddress, Port, System.Net.Sockets.AddressFamily.Unspecified);


            optionsBuilder.WithClientId(ClientId);
            // A clean session means the broker keeps no subscriptions or queued messages for this
            // client ID between connections.
            optionsBuilder.WithCleanSession(true);


            if (UseAuthentication)
            {
                log.Add("User Name: " + Username);


                optionsBuilder.WithCredentials(Username, Password);
            }

            //X509Certificates
            if (UseSecurity)
            {
                log.Add("Creating Security Options...");
                if (UseSecurity)
                {
                   

                    // The certificate read from CertificatePath is offered as the client
                    // certificate during the TLS handshake.
                    var brokerCert = ReadCertificateWithLogging(CertificatePath);

                    optionsBuilder.WithTlsOptions(o =>
                    {
                        o.WithIgnoreCertificateRevocationErrors(IgnoreCertificateRevocationErrors);
                        o.WithIgnoreCertificateChainErrors(IgnoreCertificateChainErrors);
                       
                        o.WithClientCertificates(new List<X509Certificate2>() { brokerCert });
                        o.UseTls(UseTls); //V 3.1.1
                        o.WithAllowUntrustedCertificates(AllowUntrustedCertificates); //V3.1.1
                        o.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);

                        o.Build();
                    });
                }
                else
                {
                    if (AcceptAnyCert == true)
                    {
                        optionsBuilder.WithTlsOptions(o =>
                        {
                            o.WithIgnoreCertificateRevocationErrors(IgnoreCertificateRevocationErrors);
                            o.WithIgnoreCertificateChainErrors(IgnoreCertificateChainErrors);

                            o.WithCertificateValidationHandler(_ => true);

                            o.UseTls(UseTls); //V 3.1.1
                            o.WithAllowUntrustedCertificates(AllowUntrustedCertificates); //V3.1.1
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
                            o.UseTls(UseTls); //V 3.1.1
                            o.WithAllowUntrustedCertificates(AllowUntrustedCertificates); //V3.1.1
                            o.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);

                            o.Build();
                        });
                    }
                }
                log.Add("Security Options Created");

            }

            log.Add("Create Client Object");
            // Create client instance.
            mqttClient = new MqttFactory().CreateManagedMqttClient();

            log.Add("Build Options");
            // Create options
            var options = new ManagedMqttClientOptionsBuilder()
               .WithAutoReconnectDelay(TimeSpan.FromSeconds(60))
               .WithClientOptions(optionsBuilder.Build())
               .Build();
           

            log.Add("Set up event handlers.");
            // Handlers are attached before StartAsync, so the first connection attempt is already
            // logged and no early message is missed.
            mqttClient.ConnectedAsync += OnClientConnectedCallback;
            mqttClient.ConnectingFailedAsync += OnClientConnectingFailedCallback;
            mqttClient.DisconnectedAsync += OnClientDisconnectedCallback;
            mqttClient.ApplicationMessageReceivedAsync += OnClientMessageReceivedCallback;

            log.Add("Configure and register Topics for subscription.");
            List<MqttTopicFilter> topicList = new List<MqttTopicFilter>()
            {
                new MqttTopicFilter()
                {
                    Topic = NbirthTopic
                },

                new MqttTopicFilter()
                {
                    Topic = NdataTopic
                },

                 new MqttTopicFilter()
                {
                    Topic = DbirthTopic
                },

                new MqttTopicFilter()
                {
                    Topic = DdataTopic
                }
            };

            // Subscriptions are handed to the managed client before it starts, and it applies them
            // once connected.
            await mqttClient.SubscribeAsync(topicList);

            log.Add("Connect...");
            await mqttClient.StartAsync(options);
            log.Add("Done");
        }

        /// <summary>
        /// The connected and connecting-failed handlers are removed before StopAsync, while the
        /// disconnected handler is removed only after it, so the disconnect caused by stopping is
        /// still logged.
        /// </summary>
        private static async Task disconnectFromBroker()
        {
            log.Add("Disconnect...");

            mqttClient.ConnectedAsync -= OnClientConnectedCallback;
            mqttClient.ConnectingFailedAsync -= OnClientConnectingFailedCallback;

            await mqttClient.StopAsync(true);


            mqttClient.DisconnectedAsync -= OnClientDisconnectedCallback;

            log.Add("Disconnected");
        }

    


        #region MQTT Client - Core Handling

       
        private static Task OnClientConnectedCallback(MqttClientConnectedEventArgs arg)
        {
            log.Add("Client is Connected");
            return Task.CompletedTask;
        }

        private static Task OnClientConnectingFailedCallback(ConnectingFailedEventArgs arg)
        {
            log.Add("Connection Failed: " + arg.Exception.Message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Appends the exception message when there is one, giving "MQTT Disconnected: Reason is
        /// &lt;reason&gt; - Exception: &lt;message&gt;".
        /// </summary>
        private static Task OnClientDisconnectedCallback(MqttClientDisconnectedEventArgs arg)
        {
            string reason = "MQTT Disconnected: Reason is " + arg.Reason.ToString();

            if (arg.Exception != null)
            {
                reason += " - Exception: " + arg.Exception.Message;
            }
            log.Add(reason);


            return Task.CompletedTask;
        }

        #endregion MQTT Client - Core Handling

        /// <summary>
        /// On success, logs the certificate's text form. On any read or parse failure, it logs the
        /// message and returns null instead of throwing.
        /// </summary>
        private static X509Certificate2 ReadCertificateWithLogging(string path)
        {            
            log.Add("Reading Certificate...");
            try
            {
                var brokerCert = ReadCertificate(path);
                log.Add("Done Reading Certificate");
                
                log.Add("Certificate Info: ");
                log.Add("-----------------------------------------------");
                log.Add(brokerCert.ToString());
                log.Add("-----------------------------------------------");

                return brokerCert;
            }
            catch (Exception ex)
            {
                log.Add("Error Reading Certificate");
                log.Add(ex.Message);
                return null;
            }
        }

        private static X509Certificate2 ReadCertificate(string path)
        {
            // Reads the whole file and parses it as a certificate; a missing file or bad data
            // throws, and the caller catches it.
            return new X509Certificate2(File.ReadAllBytes(path));
        }

      
    }
}
