/*
 * Tracks one property metric and whether it must be sent. SetSpmValue and Check set
 * HasValueChanged only on a real change. Device.sendProperties polls isReadyToSend and clears the
 * flag through GetSpmValueChangeFlag when it takes the metric. A separate sendActive flag, set
 * through sendProperty, marks whether the metric also goes into the low-memory selection.
 */
using System;
using System.Linq;
using Sparkplug.Protobuf;

using MQTTnet.Extensions.ManagedClient;
using MQTTnet;
using MQTTnet.Protocol;
using Core;

namespace Types
{
    public class MetricClassAppProperty
    {
        public bool HasValueChanged { get; set; } = false;
        private bool sendActive { get; set; } = false;

        public MetricClassAppProperty(string _name, int _dataType, Object _objvalue, Constants_Enums.eLicense _licenceLevel, dlg_Object_Object_callBackFunction _callBack)
        {
            this.SparkPlugMetric = new SparkPlugMetricClass(_name, _dataType, _objvalue);
            this.license = _licenceLevel;
            // In the constructor this makes sendActive false, except for names containing the two
            // fragments below, which are always true.
            sendProperty(false);
            this.callBack = _callBack; //Register the Pointer-to-function in the Class
        }

        public SparkPlugMetricClass SparkPlugMetric { get; set; }

        public Constants_Enums.eLicense license { get; set; }

        public dlg_Object_Object_callBackFunction callBack { get; set; }

        public void sendProperty(object newValue)
        {
            // handled differently so the plachold messages are ignored
            if (this.SparkPlugMetric.name.Contains("Prop/IsOk") ||
                this.SparkPlugMetric.name.Contains("Properties/StateIsOk"))
            {
                sendActive = true;
            }
            else
                this.sendActive = (bool)newValue;
        }

        public bool isReadyToSend()
        {
            return HasValueChanged;
        }
        public bool isForLowMemoryTopic()
        {
            return sendActive;
        }

        public void Check()
        {//Call the Function if provided and update Metrics with the result
            if (this.callBack == null) return;

            // The callback is called with null, and its return value is taken as the current
            // value.
            object t = this.callBack(null);

            // object.Equals compares boxed values by value, so boxed int 5 equals boxed int 5, but
            // int 5 and long 5 differ and count as a change.
            if (!object.Equals(t, this.SparkPlugMetric.value))
            {
                this.SparkPlugMetric.value = t;

                this.SparkPlugMetric.timestamp = Core.Helper.GetEpochTimeMsec();
                this.HasValueChanged = true;
            }
        }


        public void SetSpmValue(object newValue)
        {
            System.Diagnostics.Debug.WriteLine(string.Format("SparkPlugMetric: {0} = {1}", this.SparkPlugMetric.name, this.SparkPlugMetric.value));
            // A null newValue throws here; a boxed int 1 against a stored long 1 is treated as
            // changed.
            if (!newValue.Equals(this.SparkPlugMetric.value))
            {
                System.Diagnostics.Debug.WriteLine("SparkPlugMetric: " + this.SparkPlugMetric.name + " has changed.");
                this.HasValueChanged = true;
                this.SparkPlugMetric.value = newValue;
                this.SparkPlugMetric.timestamp = Core.Helper.GetEpochTimeMsec();
            }
        }

        public string GetMetricName()
        {
            return this.SparkPlugMetric.name;
        }

        public object GetMetricValue()
        {
            return this.SparkPlugMetric.value;
        }

        public SparkPlugMetricClass GetSpmValueChangeFlag()
        {
            // Reading the metric clears the flag, so isReadyToSend returns false until the next
            // change. Because sendBirthCertificate also uses this, a birth message consumes any
            // pending change.
            this.HasValueChanged = false;
            return this.SparkPlugMetric;
        }
    }
}
