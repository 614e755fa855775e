/*
 * Startup entry point that loads the broker settings from Node.json in the shared application-data
 * folder and starts the MQTT bridge; when that file is absent, MciMqtt.Init is never called and no
 * connection is made.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Protocol;
using Garrolor.MCI;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Core;

namespace MciMqtt
{
    public static class MciMqttMain
    {

        /// <summary>
        /// A folder named "Garrolor/Metrology Communication Interface" under the machine-wide
        /// application-data folder.
        /// </summary>
        static string sparkCommonApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Garrolor", "Metrology Communication Interface");
        static Core.SparkPreferences prefs;
        /// <summary>
        /// The log is initialized first because MciMqtt writes to it; the default preferences built
        /// below are replaced by the ones read from file.
        /// </summary>
        public static void Initialize(MciOpcNodeManager nodeManager)
        {
            log.Initialize();
            // Always re-read the setting file at startup, in case the settings changed.
            prefs = new SparkPreferences();
            prefs.CommonDataPath = sparkCommonApplicationData;
            if (File.Exists(Path.Combine(sparkCommonApplicationData, "Node.json")))
            {
                PreferencesManager manager = new PreferencesManager(sparkCommonApplicationData);
                string msg = string.Empty;
                prefs = manager.ReadPreferences(ref msg);
                //The read preferences don't set the CommonDataPath, so set it here
                prefs.CommonDataPath = sparkCommonApplicationData;
                MciMqtt.Init(prefs, nodeManager);
            }
        }
	}
}
