using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZaldeNo.Skype.Tests
{
    /// <summary>
    /// The Skype client stand-in, started once for the tests that need a client; its commands go
    /// to its standard input and what it prints is kept.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public StandIn()
        {
            _process = Mono("SkypeStandIn.exe", null);
            _process.OutputDataReceived += (sender, e) => { lock (_lines) { _lines.Add(e.Data ?? ""); } };
            _process.BeginOutputReadLine();
            WaitFor("listening");
        }

        /// <summary>
        /// Starts one of the programs beside the tests under Mono, with their output redirected.
        /// </summary>
        internal static Process Mono(string program, string port)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", program);
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            if (port != null)
            {
                start.EnvironmentVariables["SKYPE_STANDIN_PORT"] = port;
            }
            return Process.Start(start);
        }

        /// <summary>
        /// Pumps this thread's window messages until the condition holds; with pump false it only
        /// waits, and what came stays unread.
        /// </summary>
        internal static void PumpUntil(Func<bool> done, bool pump = true)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                if (pump)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Plays a command and waits until its notification has gone to the windows attached; with
        /// pump false the windows have not read it yet.
        /// </summary>
        public void Play(string command, bool pump = true)
        {
            Forget();
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
            WaitFor("^-> ", pump);
        }

        /// <summary>
        /// Forgets what the stand-in printed so far.
        /// </summary>
        public void Forget()
        {
            lock (_lines)
            {
                _lines.Clear();
            }
        }

        /// <summary>
        /// Waits, pumping, for a printed line that matches; gives it and the lines after it.
        /// </summary>
        public string[] WaitFor(string pattern, bool pump = true)
        {
            string[] seen = null;
            PumpUntil(() =>
            {
                lock (_lines)
                {
                    seen = _lines.SkipWhile(line => !Regex.IsMatch(line, pattern)).ToArray();
                }
                return seen.Length > 0;
            }, pump);
            return seen;
        }

        public void Dispose()
        {
            _process.Kill();
        }
    }

    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<StandIn>
    {
    }
}
