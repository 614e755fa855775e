/*
 * Command-line sample that loads the Node.json preferences, wires a FakeDevice to an MQTT
 * transport and runs it until Enter is pressed. Both the device and the transport log to the
 * console through callbacks. The device first gets its licences and is initialised with the
 * preferences and the transport. Only after that are the transport's command callback, death topic
 * and connection set up, and the birth certificate goes out once Connect has completed.
 */
using System;
using System.Linq;
using System.Threading;
using Core;
using Types;

namespace Example
{
    /// <summary>
    /// Runs a FakeDevice licensed for every licence against the broker named in Node.json: its
    /// birth at start, commands from the broker into parseCommands, sendProperties every second,
    /// its death when Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example <folder holding Node.json>");
                return 1;
            }
            PreferencesManager manager = new PreferencesManager(args[0]);
            SparkPreferences preferences = manager.ReadPreferences(out string error);
            if (preferences == null)
            {
                Console.WriteLine(error);
                return 1;
            }
            // Null preferences are fatal, but a non-empty error that comes with preferences only
            // warns, and the run goes on with defaults.
            if (error != string.Empty)
            {
                Console.WriteLine(error + ", defaults used");
            }

            MqttRepresentive transport = new MqttRepresentive();
            transport.OnMessageFromRepresentiveLayer = (sender, message, level) => Console.WriteLine(level + " " + sender + ": " + message);

            FakeDevice device = new FakeDevice();
            device.OnLogFunction = (sender, message, level) => Console.WriteLine(level + " " + sender + ": " + message);
            device.OnErrorFunction = (state, sender, message) => Console.WriteLine("Error " + sender + ": " + message);
            device.OnGetSystemState = () => true;
            // Every value of eLicense is passed, so the device is set up as licensed for all of
            // them.
            device.setDataAccordingToLicense(Enum.GetValues<Constants_Enums.eLicense>().ToList());
            device.init(preferences, transport);

            transport.setCmdCallback((topic, message) => device.parseCommands(topic, message));
            transport.setDeathTopic(Constants_Enums.lanrefen_protocolversion + preferences.MqttSetup.Group_id + Constants_Enums.sp_deathTopicFragment + preferences.MqttSetup.Machine_id);
            // Wait blocks until Connect finishes, so the birth certificate below is sent only
            // after it.
            transport.Connect(preferences.MqttSetup, Helper.GetEpochTimeMsec()).Wait();

            device.sendBirthCertificate(new SparkBirthPayload());
            // The timer first fires one second after start and then every second. Leaving the
            // using block disposes it, which stops new ticks before the death certificate is sent.
            using (Timer timer = new Timer(_ => device.sendProperties(new SparkDataPayload(), new SparkDataPayload()), null, 1000, 1000))
            {
                Console.WriteLine("Running, press Enter to stop.");
                Console.ReadLine();
            }
            device.sendDeathCertificate();
            Thread.Sleep(500);
            MqttRepresentive.mqttClient.StopAsync().Wait();
            return 0;
        }
    }
}
