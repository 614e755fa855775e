/*
 * MciOpcTemplateMetric groups child MciOpcMetric entries under one named, timestamped item that
 * has a type code, a category and raw JSON, while each MciOpcMetric carries a single value.
 */
using Newtonsoft.Json.Linq;
using Opc.Ua;
using System;
using System.Collections.Generic;


namespace Garrolor.MCI
{
    internal class MciOpcTemplateMetric

    {
        public MciOpcTemplateMetric()
        {
            // Metrics starts empty rather than null, so children can be added at once.
            Metrics = new List<MciOpcMetric>();
        }

        public string DeviceName { get; set; }

        public string Name { get; set; }

        public  DateTime DateTimeStamp { get; set; }

        public int DataType { get; set; }

        public MetricCategories.MetricType TypeOfMetric {get; set;}

        public List<MciOpcMetric> Metrics { get; set; }

        public JToken JsonData { get; set; }


    }


    internal class MciOpcMetric
    {


        public string Name { get; set; }

        public DateTime DateTimeStamp { get; set; }

        public int DataType { get; set; }

        public object Value { get; set; }

        public MetricCategories.MetricType TypeOfMetric {get; set;}

        public override string ToString()
        {
            // Gives the name, type code and value separated by commas; a null Value leaves the
            // last field empty, for example "Speed,10,".
            return $"{Name},{DataType},{ Value}"   ;
        }

    }
}
