/*
 * Exercises TCPComV2 over loopback, with one instance built as a server and one as a client (or a
 * raw TcpClient) on a port found free. The tests check that a string command and a named file
 * arrive intact. They also check that two frames sent in one write come out as two messages. Each
 * test shuts both ends down in finally so the port is released even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Communications;
using Xunit;

namespace Tests.Communications
{
    public class TCPComV2Tests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read from the local endpoint
        /// before the listener is stopped so the instance under test can bind it.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void StringCommandAndFileReachTheServer()
        {
            int port = FreePort();
            TCPComV2 server = new TCPComV2(true, port, null, Path.GetTempPath());
            TCPComV2 client = new TCPComV2(false, port, "127.0.0.1", Path.GetTempPath());
            try
            {
                // The client connects first; the server's wait then picks up the accepted
                // connection.
                client.WaitForConnectionWithTimeout();
                server.WaitForConnectionWithTimeout();
                // A wait that timed out with nothing sent leaves the next wait waiting for data.
                server.WaitForDataWithTimeout();
                Assert.True(server.TimedOutWaitingForData);
                Task wait = Task.Run(() => server.WaitForData());
                // The 500 ms wait must fail, showing that WaitForData stays blocked while nothing
                // has been sent.
                Assert.False(wait.Wait(500));
                client.Send("STARTUPDATE");
                Assert.True(wait.Wait(10000));
                // The test expects DataAvailable to give 2 after a string message and 1 after a
                // file.
                Assert.Equal(2, server.DataAvailable());
                Assert.Equal("STARTUPDATE", server.GetMessage());

                byte[] file = new byte[3000];
                new Random(1).NextBytes(file);
                client.Send(new MemoryStream(file), "update.blob");
                server.WaitForDataWithTimeout();
                Assert.Equal(1, server.DataAvailable());
                // The file payload comes back as one byte holding the name length, then the ASCII
                // name, then the file bytes: 11 for "update.blob", so the content starts at offset
                // 1 + 11 = 12.
                byte[] got = ((MemoryStream)server.GetBinaryData()).ToArray();
                Assert.Equal(11, got[0]);
                Assert.Equal("update.blob", Encoding.ASCII.GetString(got, 1, 11));
                Assert.Equal(file, got.Skip(12).ToArray());
            }
            finally
            {
                // The client and server ends are closed by different calls, Shutdown and
                // ServerShutdown.
                client.Shutdown();
                server.ServerShutdown();
            }
        }

        [Fact]
        public void OneCharCommandAtTheEndOfAReadIsKept()
        {
            int port = FreePort();
            TCPComV2 server = new TCPComV2(true, port, null, Path.GetTempPath());
            TcpClient raw = new TcpClient();
            try
            {
                raw.Connect(IPAddress.Loopback, port);
                server.WaitForConnectionWithTimeout();
                // Two string frames ("CMD", type 2, 8-byte length, text) in one write; the second is 13 bytes.
                byte[] frames = Frame("hello").Concat(Frame("x")).ToArray();
                raw.GetStream().Write(frames, 0, frames.Length);
                server.WaitForDataWithTimeout();
                Assert.Equal("hello", server.GetMessage());
                server.WaitForDataWithTimeout();
                Assert.Equal("x", server.GetMessage());
            }
            finally
            {
                raw.Close();
                server.ServerShutdown();
            }
        }

        static byte[] Frame(string text)
        {
            // Reversing the BitConverter bytes gives the 8-byte length most significant byte first
            // on a little-endian host; for "hello" that is seven zero bytes then 5.
            byte[] len = BitConverter.GetBytes((long)text.Length).Reverse().ToArray();
            return new byte[] { 0x43, 0x4d, 0x44, 2 }.Concat(len).Concat(Encoding.ASCII.GetBytes(text)).ToArray();
        }
    }
}
