/*
 * Drives the server end to end: in-process through ServerRun's browse, read, write and call
 * requests, and once as a separate dotnet process. Place writes a settings file under the shared
 * application-data folder and returns an action that puts the previous state back. Tests call that
 * action in finally blocks, so the machine's files are restored even when an assertion fails. The
 * expected strings fix the browse layout and the status text printed per request. Browse indents
 * two spaces per level and shows the name, the identifier in brackets, then " = value" or "
 * (method)".
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MCI.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// The tests write their settings under this machine-wide folder, so running them changes
        /// shared files until the restore actions run.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrolor", "Metrology Communication Interface");

        /// <summary>
        /// Writes a settings file for a test; the returned action puts back what was there.
        /// </summary>
        public static Action Place(string relativePath, string content)
        {
            string path = Path.Combine(DataFolder, relativePath);
            // Creates subfolders such as opc that may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Null records that there was no file, so the restore deletes the file instead of
            // writing old content.
            string before = File.Exists(path) ? File.ReadAllText(path) : null;
            File.WriteAllText(path, content);
            return () =>
            {
                if (before == null)
                {
                    File.Delete(path);
                }
                else
                {
                    File.WriteAllText(path, before);
                }
            };
        }

        [Fact]
        public void StartServesTheExampleAddressSpace()
        {
            using (ServerRun server = new ServerRun())
            {
                string browse = server.Send("browse");
                Assert.Contains("MCI [MCI]\n  Example [Example]\n    Data [Data] = 1\n", browse);
                Assert.Contains("ExampleArray [ExampleArray] = [[11.1234, 12.1234", browse);
                Assert.Contains("(3 x 6)", browse);
                Assert.Contains("Echo [Echo] = \"Prop/State\"", browse);
                Assert.Contains("exampleVariable [Example_exampleVariable]", browse);
                Assert.Contains("MethodState [2]", browse);
                Assert.Contains("Start [3] (method)", browse);
                Assert.Contains("ExampleMethod2 [ExampleMethod2] (method)", browse);

                // Node 3 echoes both inputs with Good, and MethodState then holds the first
                // argument, 5. One argument gives BadArgumentsMissing. -1 gives an error and
                // leaves MethodState at 5. ExampleMethod2 then sets it to 6.
                Assert.Equal("Good: 5, 7\n", server.Send("call 3 5 7"));
                Assert.Equal("MethodState [2] = 5\n", server.Send("read 2"));
                Assert.Equal("BadArgumentsMissing\n", server.Send("call 3 5"));
                Assert.StartsWith("error: ", server.Send("call 3 -1 2"));
                Assert.Equal("MethodState [2] = 5\n", server.Send("read 2"));
                Assert.Equal("Good: 6, 8\n", server.Send("call ExampleMethod2 6 8"));
                Assert.Equal("MethodState [2] = 6\n", server.Send("read 2"));

                // A scalar is a type mismatch for the array node. A nested list is accepted and
                // replaces the value with a two-by-two array, though browse showed 3 x 6.
                Assert.Equal("BadTypeMismatch\n", server.Send("write ExampleArray 1.5"));
                Assert.Equal("Good\n", server.Send("write ExampleArray [[1.5,2.5],[3.5,4.5]]"));
                Assert.StartsWith("ExampleArray [ExampleArray] = [[1.5, 2.5], [3.5, 4.5]]", server.Send("read ExampleArray"));
                Assert.Equal("Good\n", server.Send("write Echo hello"));
                Assert.Equal("Echo [Echo] = \"hello\"\n", server.Send("read Echo"));
                // Node 2 is read-only. A non-numeric value for Data gives a parse error, and an
                // unknown name gives "unknown node".
                Assert.Equal("BadNotWritable\n", server.Send("write 2 9"));
                Assert.StartsWith("error: The input string", server.Send("write Data many"));
                Assert.Equal("error: unknown node Nothing\n", server.Send("read Nothing"));
                Assert.True(server.Quit());
            }
        }

        [Fact]
        public void SavedDevicesAppearAtTheStart()
        {
            // The saved device name becomes the top node. Metrics prefixed Prop/ go under
            // Saved-Properties and those prefixed DCon/ under Saved-Commands. Metrics holding
            // nested metrics become folders, and command entries also get a _Method node.
            Action restoreDevice = Place(Path.Combine("opc", "MciOpcServerDeviceConfig.json"), "{\"name\": \"Saved\"}");
            Action restoreBirth = Place(Path.Combine("opc", "MciOpcServerDbirthConfig.json"), "{\"metrics\":[" +
                "{\"name\":\"Prop/Temperature\",\"datatype\":10,\"value\":21.5}," +
                "{\"name\":\"Prop/Word\",\"datatype\":6,\"value\":40000},{\"name\":\"Prop/Count\",\"datatype\":7,\"value\":3000000000},{\"name\":\"Prop/Gain\",\"datatype\":9,\"value\":1e30}," +
                "{\"name\":\"DCon/Move\",\"datatype\":3,\"value\":0}," +
                "{\"name\":\"Prop/Position\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"X\",\"datatype\":10,\"value\":1.5}]}}," +
                "{\"name\":\"DCon/Goto\",\"datatype\":19,\"value\":{\"metrics\":[{\"name\":\"TargetX\",\"datatype\":10,\"value\":0.0}]}}]}");
            try
            {
                using (ServerRun server = new ServerRun())
                {
                    string browse = server.Send("browse");
                    // The nested template shows as a Position folder with X inside. The command
                    // template Goto gets a Run_Goto flag set to False beside its TargetX.
                    Assert.Contains("  Saved [Saved]\n    Saved-Properties [Saved-Properties]\n      Position [Position]\n        X [X] = 1.5\n      Temperature [Temperature] = 21.5\n", browse);
                    Assert.Contains("    Saved-Commands [Saved-Commands]\n      Goto [Goto]\n        TargetX [TargetX] = 0\n        Run_Goto [Run_Goto] = False\n      Goto_Method [Goto_Method] (method)\n", browse);
                    Assert.Contains("      Move [Move] = 0\n      Move_Method [Move_Method] (method)\n        InputArguments [Move_MethodArgs] = [Move_arg]\n", browse);
                    // Properties are read-only. A command template's inner value takes a scalar
                    // but not a list.
                    Assert.Equal("BadNotWritable\n", server.Send("write Temperature 3"));
                    // 40000, 3000000000 and 1e30 read back unchanged. The last one is printed in
                    // exponent form as 1E+30.
                    Assert.Equal("Word [Word] = 40000\n", server.Send("read Word"));
                    Assert.Equal("Count [Count] = 3000000000\n", server.Send("read Count"));
                    Assert.Equal("Gain [Gain] = 1E+30\n", server.Send("read Gain"));
                    Assert.Equal("Good\n", server.Send("write TargetX 3"));
                    Assert.Equal("BadTypeMismatch\n", server.Send("write TargetX [4]"));
                }
            }
            finally
            {
                // Both restores run even if the server or an assertion throws.
                restoreDevice();
                restoreBirth();
            }
        }

        [Fact]
        public void StartGoesOnWhenMqttCannotBeSetUp()
        {
            // Node.json with an empty Broker: the server must still start, answer "read Data", and
            // exit with code 0 after quit.
            Action restoreNodeJson = Place("Node.json", "{\"MqttSetup\":{\"Broker\":\"\",\"Group_id\":\"G\",\"Machine_id\":\"M\"}}");
            try
            {
                // Runs the built server assembly through the dotnet host with input and output
                // redirected, so the exit code can be checked.
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
                start.ArgumentList.Add(typeof(MciOpcServerCore.Program).Assembly.Location);
                using (Process server = Process.Start(start))
                {
                    server.StandardInput.WriteLine("read Data");
                    server.StandardInput.WriteLine("quit");
                    // ReadToEnd returns only once the process closes its output, after quit;
                    // WaitForExit then bounds the wait at 30 seconds.
                    string output = server.StandardOutput.ReadToEnd();
                    Assert.True(server.WaitForExit(30000));
                    Assert.Equal(0, server.ExitCode);
                    Assert.Contains("Data [Data] = 1\n", output);
                }
            }
            finally
            {
                restoreNodeJson();
            }
        }
    }
}
