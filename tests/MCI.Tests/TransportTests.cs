/*
 * Runs MqttRepresentive against an in-process Broker. It checks credentials and client id, a
 * device command arriving over the subscription, raw sends, repeated diagnostics and the death
 * message on an unclean stop. A second test covers TLS, where only allowing untrusted certificates
 * lets the client in, and reports a setup error for an empty Broker. mqttClient is static, so the
 * tests stop it through the type between connections. MqttSimulation is tested without a broker;
 * intercepted, stored and subscribed topics each handle a send differently.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core;
using MQTTnet.Protocol;
using Types;
using Utilities;
using Xunit;

namespace MCI.Tests
{
    public class TransportTests
    {
        [Fact]
        public void MqttRepresentiveTalksToARealBroker()
        {
            using (Broker broker = new Broker())
            {
                List<string> clients = new List<string>();
                // Every client id is recorded. A client whose id starts with cmmnode is refused
                // unless it sends user and secret, so a connection proves the credentials were
                // used.
                broker.Server.ValidatingConnectionAsync += e =>
                {
                    clients.Add(e.ClientId);
                    if (e.ClientId.StartsWith("cmmnode") && (e.UserName != "user" || e.Password != "secret"))
                    {
                        e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                    }
                    return System.Threading.Tasks.Task.CompletedTask;
                };
                int subscribed = 0;
                // Counts subscription requests; the wait below needs exactly one.
                broker.Server.InterceptingSubscriptionAsync += e =>
                {
                    subscribed++;
                    return System.Threading.Tasks.Task.CompletedTask;
                };
                SparkPreferences preferences = new SparkPreferences();
                preferences.MqttSetup.Broker = "127.0.0.1";
                preferences.MqttSetup.Port = broker.Port;
                preferences.MqttSetup.Username = "user";
                preferences.MqttSetup.Password = "secret";
                preferences.MqttSetup.Group_id = "G";
                preferences.MqttSetup.Machine_id = "M";

                MqttRepresentive transport = new MqttRepresentive();
                transport.OnMessageFromRepresentiveLayer = (sender, message, level) => { };
                FakeDevice device = new FakeDevice();
                device.OnLogFunction = (sender, message, level) => { };
                device.OnGetSystemState = () => true;
                // The fake device gets only the BasicMachineState license and its callbacks, and
                // is then bound to the preferences and the transport. Incoming commands are routed
                // to parseCommands.
                device.setDataAccordingToLicense(new List<Constants_Enums.eLicense> { Constants_Enums.eLicense.BasicMachineState });
                device.init(preferences, transport);
                transport.setCmdCallback((topic, message) => device.parseCommands(topic, message));
                // The death topic is built from Group_id G and Machine_id M.
                transport.setDeathTopic("LanreFen1.0/G/NDEATH/M");
                // 1234 is the value that comes back as the death payload's timestamp at the end of
                // the test.
                transport.Connect(preferences.MqttSetup, 1234).Wait();

                Assert.True(Broker.Until(() => transport.IsConnected && subscribed == 1));
                System.Threading.Thread.Sleep(100);
                // The client id has the form cmmnode-M followed by digits.
                Assert.Matches("^cmmnode-M-[0-9]+$", clients.Last());

                // A command for FakedDevice with OnString "hi" ends with PropString set to "hi".
                broker.Publish("LanreFen1.0/G/DCMD/M/FakedDevice", "{\"metrics\":[{\"name\":\"OnString\",\"datatype\":12,\"value\":\"hi\"}]}");
                Assert.True(Broker.Until(() => "hi".Equals(device.getProperty("PropString"))));

                transport.sendBytes("some/topic", Encoding.UTF8.GetBytes("payload"), false);
                Assert.Equal("payload", broker.WaitFor("some/topic").Single());

                // Of four sends only three arrive: the second Echo is dropped while both Other
                // messages come through. The text is the last comma-separated field of each
                // payload.
                transport.sendDiagnostics("Echo");
                transport.sendDiagnostics("Echo");
                transport.sendDiagnostics("Other");
                transport.sendDiagnostics("Other");
                string[] diagnostics = broker.WaitFor("LanreFen1.0/G/diagnostics/M", 3);
                Assert.Equal(new[] { "Echo", "Other", "Other" }, diagnostics.Select(d => d.Split(',').Last()));

                // Stopping the shared client without a clean disconnect makes the broker publish
                // the will: {"timestamp":1234} on the NDEATH topic.
                MqttRepresentive.mqttClient.StopAsync(false).Wait();
                Assert.Equal("{\"timestamp\":1234}", broker.WaitFor("LanreFen1.0/G/NDEATH/M").Single());
            }
        }

        [Fact]
        public void MqttRepresentiveConnectsOverTlsOnlyWhenTheCertificateIsAllowed()
        {
            using (Broker broker = new Broker(tls: true))
            {
                SparkPreferences preferences = new SparkPreferences();
                preferences.MqttSetup.Broker = "127.0.0.1";
                preferences.MqttSetup.Port = broker.Port;
                preferences.MqttSetup.UseTLS = true;
                List<string> messages = new List<string>();

                MqttRepresentive refused = new MqttRepresentive();
                refused.OnMessageFromRepresentiveLayer = (sender, message, level) => messages.Add(message);
                // With no certificate settings, the TLS connect fails. This is reported by a
                // message starting "Connection Failed", and IsConnected stays false.
                refused.Connect(preferences.MqttSetup, 1).Wait();
                Assert.True(Broker.Until(() => messages.Any(m => m.StartsWith("Connection Failed"))));
                Assert.False(refused.IsConnected);
                // The static client is stopped between attempts, so each Connect begins from a
                // stopped client.
                MqttRepresentive.mqttClient.StopAsync().Wait();

                // A certificate file without chain verification does not let an untrusted broker in.
                preferences.MqttSetup.CertificatePath = "broker.crt";
                messages.Clear();
                refused.Connect(preferences.MqttSetup, 1).Wait();
                Assert.True(Broker.Until(() => messages.Any(m => m.StartsWith("Connection Failed"))));
                Assert.False(refused.IsConnected);
                MqttRepresentive.mqttClient.StopAsync().Wait();

                // Settings that no connection can be set up with are reported.
                preferences.MqttSetup.Broker = "";
                // An empty Broker fails before connecting. hasError is set and a "Connection setup
                // failed" message is sent.
                refused.Connect(preferences.MqttSetup, 1).Wait();
                Assert.True(refused.hasError);
                Assert.Contains(messages, m => m.StartsWith("Connection setup failed"));

                preferences.MqttSetup.Broker = "127.0.0.1";
                preferences.MqttSetup.CertificatePath = "";
                // Allowing untrusted certificates, with no certificate path, lets a new instance
                // connect to the same TLS broker.
                preferences.MqttSetup.AllowUntrustedCertificates = true;
                MqttRepresentive allowed = new MqttRepresentive();
                allowed.OnMessageFromRepresentiveLayer = (sender, message, level) => { };
                allowed.Connect(preferences.MqttSetup, 1).Wait();
                Assert.True(Broker.Until(() => allowed.IsConnected));
                MqttRepresentive.mqttClient.StopAsync().Wait();
            }
        }

        [Fact]
        public void MqttSimulationRoutesInterceptedStoredAndSubscribedTopics()
        {
            MqttSimulation simulation = new MqttSimulation();
            List<string> intercepted = new List<string>();
            List<string> commands = new List<string>();
            simulation.Intercepter["intercepted"] = (topic, message) => intercepted.Add(topic);
            simulation.setCmdCallback((topic, message) => commands.Add(Encoding.UTF8.GetString(message)));
            simulation.subscribeDevice("subscribed");

            // An intercepted topic goes only to its handler. A plain topic is stored in
            // theMessages. A subscribed topic goes to the command callback and is not stored.
            simulation.sendBytes("intercepted", new byte[] { 1 }, false);
            simulation.sendBytes("stored", new byte[] { 1 }, false);
            simulation.sendBytes("stored", new byte[] { 2 }, true);
            simulation.sendBytes("subscribed", Encoding.UTF8.GetBytes("cmd"), false);

            Assert.Equal(new[] { "intercepted" }, intercepted);
            Assert.Equal(new[] { "cmd" }, commands);
            // getMessage hands back the later send first, then the earlier, then an empty array
            // once none remain.
            Assert.Equal(new byte[] { 2 }, simulation.theMessages.getMessage("stored"));
            Assert.Equal(new byte[] { 1 }, simulation.theMessages.getMessage("stored"));
            Assert.Empty(simulation.theMessages.getMessage("stored"));
            Assert.False(simulation.theMessages.memory.ContainsKey("subscribed"));
        }
    }
}
