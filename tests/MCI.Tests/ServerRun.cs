/*
 * Runs the server's Main on a thread with the console swapped out. Input comes from a LineFeed
 * over a blocking queue, and output goes to a synchronized StringWriter. Send queues a request and
 * then an end marker. The server answers the marker as an unknown request, so the text before that
 * echo is the request's reply. The console streams are process-wide: Dispose quits a running
 * server and puts the original streams back.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace MCI.Tests
{
    /// <summary>
    /// Runs the MCI OPC server's start on a thread, feeding its standard input line by line and
    /// reading back what each request printed.
    /// </summary>
    public sealed class ServerRun : IDisposable
    {
        private const string End = "end-of-request";
        private readonly BlockingCollection<string> input = new BlockingCollection<string>();
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter synchronizedOutput;
        private readonly TextReader oldIn = Console.In;
        private readonly TextWriter oldOut = Console.Out;
        private readonly Thread thread;

        public ServerRun()
        {
            Console.SetIn(new LineFeed(input));
            synchronizedOutput = TextWriter.Synchronized(output);
            Console.SetOut(synchronizedOutput);
            thread = new Thread(() => MciOpcServerCore.Program.Main());
            thread.Start();
            // The empty request waits for startup output to settle, so what Main prints on start
            // is not taken as the reply to the first real request.
            Send("");
        }

        /// <summary>
        /// What the server printed for the line.
        /// </summary>
        public string Send(string line)
        {
            int start = Printed().Length;
            input.Add(line);
            input.Add(End);
            // Waits at most 10 seconds and does not throw on timeout; whatever has been printed by
            // then is used.
            SpinWait.SpinUntil(() => Printed().IndexOf(End, start) >= 0, 10000);
            string printed = Printed().Substring(start);
            // If the unknown-request echo is missing, IndexOf gives -1 and Math.Max clamps it to
            // 0, so Send returns an empty string.
            return printed.Substring(0, Math.Max(0, printed.IndexOf("error: unknown request " + End)));
        }

        private string Printed()
        {
            // Reads under a lock on the wrapper that the server thread writes through, so the
            // snapshot is not taken in the middle of a write.
            lock (synchronizedOutput)
            {
                return output.ToString();
            }
        }

        /// <summary>
        /// Sends quit; true when the server has stopped.
        /// </summary>
        public bool Quit()
        {
            input.Add("quit");
            // The Join is bounded; false means the server thread is still running after 10
            // seconds.
            return thread.Join(10000);
        }

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                Quit();
            }
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
        }

        private class LineFeed : TextReader
        {
            private readonly BlockingCollection<string> lines;

            public LineFeed(BlockingCollection<string> lines)
            {
                this.lines = lines;
            }

            public override string ReadLine()
            {
                // Take blocks until a line is queued, so the server waits for the test instead of
                // seeing end of input.
                return lines.Take();
            }
        }
    }
}
