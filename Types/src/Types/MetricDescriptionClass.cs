/*
 * Pairs command and property metrics with descriptive text; each wrapper builds its metric object
 * directly from its constructor arguments. FakeDevice returns lists of these wrappers from the
 * factory.
 */
using System;
using System.Collections.Generic;

namespace Types
{
    public class MetricDescriptionClass
    {
        public string overall;
        public List<string> submetrics = new List<string>();

        /// <summary>
        /// A null _submetrics keeps the fresh empty list, while a passed list is stored by
        /// reference, so the caller's later changes appear here.
        /// </summary>
        public MetricDescriptionClass(string _overall, List<string> _submetrics = null)
        {
            if (_submetrics != null)
            {
                this.submetrics = _submetrics;
            }
            this.overall = _overall;
        }
    }

    public class AppCmdMetricDescriptionClass
    {
        public MetricDescriptionClass description;
        public MetricClassAppCmd metricClass;
        public AppCmdMetricDescriptionClass(  string _name, int _dataType, Object _objvalue, Types.Constants_Enums.eLicense _licenseLevel, dlg_Object_Object_callBackFunction _callback, bool _allowedInError, MetricDescriptionClass desc)
        {
            // All arguments except desc go to MetricClassAppCmd; desc is stored as given, even if
            // it is null.
            metricClass = new MetricClassAppCmd(_name, _dataType, _objvalue, _licenseLevel, _callback, _allowedInError);
            description = desc;
        }
    }

    /// <summary>
    /// Pairs a property metric with its description; the constructor arguments go straight to
    /// MetricClassAppProperty.
    /// </summary>
    public class AppPropertyMetricDescriptionClass
    {
        public MetricDescriptionClass description;
        public MetricClassAppProperty metricClass;
        public AppPropertyMetricDescriptionClass(string _name, int _dataType, Object _objvalue, Types.Constants_Enums.eLicense _licenseLevel, dlg_Object_Object_callBackFunction _callback, MetricDescriptionClass desc)
        {
            // Through sendProperty, the new property starts with sendActive false unless its name
            // contains one of the IsOk fragments.
            metricClass = new MetricClassAppProperty(_name, _dataType, _objvalue, _licenseLevel, _callback);
            description = desc;
        }
    }
}
