/*
 * Starts the stub server as a separate mono process on a loopback port and collects every line it
 * writes to stdout and stderr in one shared list. The constructor blocks until the server reports
 * that it is listening. After that, callers poll the list with WaitForLine or take a snapshot
 * through Lines. Output arrives on background threads, so each access to the list is locked.
 * Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs stubs/StubServer on a free loopback port and keeps what it prints.
    /// </summary>
    public sealed class StubServerProcess : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Lines from both streams go here in the order they arrive, so stdout and stderr can
        /// interleave.
        /// </summary>
        private readonly List<string> _lines = new List<string>();

        public StubServerProcess(int port = 0)
        {
            // A port of 0 means a free one is picked by FreePort.
            Port = port == 0 ? FreePort() : port;
            var startInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StubServer.exe")}\" {BaseUrl}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            _process = Process.Start(startInfo);
            // The handlers are attached before BeginOutputReadLine so no line is missed. Null Data
            // marks the end of the stream and is not stored.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // If the ready line is not seen within 30 seconds, the constructor fails with an
            // assertion that lists everything printed so far.
            WaitForLine("StubServer listening", TimeSpan.FromSeconds(30));
        }

        public int Port { get; }

        public string BaseUrl => $"http://localhost:{Port}/";

        /// <summary>
        /// Returns a copy, so callers can enumerate it while new output keeps arriving.
        /// </summary>
        public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }

        /// <summary>
        /// The lines that contain the text, once at least one has been printed.
        /// </summary>
        public string[] WaitForLine(string text, TimeSpan timeout)
        {
            // The list is polled every 100 ms. It is checked one last time after the timeout
            // passes, and then an assertion fails. Otherwise the method returns every matching
            // line, not just the first.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                string[] found = Lines.Where(l => l.Contains(text)).ToArray();
                if (found.Length > 0 || watch.Elapsed > timeout)
                {
                    Assert(found.Length > 0, $"no line with '{text}' in:\n" + string.Join("\n", Lines));
                    return found;
                }

                Thread.Sleep(100);
            }
        }

        public static int FreePort()
        {
            // Port 0 asks the OS for a free port, which is read back and released so the server
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.WaitForExit(5000);
            _process.Dispose();
        }

        private static void Assert(bool condition, string message)
        {
            Xunit.Assert.True(condition, message);
        }
    }
}
