/*
 * Drives the MCI OPC server end to end over MQTT. The fixture writes a broker certificate,
 * Node.json and a saved device into ServerTests' data folder. It starts a TLS Broker that checks
 * the server client's credentials, then starts ServerRun and waits for its four subscriptions.
 * Tests publish births and data, read the results through the server's text requests (read,
 * browse, write, call), and check the commands the server publishes, waiting with Eventually,
 * Until and WaitFor. All tests in the class share one fixture, so births and commands from earlier
 * tests remain. Each test therefore uses its own device names, or counts messages from what
 * already arrived.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MCI.Tests
{
    /// <summary>
    /// The MCI OPC server started with a saved device and a Node.json that points at an in-process
    /// broker over TLS, which takes the server's client only with its user name and password.
    /// MciMqtt is static and starts once a process, so one server serves the whole class;
    /// quitting it is checked when the class is done.
    /// </summary>
    public sealed class MqttServerFixture : IDisposable
    {
        /// <summary>
        /// Each action comes from ServerTests.Place and is run once in Dispose, after the server
        /// has stopped.
        /// </summary>
        private readonly Action restoreNodeJson;
        private readonly Action restoreDevice;
        private readonly Action restoreBirth;
        private readonly Action restoreCertificate;
        /// <summary>
        /// The Broker is created by the field initializer, before the constructor body runs, so its
        /// port and certificate already exist when Node.json and broker.crt are written.
        /// </summary>
        public Broker Broker { get; } = new Broker(tls: true);
        public ServerRun Server { get; }

        public MqttServerFixture()
        {
            string certificate = Path.Combine(ServerTests.DataFolder, "broker.crt");
            restoreCertificate = ServerTests.Place("broker.crt", Broker.Certificate.ExportCertificatePem());
            // Node.json points the server at the broker's chosen port over TLS. It uses the user
            // name and password that the validation handler below demands.
            restoreNodeJson = ServerTests.Place("Node.json", "{\"MqttSetup\":{\"Broker\":\"localhost\",\"Port\":" + Broker.Port + ",\"Group_id\":\"G\",\"Machine_id\":\"M\",\"Username\":\"mci\",\"Password\":\"secret\"," +
                "\"UseTLS\":true,\"AllowUntrustedCertificates\":true,\"IgnoreCertificateChainErrors\":true,\"CertificatePath\":\"" + certificate + "\"}}");
            // The saved device Gauge has one boolean command, DCon/Zero. The server therefore
            // knows it before any live birth, as the last test relies on.
            restoreDevice = ServerTests.Place(Path.Combine("opc", "MciOpcServerDeviceConfig.json"), "{\"name\":\"Gauge\"}");
            restoreBirth = ServerTests.Place(Path.Combine("opc", "MciOpcServerDbirthConfig.json"), "{\"metrics\":[{\"name\":\"DCon/Zero\",\"datatype\":11,\"value\":false}]}");
            Broker.Server.ValidatingConnectionAsync += e =>
            {
                // Only the client with id M-MCIOPC must present mci and secret. Clients with other
                // ids, such as the broker's own watcher, are let through without credentials.
                if (e.ClientId == "M-MCIOPC" && (e.UserName != "mci" || e.Password != "secret"))
                {
                    e.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.BadUserNameOrPassword;
                }
                return Task.CompletedTask;
            };
            int subscribed = 0;
            // This handler is added after the watcher subscribed in the Broker constructor, so it
            // counts only subscriptions made by the server.
            Broker.Server.InterceptingSubscriptionAsync += e =>
            {
                Interlocked.Increment(ref subscribed);
                return Task.CompletedTask;
            };
            Server = new ServerRun();
            // The fixture fails if the server has not made four subscriptions within five seconds.
            Assert.True(Broker.Until(() => subscribed == 4));
            // The handler runs while a subscription is still being processed. The pause gives the
            // last one time to take effect before any test publishes.
            Thread.Sleep(100);
        }

        public void Dispose()
        {
            try
            {
                Assert.True(Server.Quit());
                // MessageQueueThread is static, so this checks that quitting the server also ended
                // the MQTT message thread.
                Assert.False(MciMqtt.MciMqtt.MessageQueueThread.IsAlive);
                // A count of one means that only the watcher is still connected, so the server's
                // client has disconnected.
                Assert.True(Broker.Until(() => Broker.Server.GetClientsAsync().Result.Count == 1));
            }
            finally
            {
                // These run even when an assertion above fails, so the files are always restored
                // and the broker is always stopped.
                Server.Dispose();
                restoreNodeJson();
                restoreDevice();
                restoreBirth();
                restoreCertificate();
                Broker.Dispose();
            }
        }

        /// <summary>
        /// Waits until the request prints the expected answer; returns the last answer.
        /// </summary>
        public string Eventually(string request, string expected)
        {
            string answer = null;
            // The result of Until is ignored. On timeout, answer still holds the last reply, so
            // the caller's assertion shows the actual text.
            Broker.Until(() => (answer = Server.Send(request)) == expected);
            return answer;
        }
    }

    public class MqttServerTests : IClassFixture<MqttServerFixture>
    {
        /// <summary>
        /// This birth has a plain Int32 command Feed and a template command Move with a Double
        /// member MX and an Int32 member MY. It is used for both Cmm and Cmm2.
        /// </summary>
        private const string CmmBirth = "{\"metrics\":[{\"name\":\"DCon/Feed\",\"datatype\":3,\"value\":0},{\"name\":\"DCon/Move\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"MX\",\"datatype\":10,\"value\":0.0},{\"name\":\"MY\",\"datatype\":3,\"value\":0}]}}]}";
        private readonly MqttServerFixture fixture;

        public MqttServerTests(MqttServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private JToken LastCommand(string topic, int count)
        {
            // Waits for count messages on the topic and returns the single metric of the last one.
            return JToken.Parse(fixture.Broker.WaitFor(topic, count).Last())["metrics"].Single();
        }

        [Fact]
        public void BirthsAppearAsDevices()
        {
            string birth = "{\"metrics\":[{\"name\":\"Prop/Load\",\"datatype\":10,\"value\":0.5},{\"name\":\"Prop/Pose\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"PoseA\",\"datatype\":3,\"value\":90}]}},{\"name\":\"DCon/Jog\",\"datatype\":3,\"value\":0},{\"name\":\"DCon/Grip\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"GX\",\"datatype\":10,\"value\":0.0}]}}]}";
            // In browse, the NBIRTH's Prop/ metric appears as a node property, and the NCon/
            // metric as a variable with its own _Method.
            fixture.Broker.Publish("LanreFen1.0/G/NBIRTH/M", "{\"metrics\":[{\"name\":\"Prop/NodeMode\",\"datatype\":12,\"value\":\"Auto\"},{\"name\":\"NCon/Home\",\"datatype\":11,\"value\":false}]}");
            fixture.Broker.Publish("LanreFen1.0/G/DBIRTH/M/Arm", birth);
            // The same birth is sent twice. The single Run_Grip line checked below shows that a
            // repeated birth adds no duplicate nodes.
            fixture.Broker.Publish("LanreFen1.0/G/DBIRTH/M/Arm", birth);
            fixture.Broker.Publish("LanreFen1.0/G/NDATA/M", "{\"metrics\":[{\"name\":\"Prop/NodeMode\",\"datatype\":12,\"value\":\"Synced\"}]}");

            // Waiting for "Synced" ensures that the NDATA after both births has been handled
            // before browse runs.
            fixture.Eventually("read NodeMode", "NodeMode [NodeMode] = \"Synced\"\n");
            string browse = fixture.Server.Send("browse");
            Assert.Contains("      NodeMode [NodeMode] = \"Synced\"\n", browse);
            Assert.Contains("      Home [Home] = False\n      Home_Method [Home_Method] (method)\n", browse);
            // The Prop/ and DCon/ prefixes are dropped. The device gets a -Properties and a
            // -Commands folder, and a template's members appear as child variables.
            Assert.Contains("  Arm [Arm]\n    Arm-Properties [Arm-Properties]\n      Pose [Pose]\n        PoseA [PoseA] = 90\n      Load [Load] = 0.5\n", browse);
            // A template command gets a Run_ variable and a _Method whose InputArguments list one
            // entry per member, named with an _arg suffix. A plain command gets a variable and a
            // _Method.
            Assert.Contains("    Arm-Commands [Arm-Commands]\n      Grip [Grip]\n        GX [GX] = 0\n        Run_Grip [Run_Grip] = False\n      Grip_Method [Grip_Method] (method)\n        InputArguments [Grip_MethodArgs] = [GX_arg]\n      Jog [Jog] = 0\n      Jog_Method [Jog_Method] (method)\n", browse);
            Assert.Single(browse.Split('\n'), line => line.Contains("Run_Grip"));
        }

        [Fact]
        public void DataUpdatesTheValuesAfterTheBirth()
        {
            string birth = "{\"metrics\":[{\"name\":\"Prop/Temp\",\"datatype\":3,\"value\":1},{\"name\":\"Prop/EchoCount\",\"datatype\":3,\"value\":0},{\"name\":\"Prop/Pos\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"PX\",\"datatype\":10,\"value\":1.5}]}}]}";
            fixture.Broker.Publish("LanreFen1.0/G/DDATA/M/Probe", "{}");
            // Both data messages arrive before Probe has a birth. Temp reads 1, the value from the
            // birth, and not 5.
            fixture.Broker.Publish("LanreFen1.0/G/DDATA/M/Probe", "{\"metrics\":[{\"name\":\"Prop/Temp\",\"datatype\":3,\"value\":5}]}");
            fixture.Broker.Publish("LanreFen1.0/G/DBIRTH/M/Probe", birth);
            fixture.Eventually("read Temp", "Temp [Temp] = 1\n");

            // This is published before the Temp and PX update, and that update is read back first.
            // By the time of the read below this message has been handled, yet EchoCount must
            // still be 0.
            fixture.Broker.Publish("LanreFen1.0/G/DDATA/M/Probe", "{\"metrics\":[{\"name\":\"Prop/EchoCount\",\"datatype\":3,\"value\":9}]}");
            fixture.Broker.Publish("LanreFen1.0/G/DDATA/M/Probe", "{\"metrics\":[{\"name\":\"Prop/Temp\",\"datatype\":3,\"value\":2},{\"name\":\"Prop/Pos\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"PX\",\"datatype\":10,\"value\":2.5}]}}]}");
            Assert.Equal("Temp [Temp] = 2\n", fixture.Eventually("read Temp", "Temp [Temp] = 2\n"));
            Assert.Equal("PX [PX] = 2.5\n", fixture.Eventually("read PX", "PX [PX] = 2.5\n"));
            Assert.Equal("EchoCount [EchoCount] = 0\n", fixture.Server.Send("read EchoCount"));

            // Node-level data after a node birth updates the node property, which reads "Busy".
            fixture.Broker.Publish("LanreFen1.0/G/NBIRTH/M", "{\"metrics\":[{\"name\":\"Prop/NodeState\",\"datatype\":12,\"value\":\"Idle\"}]}");
            fixture.Broker.Publish("LanreFen1.0/G/NDATA/M", "{\"metrics\":[{\"name\":\"Prop/NodeState\",\"datatype\":12,\"value\":\"Busy\"}]}");
            Assert.Equal("NodeState [NodeState] = \"Busy\"\n", fixture.Eventually("read NodeState", "NodeState [NodeState] = \"Busy\"\n"));

            // A repeated birth of Probe resets nothing that matters for data: the next DDATA still
            // sets Temp to 3.
            fixture.Broker.Publish("LanreFen1.0/G/DBIRTH/M/Probe", birth);
            fixture.Broker.Publish("LanreFen1.0/G/DDATA/M/Probe", "{\"metrics\":[{\"name\":\"Prop/Temp\",\"datatype\":3,\"value\":3}]}");
            Assert.Equal("Temp [Temp] = 3\n", fixture.Eventually("read Temp", "Temp [Temp] = 3\n"));
        }

        [Fact]
        public void WritesAndCallsPublishCommands()
        {
            fixture.Broker.Publish("LanreFen1.0/G/NBIRTH/M", "{\"metrics\":[{\"name\":\"NCon/Reset\",\"datatype\":11,\"value\":false}]}");
            fixture.Broker.Publish("LanreFen1.0/G/DBIRTH/M/Cmm", CmmBirth);
            // Once Run_Move can be read, Cmm's birth has been handled and writes can go to it.
            fixture.Eventually("read Run_Move", "Run_Move [Run_Move] = False\n");
            string device = "LanreFen1.0/G/DCMD/M/Cmm";
            // With count 0, WaitFor returns at once with the commands already on Cmm's topic, so
            // sent + n below counts only this test's messages.
            int sent = fixture.Broker.WaitFor(device, 0).Length;

            // Writing the plain command's variable publishes a DCMD with the full name DCon/Feed,
            // datatype 3 and the value 7.
            Assert.Equal("Good\n", fixture.Server.Send("write Feed 7"));
            Assert.Equal(JToken.Parse("{\"name\":\"DCon/Feed\",\"datatype\":3,\"value\":7}"), LastCommand(device, sent + 1), JToken.EqualityComparer);

            Assert.Equal("Good\n", fixture.Server.Send("write Reset true"));
            // A command from the node birth goes to the machine's NCMD topic and not to a device
            // topic.
            Assert.True((bool)LastCommand("LanreFen1.0/G/NCMD/M", 1)["value"]);

            // Writing MX alone publishes nothing. Run_Move then sends the whole template, with MX
            // at 3.5 and MY still 0.
            fixture.Server.Send("write MX 3.5");
            Assert.Equal("Good\n", fixture.Server.Send("write Run_Move true"));
            Assert.Equal(JToken.Parse("[{\"name\":\"MX\",\"datatype\":10,\"value\":3.5},{\"name\":\"MY\",\"datatype\":3,\"value\":0}]"), LastCommand(device, sent + 2)["value"]["metrics"], JToken.EqualityComparer);

            // A method call fills the template members from its arguments in order, so MX gets
            // 1.25 and MY gets 4.
            Assert.Equal("Good\n", fixture.Server.Send("call Move_Method 1.25 4"));
            Assert.Equal(new[] { 1.25, 4.0 }, LastCommand(device, sent + 3)["value"]["metrics"].Select(m => (double)m["value"]));

            Assert.Equal("Good\n", fixture.Server.Send("call Feed_Method 9"));
            Assert.Equal(9, (int)LastCommand(device, sent + 4)["value"]);

            // SendCommand publishes on the same DCMD topic without going through a write or a
            // call. It is the fifth message of this test.
            MciMqtt.MciMqtt.SendCommand("Cmm", "Feed", 11);
            Assert.Equal(11, (int)LastCommand(device, sent + 5)["value"]);

            // A saved device's commands are sent before any live birth of it.
            Assert.Equal("Good\n", fixture.Server.Send("write Zero true"));
            Assert.Equal(JToken.Parse("{\"name\":\"DCon/Zero\",\"datatype\":11,\"value\":true}"), LastCommand("LanreFen1.0/G/DCMD/M/Gauge", 1), JToken.EqualityComparer);
            // No retained message on the broker has "CMD" in its topic, so commands are published
            // without the retain flag.
            Assert.DoesNotContain(fixture.Broker.Server.GetRetainedMessagesAsync().Result, m => m.Topic.Contains("CMD"));

            // A second device with the same template gets a template node of its own, and its
            // commands go to it.
            fixture.Broker.Publish("LanreFen1.0/G/DBIRTH/M/Cmm2", CmmBirth);
            // Cmm2 exists once browse lists its Commands folder with its own Move node.
            Assert.True(Broker.Until(() => fixture.Server.Send("browse").Contains("    Cmm2-Commands [Cmm2-Commands]\n      Move [Move]\n")));
            // Cmm and Cmm2 both have a Run_Move. This write is expected to reach Cmm2, as the
            // first DCMD on Cmm2's topic shows.
            Assert.Equal("Good\n", fixture.Server.Send("write Run_Move true"));
            Assert.Equal("DCon/Move", (string)LastCommand("LanreFen1.0/G/DCMD/M/Cmm2", 1)["name"]);
        }
    }
}
