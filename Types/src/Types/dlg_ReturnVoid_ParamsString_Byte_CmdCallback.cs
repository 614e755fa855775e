/*
 * Delegate receiving a topic and a raw byte payload; MqttSimulation calls it for intercepted and
 * subscribed topics.
 */
namespace Types
{
    public delegate void dlg_ReturnVoid_ParamsString_Byte_CmdCallback(string topic, byte[] msg);
}
