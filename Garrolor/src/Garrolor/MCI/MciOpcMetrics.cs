/*
 * Holds a device name, metric category and metric list; the constructor leaves Metrics null.
 */
using System.Collections.Generic;

namespace Garrolor.MCI
{
    internal class MciOpcMetrics 

    {



        public string DeviceName { get; set; }

       public MetricCategories.MetricType TypeOfMetric {get; set;}

        public List<MciOpcMetric> Metrics { get; set; }

        public MciOpcMetrics()
        { 
        }
    }
}
