/*
 * Tests a device class on its own, with no network. NewDevice sets the shared preferences
 * (distributed mode, group "G", machine "M", protobuf on or off). It points the log, error and
 * system-state callbacks at this class's lists and flag, licenses the device, and initialises it
 * with an in-memory MqttSimulation. The tests then read the stored messages back from that
 * simulation by topic. xUnit makes a new class instance for each fact, so preferences, transport,
 * log, errors and systemOk start fresh in every test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core;
using Google.Protobuf;
using Newtonsoft.Json.Linq;
using Sparkplug.Protobuf;
using Types;
using Utilities;
using Xunit;

namespace MCI.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// This is the JSON command topic for device FakedDevice of group G and machine M. It
        /// follows the same layout as the DBIRTH and DDATA topics read below.
        /// </summary>
        private const string TextCommandTopic = "LanreFen1.0/G/DCMD/M/FakedDevice";
        private readonly MqttSimulation transport = new MqttSimulation();
        private readonly SparkPreferences preferences = new SparkPreferences();
        private readonly List<string> log = new List<string>();
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// The device reads this through OnGetSystemState. Tests set it to false to see commands
        /// refused.
        /// </summary>
        private bool systemOk = true;

        private FakeDevice NewDevice(bool distributed = true, bool protobuf = false)
        {
            preferences.Function.DistributedMode = distributed;
            preferences.MqttSetup.Group_id = "G";
            preferences.MqttSetup.Machine_id = "M";
            preferences.MqttSetup.UseSparkplugProtobuf = protobuf;
            FakeDevice device = new FakeDevice();
            device.OnLogFunction = (sender, message, level) => log.Add(message);
            device.OnErrorFunction = (state, sender, message) => errors.Add(message);
            device.OnGetSystemState = () => systemOk;
            device.setDataAccordingToLicense(new List<Constants_Enums.eLicense> { Constants_Enums.eLicense.BasicMachineState });
            device.init(preferences, transport);
            return device;
        }

        private static byte[] Json(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private JObject Stored(string topic)
        {
            // Parses the message the simulation holds for the topic as UTF-8 JSON.
            return JObject.Parse(Encoding.UTF8.GetString(transport.theMessages.getMessage(topic)));
        }

        [Fact]
        public void LicensingKeepsLicensedOrWildcardedMetrics()
        {
            FakeDevice device = new FakeDevice();
            device.setDataAccordingToLicense(new List<Constants_Enums.eLicense> { Constants_Enums.eLicense.BasicMachineState });
            // With only the BasicMachineState licence, four commands and four properties stay
            // licensed.
            Assert.Equal(4, device.getNumberOfLicensedCommands());
            Assert.Equal(4, device.getNumberOfLicensedProperties());

            // The second call replaces the first set, so the counts drop from four to one. The
            // predicate matches names in the form "Metric/FakedDevice" and keeps OnBool and
            // PropString, although ErrorHandling is the only licence given.
            device.setDataAccordingToLicense(new List<Constants_Enums.eLicense> { Constants_Enums.eLicense.ErrorHandling }, name => name == "OnBool/FakedDevice" || name == "PropString/FakedDevice");
            Assert.Equal(1, device.getNumberOfLicensedCommands());
            Assert.Equal(1, device.getNumberOfLicensedProperties());
            // hasProperty takes the bare name, without the device suffix.
            Assert.True(device.hasProperty("PropString"));
        }

        [Fact]
        public void BirthIsPublishedAsJsonAndProtobufAndDeathRepeatsItsTimestamp()
        {
            FakeDevice device = NewDevice(protobuf: true);
            // With protobuf on, the birth is expected on both the JSON topic under LanreFen1.0 and
            // the protobuf topic under spBv1.0.
            device.sendBirthCertificate(new SparkBirthPayload());

            JObject birth = Stored("LanreFen1.0/G/DBIRTH/M/FakedDevice");
            // The birth holds eight metrics, the same as the four commands plus four properties
            // counted in the licensing test.
            Assert.Equal(8, birth["metrics"].Count());
            Assert.Equal("HelloWorld", birth["metrics"].Single(m => (string)m["name"] == "PropString")["value"]);

            Payload proto = SparkplugProtoConverters.ConvertIncommingPayload(transport.theMessages.getMessage("spBv1.0/G/DBIRTH/M/FakedDevice"));
            // The JSON timestamp is read as a long and cast to ulong, so it can be compared with
            // the protobuf one. Both encodings carry the same timestamp.
            Assert.Equal((ulong)(long)birth["timestamp"], proto.Timestamp);
            Payload.Types.Metric template = proto.Metrics.Single(m => m.Name == "PropTemplate");
            // The template metric keeps its nested member through protobuf encoding: Foo's string
            // value is "Bar".
            Assert.Equal("Bar", template.TemplateValue.Metrics.Single(m => m.Name == "Foo").StringValue);

            device.sendDeathCertificate();
            // The death payload must be exactly a JSON object with the birth's timestamp, with no
            // other fields.
            Assert.Equal("{\"timestamp\":" + birth["timestamp"] + "}", Encoding.UTF8.GetString(transport.theMessages.getMessage("LanreFen1.0/G/DDEATH/M/FakedDevice")));
        }

        [Fact]
        public void NonDistributedBirthOnlyFillsTheNodeCollection()
        {
            // In non-distributed mode, birth adds the device's metrics to the given node payload,
            // each named with a "/FakedDevice" suffix.
            FakeDevice device = NewDevice(distributed: false);
            SparkBirthPayload node = new SparkBirthPayload();
            device.sendBirthCertificate(node);

            Assert.Contains("PropInteger/FakedDevice", node.metrics.Select(m => m.name));
            Assert.Equal(8, node.metrics.Count);
            // A second birth into a fresh payload fills it again, so the metrics are added on
            // every call and not just the first.
            node = new SparkBirthPayload();
            device.sendBirthCertificate(node);
            Assert.Contains("PropInteger/FakedDevice", node.metrics.Select(m => m.name));
            // Nothing at all reaches the transport in this mode.
            Assert.Empty(transport.theMessages.memory);
        }

        [Fact]
        public void JsonCommandsRunTheirCallbacks()
        {
            FakeDevice device = NewDevice();
            // In Sparkplug B, datatype 3 is Int32 and 19 is Template. OnInteger should set
            // PropInteger, and OnTemplate should replace PropTemplate's member Foo with "Baz".
            device.parseCommands(TextCommandTopic, Json("{\"metrics\":[{\"name\":\"OnInteger\",\"datatype\":3,\"value\":42},{\"name\":\"OnTemplate\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"Foo\",\"datatype\":12,\"value\":\"Baz\"}]}}]}"));

            Assert.Equal(42, device.getProperty("PropInteger"));
            SparkplugTemplate template = Assert.IsType<SparkplugTemplate>(device.getProperty("PropTemplate"));
            Assert.Equal("Baz", template.metrics.Single().value);
            Assert.Contains("OnInteger set to new value: 42", log);
        }

        [Fact]
        public void JsonCommandsAreRefusedAsTheSystemStateSays()
        {
            FakeDevice device = NewDevice();
            string onBool = "{\"metrics\":[{\"name\":\"OnBool\",\"datatype\":11,\"value\":true}]}";

            systemOk = false;
            device.parseCommands(TextCommandTopic, Json(onBool));
            // A bad system state only logs the refusal. It adds nothing to errors.
            Assert.Contains("OnBool refused due to system error.", log);

            systemOk = true;
            // With the third argument false, the command is expected to fail with the
            // initialised-and-idle error even though systemOk is true.
            device.parseCommands(TextCommandTopic, Json(onBool), false);
            Assert.Contains("OnBool was not executed since the system must be initialized and idle.", errors);

            // With automation disabled in the options the command is refused as an error. The
            // option is restored right after so the later steps run.
            preferences.Options.EnableAutomation = false;
            device.parseCommands(TextCommandTopic, Json(onBool));
            Assert.Contains("OnBool is not allowd, automation functionality is disabled by configuration.", errors);
            preferences.Options.EnableAutomation = true;

            // Datatype 12 is String in Sparkplug B, so a boolean value sent with it is a mismatch
            // and PropBool keeps false.
            device.parseCommands(TextCommandTopic, Json("{\"metrics\":[{\"name\":\"OnBool\",\"datatype\":12,\"value\":true}]}"));
            Assert.Equal(false, device.getProperty("PropBool"));

            // This JSON lacks the colon after "name". errors ends at three: one from the idle
            // check, one from the automation check, and one more from this malformed message and
            // the type mismatch together.
            device.parseCommands(TextCommandTopic, Json("{\"metrics\":[{\"name\" \"OnBool\"}]}"));
            Assert.Equal(3, errors.Count);
        }

        [Fact]
        public void ProtobufCommandsRunTheSameCallbacks()
        {
            FakeDevice device = NewDevice(protobuf: true);
            Payload payload = new Payload();
            payload.Metrics.Add(new Payload.Types.Metric { Name = "OnInteger", Datatype = 3, IntValue = 7 });
            Payload.Types.Metric template = new Payload.Types.Metric { Name = "OnTemplate", Datatype = 19, TemplateValue = new Payload.Types.Template() };
            template.TemplateValue.Metrics.Add(new Payload.Types.Metric { Name = "Foo", Datatype = 12, StringValue = "Qux" });
            payload.Metrics.Add(template);

            // The protobuf command goes to the device's Sparkplug control topic and should run the
            // same callbacks as the JSON command.
            device.parseCommands(device._spControlTopic, payload.ToByteArray());

            Assert.Equal(7, device.getProperty("PropInteger"));
            Assert.Equal("Qux", ((SparkplugTemplate)device.getProperty("PropTemplate")).metrics.Single().value);
        }

        [Fact]
        public void ChangedPropertiesAreSentOnceWithConsecutiveSequenceNumbers()
        {
            FakeDevice device = NewDevice(protobuf: true);
            // The birth comes first, and the data sequence numbers are checked from 0 after it.
            device.sendBirthCertificate(new SparkBirthPayload());
            string dataTopic = "LanreFen1.0/G/DDATA/M/FakedDevice";

            device.setProperty("PropInteger", 5);
            device.sendProperties(new SparkDataPayload(), new SparkDataPayload());
            // A second send with nothing changed publishes nothing. Four sends therefore give
            // three messages: PropInteger (seq 0), PropString after its change (seq 1), and
            // PropString again after the echo (seq 2).
            device.sendProperties(new SparkDataPayload(), new SparkDataPayload());
            device.setProperty("PropString", "changed");
            device.sendProperties(new SparkDataPayload(), new SparkDataPayload());
            // echoProperty makes an unchanged property go out on the next send.
            device.echoProperty("PropString");
            device.sendProperties(new SparkDataPayload(), new SparkDataPayload());

            List<JObject> sent = transport.theMessages.memory[dataTopic].Select(m => JObject.Parse(Encoding.UTF8.GetString(m.message))).ToList();
            Assert.Equal(new[] { 0, 1, 2 }, sent.Select(m => (int)m["seq"]));
            Assert.Equal(new[] { "PropInteger", "PropString", "PropString" }, sent.Select(m => (string)m["metrics"].Single()["name"]));
            // The protobuf DDATA holds the last message sent, the echoed PropString with
            // "changed".
            Payload proto = SparkplugProtoConverters.ConvertIncommingPayload(transport.theMessages.getMessage("spBv1.0/G/DDATA/M/FakedDevice"));
            Assert.Equal("changed", proto.Metrics.Single().StringValue);

            // After switching to non-distributed mode, each changed property lands in the node
            // payload with its device suffix. Two changes in a row are each reported once, in the
            // payload given to that call.
            preferences.Function.DistributedMode = false;
            SparkDataPayload node = new SparkDataPayload();
            device.setProperty("PropInteger", 6);
            device.sendProperties(new SparkDataPayload(), node);
            Assert.Equal("PropInteger/FakedDevice", node.metrics.Single().name);
            device.setProperty("PropInteger", 7);
            node = new SparkDataPayload();
            device.sendProperties(new SparkDataPayload(), node);
            Assert.Equal("PropInteger/FakedDevice", node.metrics.Single().name);
        }
    }
}
