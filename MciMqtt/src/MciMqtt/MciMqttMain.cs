/*
 * Sets up logging and, only when Node.json exists in the shared data folder, reads the preferences
 * from it, registers the message callback and starts the MQTT connection.
 */
using System;
using MciMqtt;
using Core;
using MQTTnet;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;

// Access and Initialize MciMqttServer Settings
namespace MciMqtt
{
    public static class MciMqttMain
    {
        private static SparkPreferences prefs;

        /// <summary>
        /// Resolves to Garrolor\Metrology Communication Interface under the machine-wide
        /// application data folder.
        /// </summary>
        private static string sparkCommonApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrolor", "Metrology Communication Interface");


        public static void Initialize(Action<string, JToken, string> newMessage)
        {
            log.Initialize();
            prefs = new SparkPreferences();

            prefs.CommonDataPath = sparkCommonApplicationData;

            // Get the Node.json File to see if it exists.
            if (!File.Exists(Path.Combine(sparkCommonApplicationData, "Node.json")))
            {
            }
            else
            {
                PreferencesManager prefManager = new PreferencesManager(sparkCommonApplicationData);
                string msg = string.Empty;
                prefs = prefManager.ReadPreferences(out msg);

                // Set again because the preferences just read replace the default object built
                // above.
                prefs.CommonDataPath = sparkCommonApplicationData;
                log.Add(msg);

                MciMqtt.NewMessage = newMessage;

                MciMqtt.Init(prefs);
            }
        }

        /// <summary>
        /// MciMqtt.Shutdown joins the queue thread, which exists only if Initialize found
        /// Node.json.
        /// </summary>
        public static void Shutdown()
        {
            MciMqtt.Shutdown();
        }

    }
}
