using MQTTnet;
using MQTTnet.Extensions.ManagedClient;
using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using static Core.SparkPreferences;

namespace Core
{
    public class MqttRepresentive : Utilities.MqttBaseClass
    {
        /// <summary>
        /// A type to map asynchronous methods of the MQTT.NET aPi, raised when a client has connected the broker.
        /// </summary>
        /// <param name="args">Event arguments defined in the API.</param>
        public delegate Task MqttClientConnectedEventHandler(MqttClientConnectedEventArgs args);
        /// <summary>
        /// A type to map asynchronous methods of the MQTT.NET aPi, raised when a client has been disconnected from the broker.
        /// </summary>
        /// <param name="args">Event arguments defined in the API.</param>
        public delegate Task MqttClientDisconnectedEventHandler(MqttClientDisconnectedEventArgs args);
        /// <summary>
        /// A type to map asynchronous methods of the MQTT.NET aPi, raised when a connection attempt has failed.
        /// </summary>
        /// <param name="args">Event arguments defined in the API.</param>
        public delegate Task MqttOnConnectingFailedEventHandler(ConnectingFailedEventArgs args);
        /// <summary>
        /// A type to map asynchronous methods of the MQTT.NET aPi, raised when a message was received from the broker. Can be used to fetch MQTTnet message type.
        /// </summary>
        /// <param name="args">Event arguments defined in the API.</param>
        public delegate Task MqttOnMessageReceiveEventHandler(MqttApplicationMessageReceivedEventArgs args);

        /// <summary>
        /// The MqttRepresentive.cs acts as a mediator class containing all functions needed by the gRPC system node interface. It uses MQTTnet as MQTT implementation,
        /// and was designed to be used with the Sparkplug B standard for MQTT. Interfaces with this class will consume the communication capability Connect,
        /// and will implement the OnMessageFromRepresentiveLayer:dlg() as callback to receive any diagnostics. For a connection to be established, the participant has to supply a setup 
        /// containing the Sparkplug setup class. This class will contain a flag, if the Sparkplug protobuf binary format should be used, false, if the MQTT UTF8 format should be used.
        /// The mediator class will provide communication access to all registered communication clients. For more information, refer to the Sparkplug B IIoT protocol standardization.
        /// </summary>
        public bool hasError = false;

        // FIELDS
        public static IManagedMqttClient mqttClient;
        private string diagnosticsTopic = string.Empty;
        private double lifeSignUpdateFrequency = 600.0;
        private List<string> subscriptionTopics = new List<string>();
        private string deathTopic = string.Empty;
        private string lastDiagnosticEchoMessageSent = string.Empty;
        private DateTime lastDiagnosticEchoMessageDateTimeSent = DateTime.MinValue;
        public Types.dlg_Void_StringStringEloglevel OnMessageFromRepresentiveLayer;

        public delegate void startLifesign(double interval);
        public delegate void stopLifesign();

