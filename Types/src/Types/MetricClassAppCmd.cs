/*
 * Wraps one command metric with its license level, an allowedInError flag and the callback that
 * Device.parseCommands invokes when a matching command arrives.
 */
using System;
using Sparkplug.Protobuf;

using MQTTnet.Extensions.ManagedClient;
using MQTTnet;
using MQTTnet.Protocol;
using Core;

namespace Types
{
    public class MetricClassAppCmd
    {        
        public dlg_Object_Object_callBackFunction cmdCallback;        
        
        public MetricClassAppCmd( string _name, int _dataType, Object _objvalue, Constants_Enums.eLicense _licenseLevel, dlg_Object_Object_callBackFunction _callback, bool _allowedInError)
        {
            // parseCommands compares this metric's datatype with the incoming command's datatype
            // before it calls cmdCallback.
            this.SparkPlugMetric = new SparkPlugMetricClass(_name, _dataType, _objvalue);
            this.license = _licenseLevel;
            this.cmdCallback = _callback;
            this.allowedInError = _allowedInError;
        }

        public SparkPlugMetricClass SparkPlugMetric { get; set; }

        public Constants_Enums.eLicense license { get; set; }

        public bool allowedInError { get; set; }

        /// <summary>
        /// This returns the stored instance itself, which is why sendBirthCertificate builds a copy
        /// before appending the device name.
        /// </summary>
        public SparkPlugMetricClass getSpmMetric()
        {
            return this.SparkPlugMetric;
        }
    }
}
