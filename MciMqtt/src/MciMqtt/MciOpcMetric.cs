/*
 * Holds metric data for the OPC side: a device's list of metrics, a template metric with its own
 * nested metrics and raw JSON, and single metrics with name, type code, value and timestamp. It
 * also provides log, a static wrapper that writes every message at Trace level through NLog to a
 * daily file.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MciMqtt
{
    class MciOpcMetrics
    {
        public string DeviceName { get; set; }

        public MetricCategories.MetricType TypeOfMetric { get; set; }

        public List<MciOpcMetric> Metrics { get; set; }
    }

    class MciOpcTemplateMetric
    {
        /// <summary>
        /// Metrics starts empty rather than null, so entries can be added right away.
        /// </summary>
        public MciOpcTemplateMetric()
        {
            Metrics = new List<MciOpcMetric>();
        }
        public string DeviceName { get; set; }
        public string Name { get; set; }

        public DateTime DateTimeStamp { get; set; }

        public int DataType { get; set; }

        public MetricCategories.MetricType TypeOfMetric { get; set; }

        public List<MciOpcMetric> Metrics { get; set; }

        public JToken JsonData { get; set; }
    }

    class MciOpcMetric
    {
        public string Name { get; set; }

        public DateTime DateTimeStamp { get; set; }

        public int DataType { get; set; }

        public object Value { get; set; }

        public MetricCategories.MetricType TypeOfMetric { get; set; }

        public override string ToString()
        {
            // Joins name, type code and value with commas, for example "Temp,10,21.5".
            return string.Format("{0},{1},{2}", Name, DataType, Value);
        }
    }


    public static class log
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Points at Write, so calling it logs at Trace level, as Add does.
        /// </summary>
        public static WriteDelegate WriteDelegateInstance = Write;

        public delegate void WriteDelegate(string message);

        public static void Initialize()
        {
            Configure();
        }

        public static void Add(string message)
        {
            Write(message);
        }

        public static void Write(string message)
        {
            logger.Trace(message);
        }

        /// <summary>
        /// Replaces any existing NLog configuration with one file target that takes every level
        /// from Trace to Fatal from all loggers. The file name changes daily through ${shortdate},
        /// and a file above 1,000,000 bytes is archived with a date and a sequence number.
        /// </summary>
        private static void Configure()
        {
            NLog.Config.LoggingConfiguration logConfig = new NLog.Config.LoggingConfiguration();

            // Create targets and add them to the configuration 
            NLog.Targets.FileTarget logfile = new NLog.Targets.FileTarget("logfile")
            {
                FileName = @"C:\ProgramData\Garrolor\Metrology Communication Interface\Log\MQTTOPCLog-${shortdate}.txt",
                ArchiveFileName = @"C:\ProgramData\Garrolor\Metrology Communication Interface\Log\MQTTOPCLog-${shortdate}-{##}.txt",
                ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.DateAndSequence,
                ArchiveEvery = NLog.Targets.FileArchivePeriod.Day,
                ArchiveAboveSize = 1000000
            };

            logConfig.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, logfile, "*");
            NLog.LogManager.Configuration = logConfig;
        }

    }
}