        /// <summary>
        /// Main connect routine. Used with interface API, and is asynchronous. All method internals will use Sparkplug. This routine will use Sparkplug Protobuf format if given true
        /// though this software product is not used with the standard specification. The MQTTnet.Extensions.Extensions.ManagedClient API has been chosen to be used, as it is supporting
        /// the persistent connection for MQTT. This means, that the client will keep track of the topics subscribed to, will never lose any trace to the subscribed topics even if they
        /// would be separately unsubscribed outside of the client holding this mediator class. For this software product the mqtt client is in reality singleton, since no other client
        /// provides the same level of interoperability, nor does it support functions that would benefit the usage other than those listed, no matter the availability of the rest of the API or the
        /// openness of the code.
        /// Important is to note, that the origin format of the sparkplug connection is based on the basis of "lanrefen/v1.0" with lanrefen constituting all communicating nodes providing tool accessories for smart metrology tools to receive these requests and to publish their functionality for external control.
        /// </summary>
        /// <param name="setup">The Sparkplug setup class contains all information needed to be provided.</param>
        /// <param name="startupTime">The startuptime is evaluated in the main node class, to be provided. Used at death / will topic detection.</param>
        public override async Task<Task> Connect(MqttSpSetupClass setup, long startupTime)
        {
            this.lifeSignUpdateFrequency = setup.LifesignFrequencyInSeconds;
            this.diagnosticsTopic = Types.Constants_Enums.lanrefen_protocolversion + setup.Group_id + "/diagnostics/" + setup.Machine_id;
            try
            {
                mqttClient = new MqttFactory().CreateManagedMqttClient();

                // make sure the death topic now hosts the right TopicNamespace
                if (setup.UseSparkplugProtobuf == true && setup.UseStandardMqtt == false)
                {
                    deathTopic = deathTopic.Replace(Types.Constants_Enums.lanrefen_protocolversion, Types.Constants_Enums.sp_topicNamespace);
                }

                // fetch the clients id, and remove it afterwards from the client side. This increments clients, for tool to identify different participant until one disconnects.
                int clientIdIndex = MQTT.GetClientID(true);
                string clientId = $"cmmnode-{setup.Machine_id}-{clientIdIndex}";
                MqttClientOptionsBuilder optionsBuilder = new MqttClientOptionsBuilder()
                                                                .WithClientId(clientId)
                                                                .WithTcpServer(setup.Broker, setup.Port)
                                                                .WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311)
                                                                .WithWillTopic(deathTopic)
                                                                .WithTimeout(TimeSpan.FromMilliseconds(setup.ConnectionTimeoutMs))
                                                                .WithWillRetain(setup.RetainBirthMessages)
                                                                .WithCleanSession(true);

                // define will payload to be sent once the device disconnects. This is indicated by DeathOrWillMessageTypes(myConfiguredWillMsg)
                // another term for device disconnect is called event. We reflect this in our naming scheme.
                if (setup.UseSparkplugProtobuf == true && setup.UseStandardMqtt == false)
                {
                    optionsBuilder.WithWillPayload(SparkplugProtoConverters.ConvertDeathWill(startupTime));
                }
                else // only accept json
                {
                    optionsBuilder.WithWillPayload("{\"timestamp\":" + startupTime + "}");
                }

                // this means user pw encryption, as plain text.
                if (!string.IsNullOrEmpty(setup.Username) || !string.IsNullOrEmpty(setup.Password))
                {
                    optionsBuilder.WithCredentials(setup.Username, setup.Password);
                }

                // additional tls encryption. will use operating system tls to issue socket protocol tls functionalities.
                if (setup.UseTLS == true)
                {
                    optionsBuilder.WithTlsOptions(o =>
                    {
                        o.UseTls(true);
                        o.WithIgnoreCertificateRevocationErrors(setup.IgnoreCertificateRevocationErrors);
                        o.WithIgnoreCertificateChainErrors(setup.IgnoreCertificateChainErrors);
                        o.WithAllowUntrustedCertificates(setup.AllowUntrustedCertificates);

                        if (string.IsNullOrEmpty(setup.CertificatePath))
                        {
                            o.WithCertificateValidationHandler(certContext => certContext.SslPolicyErrors == SslPolicyErrors.None || setup.AllowUntrustedCertificates);
                        }
                        else
                        {
                            o.WithCertificateValidationHandler(certContext =>
                            {

                                if (!setup.VerifyCertificateChain)
                                {
                                    return certContext.SslPolicyErrors == SslPolicyErrors.None || setup.AllowUntrustedCertificates;
                                }

                                if (!File.Exists(setup.CertificatePath))
                                {
                                    this.OnMessageFromRepresentiveLayer("MainNode", "Certificate error, certificate file could not be found.", Types.Constants_Enums.eLogLevel.Error);
                                    return false;
                                }

                                X509Certificate2 caCert = new X509Certificate2(File.ReadAllBytes(setup.CertificatePath));
                                bool chainValid = false;

                                if (setup.IgnoreCertificateChainErrors)
                                {
                                    // pretend server cert is the same as ca cert
                                    o.WithClientCertificates(new List<X509Certificate2> { caCert });
                                    chainValid = true;
                                }
                                else
                                {
                                    // check server cert against as only trust usable, if the proper missing argument was given.
                                    X509Chain chain = new X509Chain();

                                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                                    chain.ChainPolicy.VerificationTime = DateTime.Now;
                                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 0);
                                    chain.ChainPolicy.ExtraStore.Add(caCert);

                                    X509Certificate2 serverCert = new X509Certificate2(certContext.Certificate);

                                    chainValid = chain.Build(serverCert);

                                    var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                                    chainValid = chainValid && root.RawData.SequenceEqual(caCert.RawData);

                                    if (!chainValid)
                                    {
                                        this.OnMessageFromRepresentiveLayer("MainNode", "Certificate error, no connection will be established.", Types.Constants_Enums.eLogLevel.Error);
                                    }
                                    else
                                    {
                                        // supply servers cert 
                                        o.WithClientCertificates(new List<X509Certificate2> { serverCert });
                                    }
                                }
                                return chainValid;
                            });
                        }

                        // use tls version 1.0, 1.1, 1.2 or 1.3 as configured, otherwise allow 1.2 and 1.3.
                        if (setup.TlsVersion == "1" || setup.TlsVersion == "1.0")
                        {
                            o.WithSslProtocols(SslProtocols.Tls);
                        }
                        else if (setup.TlsVersion == "1.1")
                        {
                            o.WithSslProtocols(SslProtocols.Tls11);
                        }
                        else if (setup.TlsVersion == "1.2")
                        {
                            o.WithSslProtocols(SslProtocols.Tls12);
                        }
                        else if (setup.TlsVersion == "1.3")
                        {
                            o.WithSslProtocols(SslProtocols.Tls13);
                        }
                        else
                        {
                            o.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);
                        }
                    });
                }

