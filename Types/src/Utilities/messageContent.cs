/*
 * Pairs one published payload with its retain flag for mqttMessages.
 */
namespace Utilities
{
    public class messageContent
    {
        public byte[] message;
        public bool isRetained;
        public messageContent(byte[] m, bool r)
        {
            message = m;
            isRetained = r;
        }
    }
}
