/*
 * Keeps published messages per topic in arrival order, creating a topic's list on its first set.
 */
using System.Collections.Generic;

namespace Utilities
{
    public class mqttMessages
    {

        public Dictionary<string, List<messageContent>> memory = new Dictionary<string, List<messageContent>>();

        public void set(string _topic, byte[] _message, bool _retained)
        {
            if(!memory.ContainsKey(_topic))
            {
                memory[_topic] = new List<messageContent>();
            }
            memory[_topic].Add(new messageContent(_message, _retained));
        }

        /// <summary>
        /// Pops the newest message, last in first out. After set A then B, calls return B, then A,
        /// then an empty array. An unknown or exhausted topic also gives an empty array,
        /// indistinguishable from an empty payload, and the retained flag is ignored.
        /// </summary>
        public byte[] getMessage(string topic)
        {
            if (memory.ContainsKey(topic))
            {
                if(memory[topic].Count > 0)
                {
                    byte[] ret = memory[topic][memory[topic].Count - 1].message;
                    memory[topic].RemoveAt(memory[topic].Count - 1);
                    return ret;
                }
                else
                {
                    return new byte[0];
                }
            }
            else
                return new byte[0];
        }

    }
}