                // define the options
                var options = new ManagedMqttClientOptionsBuilder()
                                .WithAutoReconnectDelay(TimeSpan.FromSeconds(60.0))
                                .WithClientOptions(optionsBuilder.Build())
                                .Build();

                // initialize callbacks
                mqttClient.ConnectedAsync += this.OnClientConnectedCallback;
                mqttClient.ConnectingFailedAsync += this.OnClientConnectingFailedCallback;
                mqttClient.DisconnectedAsync += this.OnClientDisconnectedCallback;
                mqttClient.ApplicationMessageReceivedAsync += this.OnClientMessageReceivedCallback;

                // apply default subscriptions
                foreach (var topic in this.subscriptionTopics)
                {
                    await mqttClient.SubscribeAsync(topic, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                }

                // start connection procedure.
                await mqttClient.StartAsync(options);

                return Task.CompletedTask;
            }
            catch (System.Exception ex)
            {
                this.hasError = true;
                this.OnMessageFromRepresentiveLayer("MainNode", "Connection setup failed: " + ex.Message, Types.Constants_Enums.eLogLevel.Error);
                return Task.CompletedTask;
            }
        }


        /// <summary>
        /// Callback when mqtt got connected successfully.
        /// </summary>
        /// <param name="arg">MQTTNet event argument.</param>
        private Task OnClientConnectedCallback(MqttClientConnectedEventArgs arg)
        {
            this.IsConnected = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Callback when connection attempt got failed to setup a MQTT connection.
        /// </summary>
        /// <param name="arg">MQTTnet event argument.</param>
        private Task OnClientConnectingFailedCallback(ConnectingFailedEventArgs arg)
        {
            this.IsConnected = false;
            this.OnMessageFromRepresentiveLayer("MainNode", "Connection Failed: " + arg.Exception.Message, Types.Constants_Enums.eLogLevel.Info);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Callback when an MQTT message got received. Will propagate the data to register the ICommands class.
        /// </summary>
        /// <param name="arg">MQTTnet event argument.</param>
        private Task OnClientMessageReceivedCallback(MqttApplicationMessageReceivedEventArgs arg)
        {
            if (this.commandsCallback != null)
            {
                this.commandsCallback(arg.ApplicationMessage.Topic, arg.ApplicationMessage.Payload.ToArray());
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Callback when MQTT client got disconnected.
        /// </summary>
        /// <param name="arg">MQTTnet event argument.</param>
        private Task OnClientDisconnectedCallback(MqttClientDisconnectedEventArgs arg)
        {
            this.IsConnected = false;
            string msg = "MainNode MQTT Disconnected: Reason is " + arg.Reason;
            if (arg.Exception != null)
            {
                msg += " - Exception: " + arg.Exception.Message;
            }
            this.OnMessageFromRepresentiveLayer("MainNode", msg, Types.Constants_Enums.eLogLevel.Info);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Main publish message routine. 
        /// </summary>
        /// <param name="topic">Topic to publish message.</param>
        /// <param name="message">Payload to publish as message.</param>
        /// <param name="retain">If the payload should be retained.</param>
        public override void sendBytes(string topic, byte[] message, bool retain)
        {
            if (mqttClient != null)
            {
                if (retain)
                {
                    Debug.WriteLine("RETAIN");
                }
                var builder = new MqttApplicationMessageBuilder()
                                    .WithTopic(topic)
                                    .WithPayload(message)
                                    .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                                    .WithRetainFlag(retain);

                var msg = builder.Build();

                mqttClient.EnqueueAsync(msg);
            }
        }

        /// <summary>
        /// Additional method to handle Sparkplug diagnostics topic. Actually, Sparkplug does specify definitions to further classify offline sequences.
        /// This might be included later should the client ask for it.
        /// Some first experiences already brought the idea in. Node can publish item. Unfortunaetly, reading through the spec a little seems to confuse the idea of what can and
        /// should be used, arbitrary, for node control. But since this is a device, there'S probably no sense in having that.
        /// </summary>
        /// <param name="message">The message to be published.</param>
        public override void sendDiagnostics(string message)
        {
            if (mqttClient != null)
            {
                if (message.Contains("Echo"))
                {
                    if (this.lastDiagnosticEchoMessageSent == message)
                    {
                        if ((DateTime.Now - this.lastDiagnosticEchoMessageDateTimeSent).TotalMinutes < 10.0)
                        {
                            return;
                        }
                    }
                }
                this.lastDiagnosticEchoMessageDateTimeSent = DateTime.Now; // important to check for equal messages to avoid lifesign Echo to spread the network
                this.lastDiagnosticEchoMessageSent = message;
                message = DateTime.Now.ToString() + "," + message;
                _ = mqttClient.EnqueueAsync(this.diagnosticsTopic, message, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce);
            }
        }

        /// <summary>
        /// Method to add a new topic for the client to consume in its subscription backlog once it connects.
        /// </summary>
        /// <param name="topic">The topic to add.</param>
        public override void subscribeDevice(string topic)
        {
            if(!this.subscriptionTopics.Contains(topic))
            {
                this.subscriptionTopics.Add(topic);
            }
        }

        /// <summary>
        /// Method to inject a new death topic to the subscription backlog.
        /// </summary>
        /// <param name="_newDeathTopic">The topic to add.</param>
        public override void setDeathTopic(string _newDeathTopic)
        {
            this.deathTopic = _newDeathTopic;
        }

        /// <summary>
        /// Method to attach a method callback to route incoming messages to upstairs class.
        /// </summary>
        /// <param name="_commandCallback">The upstairs class callback.</param>
        public override void setCmdCallback(Types.dlg_ReturnVoid_ParamsString_Byte_CmdCallback _commandCallback)
        {
            this.commandsCallback = _commandCallback;
        }

    }
}
