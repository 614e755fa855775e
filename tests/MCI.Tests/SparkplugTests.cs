/*
 * Round-trips payloads through SparkplugProtoConverters. Each payload is converted and then parsed
 * back with ConvertIncommingPayload. The decoded Payload fields, or the values sparkValue rebuilds
 * from its metrics, are compared with what went in. FolderChecker is tested too: it lists files
 * with given extensions in a folder and reports whether that list changed since the previous call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;
using Sparkplug.Protobuf;
using Types;
using Xunit;

namespace MCI.Tests
{
    public class SparkplugTests
    {
        [Fact]
        public void ConvertedPayloadsDecodeBack()
        {
            SparkBirthPayload birth = new SparkBirthPayload();
            birth.metrics.Add(new SparkPlugMetricClass("int", 3, 42));
            birth.metrics.Add(new SparkPlugMetricClass("long", 4, 5L));
            birth.metrics.Add(new SparkPlugMetricClass("double", 10, 1.5));
            birth.metrics.Add(new SparkPlugMetricClass("bool", 11, true));
            birth.metrics.Add(new SparkPlugMetricClass("byte", 5, (byte)9));
            birth.metrics.Add(new SparkPlugMetricClass("negative", 3, -2));
            birth.metrics.Add(new SparkPlugMetricClass("negativeLong", 4, -3L));
            birth.metrics.Add(new SparkPlugMetricClass("template", 19, new SparkplugTemplate(new List<SparkPlugMetricClass> { new SparkPlugMetricClass("inner", 12, "text") })));
            // ConvertBirth is given 3 and true. The decoded Seq is 3 and the timestamp equals the
            // birth object's own.
            Payload decoded = SparkplugProtoConverters.ConvertIncommingPayload(SparkplugProtoConverters.ConvertBirth(birth, 3, true));

            Assert.Equal(3UL, decoded.Seq);
            Assert.Equal((ulong)birth.timestamp, decoded.Timestamp);
            // sparkValue turns a template metric back into a SparkplugTemplate and the others into
            // SparkPlugMetricClass.
            Dictionary<string, object> values = decoded.Metrics.ToDictionary(m => m.Name, m => SparkplugProtoConverters.sparkValue(m));
            // Signed values come back unsigned: 42 as uint and 5L as ulong. -2 returns as its bit
            // pattern, 4294967294, and -3L as 18446744073709551613.
            Assert.Equal(42u, ((SparkPlugMetricClass)values["int"]).value);
            Assert.Equal(5UL, ((SparkPlugMetricClass)values["long"]).value);
            Assert.Equal(1.5, ((SparkPlugMetricClass)values["double"]).value);
            Assert.Equal(true, ((SparkPlugMetricClass)values["bool"]).value);
            // A byte stays a byte and its datatype is reported as UINT8.
            Assert.Equal((byte)9, ((SparkPlugMetricClass)values["byte"]).value);
            Assert.Equal((int)eSparkplugDataType.UINT8, ((SparkPlugMetricClass)values["byte"]).datatype);
            Assert.Equal(unchecked((uint)-2), ((SparkPlugMetricClass)values["negative"]).value);
            Assert.Equal(unchecked((ulong)-3L), ((SparkPlugMetricClass)values["negativeLong"]).value);
            // A metric built directly with datatype 5 and IntValue 7 gives byte 7, so the
            // narrowing happens in sparkValue itself.
            Assert.Equal((byte)7, ((SparkPlugMetricClass)SparkplugProtoConverters.sparkValue(new Payload.Types.Metric { Name = "b", Datatype = 5, IntValue = 7 })).value);
            Assert.Equal("text", ((SparkplugTemplate)values["template"]).metrics.Single().value);

            // The template-list metric is flattened: its entries a and b decode as top-level
            // metrics, not as one "list" metric.
            SparkDataPayload data = new SparkDataPayload(new SparkPlugMetricClass("list", 19, new SparkplugTemplateList(new List<SparkPlugMetricClass> { new SparkPlugMetricClass("a", 12, "x"), new SparkPlugMetricClass("b", 3, 1) })));
            data.metrics.Add(new SparkPlugMetricClass("set", 20, new SparkplugPropertySet(new List<string> { "k" }, new List<SparkplugPropertyValue> { new SparkplugPropertyValue(12, false, "v") })));
            decoded = SparkplugProtoConverters.ConvertIncommingPayload(SparkplugProtoConverters.Convert(data));
            Assert.Equal(new[] { "a", "b", "set" }, decoded.Metrics.Select(m => m.Name));
            // The property set decodes as a template whose metric k holds the string v.
            Assert.Equal("v", decoded.Metrics[2].TemplateValue.Metrics.Single(m => m.Name == "k").StringValue);
        }

        [Fact]
        public void DeathOfflineAndStatePayloadsDecodeBack()
        {
            // The death will carries the given number, 77, as its payload timestamp.
            Assert.Equal(77UL, SparkplugProtoConverters.ConvertIncommingPayload(SparkplugProtoConverters.ConvertDeathWill(77)).Timestamp);

            Payload offline = SparkplugProtoConverters.ConvertIncommingPayload(SparkplugProtoConverters.ConvertOfflineState());
            // The offline state has online set to false and a positive double timestamp.
            Assert.False(offline.Metrics.Single(m => m.Name == "online").BooleanValue);
            Assert.True(offline.Metrics.Single(m => m.Name == "timestamp").DoubleValue > 0);

            // The state metric carries "ONLINE" and takes the given 5 as its own timestamp.
            Payload.Types.Metric state = SparkplugProtoConverters.ConvertIncommingPayload(SparkplugProtoConverters.sparkPlugStateMetric(5)).Metrics.Single();
            Assert.Equal("ONLINE", ((SparkPlugMetricClass)SparkplugProtoConverters.sparkValue(state)).value);
            Assert.Equal(5UL, state.Timestamp);
        }

        [Fact]
        public void FolderCheckerListsProgramsAndNoticesChanges()
        {
            // File.WriteAllText does not create folders, so the writes below only succeed if the
            // FolderChecker constructor creates this folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The extension check ignores case: A.PRG is listed and notes.txt is not.
            FolderChecker checker = new FolderChecker(folder, new List<string> { ".prg" });
            File.WriteAllText(Path.Combine(folder, "A.PRG"), "");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");

            // The first read reports a change, an unchanged second read reports none, and a new
            // file makes the third read report one.
            Assert.True(checker.ReadPrograms());
            Assert.False(checker.ReadPrograms());
            File.WriteAllText(Path.Combine(folder, "b.prg"), "");
            Assert.True(checker.ReadPrograms());
            SparkplugTemplate programs = checker.GetProgramTemplate();
            // Entries are named id1, id2 in list order and hold file names without extension.
            // Their order is not fixed, so the values are sorted before comparing.
            Assert.Equal(new[] { "id1", "id2" }, programs.metrics.Select(m => m.name));
            Assert.Equal(new[] { "A", "b" }, programs.metrics.Select(m => (string)m.value).OrderBy(p => p));
            Directory.Delete(folder, true);
        }
    }
}
