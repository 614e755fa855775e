/*
 * Builds a fixed in-memory catalogue of four command and four property metric descriptions in its
 * constructor: boolean, string, template and int32 for each. The catalogue is handed out either as
 * the raw lists or filtered into dictionaries keyed by metric name. An entry passes the filter
 * when its license is among the caller's licenses, or when the optional predicate accepts its name
 * with "/FakedDevice" appended. The raw lists are returned by reference, so changes a caller makes
 * show up in later filtered calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Types;
using static Types.Constants_Enums;

namespace Utilities
{
    public class FakeFactory : IDisposable
    {
        /// <summary>
        /// Filled only by the constructor; getCommandDescriptionList returns this same instance.
        /// </summary>
        List<Types.AppCmdMetricDescriptionClass> cmdList = new List<Types.AppCmdMetricDescriptionClass>();
        List<Types.AppPropertyMetricDescriptionClass> propertyList = new List<Types.AppPropertyMetricDescriptionClass>();

        public FakeFactory()
        {
            // Every entry uses license BasicMachineState. A caller whose license list contains it
            // therefore gets all entries, and any other caller gets only the entries the wildcard
            // predicate accepts.
            cmdList.Add(new AppCmdMetricDescriptionClass(FakeNames.some["BooleanCommand"], (int)eSparkplugDataType.BOOLEAN, false, eLicense.BasicMachineState, null, false, new MetricDescriptionClass("", null)));
            cmdList.Add(new AppCmdMetricDescriptionClass(FakeNames.some["StringCommand"], (int)eSparkplugDataType.STRING, "", eLicense.BasicMachineState, null, true, new MetricDescriptionClass("", null)));
            cmdList.Add(new AppCmdMetricDescriptionClass(FakeNames.some["TemplateCommand"], (int)eSparkplugDataType.TEMPLATE, new SparkplugTemplate(new List<SparkPlugMetricClass>() { new SparkPlugMetricClass("Foo", (int)eSparkplugDataType.STRING, "Bar") , new SparkPlugMetricClass("Elo", (int)eSparkplugDataType.BOOLEAN, true) }), eLicense.BasicMachineState, null, true, new MetricDescriptionClass("", null)));
            cmdList.Add(new AppCmdMetricDescriptionClass(FakeNames.some["IntegerCommand"], (int)eSparkplugDataType.INT32, 0, eLicense.BasicMachineState, null, true, new MetricDescriptionClass("", null)));
            propertyList.Add(new AppPropertyMetricDescriptionClass(FakeNames.some["BooleanProperty"], (int)eSparkplugDataType.BOOLEAN, false, eLicense.BasicMachineState, null, new MetricDescriptionClass("", null)));
            propertyList.Add(new AppPropertyMetricDescriptionClass(FakeNames.some["StringProperty"], (int)eSparkplugDataType.STRING, "HelloWorld", eLicense.BasicMachineState, null, new MetricDescriptionClass("", null)));
            propertyList.Add(new AppPropertyMetricDescriptionClass(FakeNames.some["TemplateProperty"], (int)eSparkplugDataType.TEMPLATE, new SparkplugTemplate(new List<SparkPlugMetricClass>() { new SparkPlugMetricClass("Foo", (int)eSparkplugDataType.STRING, "Bar"), new SparkPlugMetricClass("Elo", (int)eSparkplugDataType.BOOLEAN, true) }), eLicense.BasicMachineState, null, new MetricDescriptionClass("", null)));
            propertyList.Add(new AppPropertyMetricDescriptionClass(FakeNames.some["IntegerProperty"], (int)eSparkplugDataType.INT32, 0, eLicense.BasicMachineState, null, new MetricDescriptionClass("", null)));
        }

        /// <summary>
        /// The factory holds no unmanaged resources; Dispose only suppresses finalisation.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public List<Types.AppCmdMetricDescriptionClass> getCommandDescriptionList()
        {
            return cmdList;
        }
        public List<Types.AppPropertyMetricDescriptionClass> getPropertieDescriptionList()
        {
            return propertyList;
        }

        /// <summary>
        /// Walks cmdList in insertion order and returns a new dictionary on each call, holding the
        /// same MetricClassAppCmd objects rather than copies. An empty license list with a null
        /// predicate yields an empty dictionary.
        /// </summary>
        public ConcurrentDictionary<string, Types.MetricClassAppCmd> getAllLicensedCommands(List<Types.Constants_Enums.eLicense> availableLicenses, dlg_ReturnBool_ParamString wildcarded = null)
        {
            ConcurrentDictionary<string, Types.MetricClassAppCmd> localList = new ConcurrentDictionary<string,Types.MetricClassAppCmd>();

            foreach (AppCmdMetricDescriptionClass cmd in cmdList)
            {
                bool isWildcarded = false;
                if(wildcarded != null)
                {
                    // The predicate sees the metric name plus "/FakedDevice", so a metric named X
                    // is tested as "X/FakedDevice". Wildcard patterns must match that suffixed
                    // form.
                    isWildcarded = wildcarded(cmd.metricClass.SparkPlugMetric.name + "/FakedDevice");
                }


                // The non-short-circuit | changes nothing here, because isWildcarded is already
                // computed; the test is true if either condition holds.
                if ( availableLicenses.Contains(cmd.metricClass.license) | isWildcarded )
                {
                    // If two entries share a name, TryAdd keeps the first one in list order and
                    // silently skips the later one.
                    localList.TryAdd(cmd.metricClass.SparkPlugMetric.name, cmd.metricClass);
                }
             }

            return localList;
        }

        /// <summary>
        /// Same filtering as getAllLicensedCommands, applied to propertyList and returning
        /// MetricClassAppProperty values.
        /// </summary>
        public ConcurrentDictionary<string, Types.MetricClassAppProperty> getAllLicensedProperties(List<Types.Constants_Enums.eLicense> availableLicenses, dlg_ReturnBool_ParamString wildcarded = null)
        {
            ConcurrentDictionary<string, Types.MetricClassAppProperty> localList = new ConcurrentDictionary<string, Types.MetricClassAppProperty>();

            foreach (AppPropertyMetricDescriptionClass cmd in propertyList)
            {
                bool isWildcarded = false;
                if (wildcarded != null)
                {
                    isWildcarded = wildcarded(cmd.metricClass.SparkPlugMetric.name + "/FakedDevice");
                }


                if (availableLicenses.Contains(cmd.metricClass.license) | isWildcarded)
                {
                    localList.TryAdd(cmd.metricClass.SparkPlugMetric.name, cmd.metricClass);
                }
            }

            return localList;
        }

    }
}
