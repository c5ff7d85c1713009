/*
 * Runs a separate Sign process for the tests and gives them its folders, ports and captured
 * console lines. The constructor writes the live frame into the sign folder, creates the client
 * folder's subfolders, starts the process on two ports chosen by FreePort, and blocks until "Sign
 * ready" is printed. Output collects every line under a lock, because lines arrive on another
 * thread. Dispose kills the process and removes both folders, ignoring any error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using FrameControl;

namespace Tests.Sign
{
    /// <summary>
    /// Starts stubs/Sign as its own process (its console side works in its current folder) on free
    /// 127.0.0.1 ports, with a red 96 x 32 live frame in its folder, and a client folder beside it.
    /// </summary>
    public class SignStandIn : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits) keeps concurrent or leftover runs from sharing a
        /// folder.
        /// </summary>
        public readonly string SignDir = Path.Combine(Path.GetTempPath(), "sign_" + Guid.NewGuid().ToString("N"));
        public readonly string ClientDir = Path.Combine(Path.GetTempPath(), "signclient_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each port is free when probed but not reserved, so another process could take it before
        /// Sign binds it.
        /// </summary>
        public readonly int ComPort = FreePort(), ConsolePort = FreePort();
        public readonly List<string> Output = new List<string>();
        private readonly Process pSign;

        public SignStandIn()
        {
            Directory.CreateDirectory(SignDir);
            foreach (string sSub in new[] { "messages", "schedule", "pack", "stats" })
            {
                Directory.CreateDirectory(Path.Combine(ClientDir, sSub));
            }
            using (Bitmap bmFrame = new Bitmap(96, 32))
            {
                using (Graphics g = Graphics.FromImage(bmFrame))
                {
                    g.Clear(Color.Red);
                }
                bmFrame.Save(Path.Combine(SignDir, "liveframe.png"), ImageFormat.Png);
            }
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sign.exe");
            // The paths are quoted so that a temp path containing spaces stays a single argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + sExe + "\" " + ComPort + " " + ConsolePort + " \"" + SignDir + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            pSign = Process.Start(psi);
            // The handler is attached before BeginOutputReadLine so no line is missed. e.Data is
            // null at end of stream, so Output may hold a null.
            pSign.OutputDataReceived += (o, e) => { lock (Output) { Output.Add(e.Data); } };
            pSign.BeginOutputReadLine();
            // The extra HasExited check makes an early exit fail at once, even if "Sign ready" was
            // already printed, instead of handing back a dead process.
            if (!WaitFor(() => Saw("Sign ready") || pSign.HasExited, 60000) || pSign.HasExited)
            {
                throw new TimeoutException("stubs/Sign did not start: " + string.Join("\n", Output));
            }
        }

        public bool Saw(string sLine)
        {
            lock (Output)
            {
                return Output.Contains(sLine);
            }
        }

        public SignConfig Config(int iPort)
        {
            // The 96 x 32 size matches the liveframe.png written in the constructor.
            return new SignConfig(96, 32, 32, "S", "", "127.0.0.1", iPort.ToString(), true, false, "", false, new ApplicationConfig());
        }

        public static int FreePort()
        {
            // Port 0 makes the operating system pick an unused loopback port.
            TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
            tl.Start();
            int iPort = ((IPEndPoint)tl.LocalEndpoint).Port;
            tl.Stop();
            return iPort;
        }

        /// <summary>
        /// Polls, pumping WinForms messages meanwhile, until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> fDone, int iMilliseconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Each pass sleeps 20 ms after pumping messages. The condition is checked once more
            // after the loop, so a state reached right at the timeout still counts.
            while (!fDone() && sw.ElapsedMilliseconds < iMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return fDone();
        }

        public void Dispose()
        {
            try
            {
                // Kill throws if the process has already exited, for example on a second Dispose.
                // That exception is swallowed.
                pSign.Kill();
                pSign.WaitForExit(5000);
            }
            catch (Exception) { }
            foreach (string sDir in new[] { SignDir, ClientDir })
            {
                try { Directory.Delete(sDir, true); }
                catch (Exception) { }
            }
        }
    }
}
