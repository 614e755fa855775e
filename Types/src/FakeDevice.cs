/*
 * FakeDevice is a Device subclass that gets its command and property descriptions from a
 * FakeFactory. In setDataAccordingToLicense it fills the base cmds and properties maps with the
 * licensed entries and attaches handlers to four named commands. Each handler casts the incoming
 * value and writes it to a matching property through setProperty, so a command is echoed into a
 * property that the base class publishes once it has changed. init and parseCommands only delegate
 * to Device, and Start and Stop do nothing. Handlers return false on success and true when
 * anything inside their try block throws.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Utilities;
using Types;
using Core;

public class FakeDevice : Device
{
    /// <summary>
    /// The finalizer writes a fixed text to the console whenever the garbage collector finalizes an
    /// instance.
    /// </summary>
    ~FakeDevice()
    {
        Console.WriteLine("blah");
    }
    private FakeFactory dataFactory = new FakeFactory();
    TimeSpan _interval = TimeSpan.FromMilliseconds(100);
    public FakeDevice()
    {
        myDeviceName = "FakedDevice";
    }

    public override List<AppCmdMetricDescriptionClass> getAvailableControls()
    {
        return dataFactory.getCommandDescriptionList();
    }

    public override List<AppPropertyMetricDescriptionClass> getAvailableProperties()
    {
        return dataFactory.getPropertieDescriptionList();
    }

    public override void setDataAccordingToLicense(List<Constants_Enums.eLicense> availableLicenses, dlg_ReturnBool_ParamString wildcarded = null)
    {
        // This must run before any handler fires, because setProperty reads the properties map
        // assigned here; a second call reassigns both maps.
        cmds = dataFactory.getAllLicensedCommands(availableLicenses, wildcarded);
        properties = dataFactory.getAllLicensedProperties(availableLicenses, wildcarded);

        // Only keys equal to one of the four names get a handler here; every other licensed
        // command keeps the callback the factory gave it.
        foreach(KeyValuePair<string, MetricClassAppCmd> pair in cmds)
        {
            if (pair.Key == FakeNames.some["BooleanCommand"])
            {
                pair.Value.cmdCallback = onBool;
            }
            if (pair.Key == FakeNames.some["StringCommand"])
            {
                pair.Value.cmdCallback = onString;
            }
            if (pair.Key == FakeNames.some["TemplateCommand"])
            {
                pair.Value.cmdCallback = onTemplate;
            }
            if (pair.Key == FakeNames.some["IntegerCommand"])
            {
                pair.Value.cmdCallback = onInteger;
            }
        }
    }

    public override void init(SparkPreferences preferences, MqttBaseClass transportLayer)
    {
        base.init(preferences, transportLayer);
    }

    public override void parseCommands(string topic, byte[] msgContent, bool satisfiedMachines = true)
    {
        base.parseCommands(topic, msgContent, satisfiedMachines);
    }

    public override void Start()
    {
    }

    public override void Stop()
    {
    }

    object onBool(object boolValue)
    {
        try
        {
            // A value that is not a boxed bool throws InvalidCastException, which is caught below
            // and reported as true.
            bool value = (bool)boolValue;
            setProperty(FakeNames.some["BooleanProperty"], value);
            return false;
        }
        catch(Exception e)
        {
            Console.WriteLine(e.Message);
            return true;
        }
    }

    object onString(object stringValue)
    {
        try
        {
            string value = (string)stringValue;
            setProperty(FakeNames.some["StringProperty"], value);
            return false;
        }
        catch(Exception e)
        {
            Console.WriteLine(e.Message);
            return true;
        }
    }

    object onTemplate(object templateValue)
    {
        try
        {
            // Any object that is not a SparkplugTemplate fails the cast and ends in the catch
            // branch.
            SparkplugTemplate value = (SparkplugTemplate)templateValue;
            setProperty(FakeNames.some["TemplateProperty"], value);

            return false;
        }
        catch(Exception e)
        {
            Console.WriteLine(e.Message);
            return true;
        }
    }

    object onInteger(object integerValue)
    {
        try
        {
            // Convert.ToInt32 accepts other numeric types and numeric strings, rounding half to
            // even (2.5 becomes 2, 3.5 becomes 4) and throwing OverflowException for out-of-range
            // values such as 3000000000L.
            int value = Convert.ToInt32(integerValue);
            setProperty(FakeNames.some["IntegerProperty"], value);
            return false;
        }
        catch(Exception e)
        {
            Console.WriteLine(e.Message);
            return true;
        }
    }
}
