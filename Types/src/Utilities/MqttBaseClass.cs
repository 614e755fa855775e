/*
 * Abstract base for MQTT transports. It tracks connection state and raises ConnectionStateChanged
 * only when that state actually changes, and it declares connect, send, subscribe, death-topic and
 * diagnostics operations for subclasses. It also stores the command callback for subclasses to
 * invoke.
 */
using static Core.SparkPreferences;
using System;
using System.Threading.Tasks;
using Types;

namespace Utilities
{
    public abstract class MqttBaseClass 
    {

        protected bool _isConnected { get; set; } = false;

        public event Action<bool> ConnectionStateChanged;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // Assigning the current value again raises no event. Handlers receive the new
                // state.
                if(_isConnected != value)
                {
                    _isConnected = value;
                    ConnectionStateChanged?.Invoke(_isConnected);
                }
            }
        }

        public abstract Task<Task> Connect(MqttSpSetupClass setup, long startupTime);
        public abstract void sendBytes(string topic, byte[] message, bool retain);
        public abstract void subscribeDevice(string topic);
        public abstract void setCmdCallback(dlg_ReturnVoid_ParamsString_Byte_CmdCallback _commandCallback);
        public abstract void setDeathTopic(string _newDeathTopic);
        public abstract void sendDiagnostics(string message);

        protected dlg_ReturnVoid_ParamsString_Byte_CmdCallback commandsCallback = null;

    }
}
