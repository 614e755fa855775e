/*
 * JSON shapes for commands: one metric with name, type code and value, a list wrapper that becomes
 * the payload, and a command dictionary.
 */
using System.Collections.Generic;

namespace garrolor.mci.opc.server.mqtt

{
    public class MciCommand
    {
        public string name { get; set; }

        public int datatype { get; set; }

        public object value { get; set; }
    }

    public class MciCommandMetrics
    {
        public string Name { get; set; }
        public List<MciCommand> metrics { get; set; }
    }

    public class MciCommands : Dictionary<string, MciCommand>
    {
        public string Name { get; set; }
    }
}
