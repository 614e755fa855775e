/*
 * Runs the MCI node manager in-process and serves a line-based console protocol against its
 * address space. Main builds the manager and its address space, then hands each nonblank input
 * line to Serve while holding the manager's Lock. Any exception is printed as an error and the
 * loop carries on. Serve dispatches on the first word: Lookup turns the second word into a node,
 * Parse turns the remaining text into a typed value, and Describe and Format render nodes and
 * values back as text. Input ends at end of stream or at a quit line. After that the address space
 * is torn down, the manager is disposed and, if it was started, MQTT is shut down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garrolor.MCI;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Opc.Ua.Server;

namespace MciOpcServerCore
{
    /// <summary>
    /// The start of the MCI OPC server. It does the OPC UA server's part for the node manager:
    /// creates it with the server and its configuration, builds the address space, then serves
    /// client requests read as lines from standard input (browse, read, write, call, quit).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MciOpcNodeManager nodeManager = new MciOpcNodeManager(new ServerInternalData(), new ApplicationConfiguration());
            // The map of external references is created empty and not kept, so any references the
            // manager records in it go nowhere after this call.
            nodeManager.CreateAddressSpace(new Dictionary<NodeId, IList<IReference>>());
            Console.WriteLine("MCI OPC server ready: browse, read <id>, write <id> <value>, call <id> [args...], quit");

            string line;
            // Reading stops at end of input as well as at quit, so a piped file of requests ends
            // the server cleanly. Blanks around quit are ignored, but a line such as "quit now"
            // goes to Serve and is rejected as an unknown request.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Only spaces separate words, and a run of them counts as one separator, so a tab
                // stays inside a word.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    // Each request holds the manager's Lock for its whole run, so it sees the
                    // nodes in one consistent state with respect to any other code that takes the
                    // same lock.
                    lock (nodeManager.Lock)
                    {
                        Serve(nodeManager, words);
                    }
                }
                catch (Exception e)
                {
                    // A failing request only prints its message, and the loop goes on with the
                    // next line.
                    Console.WriteLine("error: " + e.Message);
                }
            }

            nodeManager.DeleteAddressSpace();
            nodeManager.Dispose();
            // MQTT runs only where Node.json was found.
            if (MciMqtt.MciMqtt.MessageQueueThread != null)
            {
                MciMqtt.MciMqttMain.Shutdown();
            }
        }

        private static void Serve(MciOpcNodeManager nodeManager, string[] words)
        {
            switch (words[0])
            {
                case "browse":
                    // Browsing always starts from the node with the string id MCI in the manager's
                    // namespace and prints the whole tree below it.
                    Browse(nodeManager, nodeManager.Find(new NodeId("MCI", nodeManager.NamespaceIndex)), 0);
                    break;
                case "read":
                    Console.WriteLine(Describe(Lookup(nodeManager, words)));
                    break;
                case "write":
                    if (!(Lookup(nodeManager, words) is BaseVariableState variable))
                    {
                        throw new ArgumentException(words[1] + " is not a variable");
                    }
                    // Everything after the node id is rejoined with single spaces, so "write 7
                    // hello   world" writes "hello world". The line printed is the ServiceResult
                    // of the write.
                    Console.WriteLine(variable.WriteValue(nodeManager.SystemContext, Parse(string.Join(" ", words.Skip(2)), variable.DataType)));
                    break;
                case "call":
                    if (!(Lookup(nodeManager, words) is MethodState method))
                    {
                        throw new ArgumentException(words[1] + " is not a method");
                    }
                    Argument[] declared = method.InputArguments?.Value ?? new Argument[0];
                    // Fewer words than declared arguments are allowed, and the shorter input list
                    // goes to the method as it is. This check also keeps declared[i] in range:
                    // with two declared arguments, "call 9 1 2 3" is refused, while "call 9 1"
                    // calls with one input.
                    if (words.Length - 2 > declared.Length)
                    {
                        throw new ArgumentException(method.BrowseName.Name + " takes " + declared.Length + " arguments");
                    }
                    List<object> inputs = words.Skip(2).Select((text, i) => Parse(text, declared[i].DataType)).ToList();
                    List<object> outputs = new List<object>();
                    ServiceResult result = method.Call(nodeManager.SystemContext, inputs, outputs);
                    // Outputs are printed after a colon only when the call succeeded and returned
                    // at least one.
                    Console.WriteLine(result + (ServiceResult.IsGood(result) && outputs.Count > 0 ? ": " + string.Join(", ", outputs.Select(Format)) : ""));
                    break;
                default:
                    throw new ArgumentException("unknown request " + words[0]);
            }
        }

        /// <summary>
        /// An id is an identifier in the node manager's namespace: a number or a name.
        /// </summary>
        private static NodeState Lookup(MciOpcNodeManager nodeManager, string[] words)
        {
            if (words.Length < 2)
            {
                throw new ArgumentException(words[0] + " needs a node id");
            }
            // Any text that parses as an unsigned 32-bit number becomes a numeric id, so "read 12"
            // looks up numeric id 12, and a string id made only of digits cannot be reached. Text
            // such as "-3" or "Temp" becomes a string id.
            NodeId id = uint.TryParse(words[1], out uint number) ? new NodeId(number, nodeManager.NamespaceIndex) : new NodeId(words[1], nodeManager.NamespaceIndex);
            return nodeManager.Find(id) ?? throw new ArgumentException("unknown node " + words[1]);
        }

        /// <summary>
        /// The text as the value of the given OPC UA data type, converted as the node manager
        /// converts MQTT values; text in JSON array form, such as [[1.5,2.5],[3.5,4.5]], is read
        /// as JSON.
        /// </summary>
        private static object Parse(string text, NodeId dataType)
        {
            // Only text that begins with [ is parsed as JSON; invalid JSON throws, and Main
            // reports that as an error.
            object value = text.StartsWith("[") ? JToken.Parse(text) : text;
            // A data type with a numeric identifier selects the conversion; any other data type,
            // or none, leaves the text or JSON token unconverted.
            return dataType?.Identifier is uint type ? MciOpcConverters.ConvertDataValue(value, type, ValueRanks.Scalar) : value;
        }

        private static void Browse(MciOpcNodeManager nodeManager, NodeState node, int depth)
        {
            Console.WriteLine(new string(' ', 2 * depth) + Describe(node));
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            node.GetChildren(nodeManager.SystemContext, children);
            foreach (BaseInstanceState child in children)
            {
                Browse(nodeManager, child, depth + 1);
            }
        }

        private static string Describe(NodeState node)
        {
            // Every line starts with the browse name and the identifier, as in Speed [42]. A
            // method adds (method) and no value; a variable adds = value and, when set, its
            // dimensions joined by x, such as (2 x 3).
            string text = node.BrowseName.Name + " [" + node.NodeId.Identifier + "]";
            if (node is MethodState)
            {
                return text + " (method)";
            }
            if (node is BaseVariableState variable)
            {
                text += " = " + Format(variable.Value);
                if (variable.ArrayDimensions != null)
                {
                    text += " (" + string.Join(" x ", variable.ArrayDimensions) + ")";
                }
            }
            return text;
        }

        private static string Format(object value)
        {
            if (value is string text)
            {
                return "\"" + text + "\"";
            }
            if (value is Array array)
            {
                if (array.Rank == 2)
                {
                    // A two-dimensional array prints row by row: a double[2,2] holding 1.5, 2.5,
                    // 3.5 and 4.5 gives [[1.5, 2.5], [3.5, 4.5]].
                    return "[" + string.Join(", ", Enumerable.Range(0, array.GetLength(0)).Select(row => "[" + string.Join(", ", Enumerable.Range(0, array.GetLength(1)).Select(column => Format(array.GetValue(row, column)))) + "]")) + "]";
                }
                // Any other array, including one of three or more dimensions, prints flat in
                // enumeration order. A jagged array nests, because each element goes through
                // Format again.
                return "[" + string.Join(", ", array.Cast<object>().Select(Format)) + "]";
            }
            // The invariant culture keeps 1.5 from printing as 1,5 under locales that use a
            // decimal comma.
            return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
