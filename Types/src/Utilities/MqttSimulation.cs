/*
 * Implements the MQTT base without any broker: connecting only flips IsConnected, and each publish
 * is routed in memory. A send goes to an Intercepter handler registered for that exact topic.
 * Otherwise it is stored in theMessages if nobody has subscribed to the topic, or passed to the
 * command callback if someone has. Subscribing to a topic therefore makes later sends on it loop
 * back as incoming commands.
 */
using static Core.SparkPreferences;
using Sparkplug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Types;

namespace Utilities
{

    public class MqttSimulation : MqttBaseClass
    {
        public string deathTopic = "";
        public string diagnosisTopic = "DiagnosticMqttLog";
        public mqttMessages theMessages = new mqttMessages();
        public List<string> subscriptionTopics = new List<string>();
        public Dictionary<string, dlg_ReturnVoid_ParamsString_Byte_CmdCallback> Intercepter = new Dictionary<string, dlg_ReturnVoid_ParamsString_Byte_CmdCallback>();


        public void Disconnect()
        {
            IsConnected = false;
        }

        /// <summary>
        /// The zero-length await only makes the method genuinely async. setup and startupTime are
        /// ignored, and the result is an already completed task.
        /// </summary>
        public override async Task<Task> Connect(MqttSpSetupClass setup, long startupTime)
        {
            await Task.Delay(0);
            IsConnected = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Interceptors take priority over subscriptions. A subscribed topic with no callback set
        /// drops the message, and the retain flag matters only when the message is stored.
        /// </summary>
        public override void sendBytes(string topic, byte[] message, bool retain)
        {
            if (Intercepter.ContainsKey(topic))
            {
                Intercepter[topic](topic, message);
            }
            else if (!subscriptionTopics.Contains(topic))
            {
                theMessages.set(topic, message, retain);
            }
            else
            {
                if (commandsCallback != null)
                {
                    commandsCallback(topic, message);
                }
            }
        }

        public override void subscribeDevice(string topic)
        {
            if (!subscriptionTopics.Contains(topic))
            {
                subscriptionTopics.Add(topic);
            }
        }

        public override void setCmdCallback(dlg_ReturnVoid_ParamsString_Byte_CmdCallback _commandCallback)
        {
            commandsCallback = _commandCallback;
        }

        /// <summary>
        /// The death topic is only recorded; nothing here publishes to it.
        /// </summary>
        public override void setDeathTopic(string _newDeathTopic)
        {
            deathTopic = _newDeathTopic;
        }

        public override void sendDiagnostics(string message)
        {
            // Prefixes the local time, formatted by the current culture, and stores the UTF-8
            // bytes as a non-retained message under diagnosisTopic.
            message = DateTime.Now.ToString() + "," + message;
            theMessages.set(diagnosisTopic, Encoding.UTF8.GetBytes(message),false);
        }
    }
}
