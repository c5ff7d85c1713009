/*
 * These tests check EmailServer.Send against a minimal SMTP sink on loopback. Sink accepts one
 * client, greets with 220, and answers 354 to DATA and 250 to every other command. It collects
 * each line between DATA and the lone dot, and stops at QUIT or end of stream. The first test runs
 * the sink on a background task, sends an HTML message with an inline attachment, then searches
 * the collected text for the subject, body, content-id reference, inline disposition, file name
 * and the attachment's base64. The second test sends to a port with no listener and expects false
 * with Error set.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Emailer;
using Xunit;

namespace Tests.Emailer
{
    public class EmailServerTests
    {
        // A one-message SMTP sink: answers 250 to every command, returns the DATA it was given.
        static string Sink(TcpListener listener)
        {
            using (TcpClient c = listener.AcceptTcpClient())
            {
                NetworkStream s = c.GetStream();
                // The 10 second read timeout ends the sink with an exception instead of blocking
                // forever if the client stalls.
                s.ReadTimeout = 10000;
                StreamReader r = new StreamReader(s);
                // AutoFlush and CRLF line ends make each reply reach the client at once, in SMTP's
                // line form.
                StreamWriter w = new StreamWriter(s) { AutoFlush = true, NewLine = "\r\n" };
                StringBuilder data = new StringBuilder();
                bool inData = false;
                w.WriteLine("220 sink");
                for (string line = r.ReadLine(); line != null && !line.StartsWith("QUIT"); line = r.ReadLine())
                {
                    // For example, "DATA" gets 354 and sets inData. Body lines are then collected
                    // until ".", which gets 250 and clears inData.
                    if (inData && line != ".")
                        data.AppendLine(line);
                    else
                    {
                        w.WriteLine(line.StartsWith("DATA") ? "354 go on" : "250 ok");
                        inData = line.StartsWith("DATA");
                    }
                }
                w.WriteLine("221 bye");
                return data.ToString();
            }
        }

        static EmailMessage Message()
        {
            EmailMessage m = new EmailMessage("Sign status", "<p>Front sign</p><img src=@@@logo@@@>", "ops@example.com", "sign@example.com", "Sign");
            m.IsBodyHtml = true;
            m.AddAttachment(new MemoryStream(Encoding.ASCII.GetBytes("PNGDATA")), "logo.png", "image/png", true, "logo");
            return m;
        }

        [Fact]
        public async Task SendDeliversBodyAndInlineAttachment()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint at
            // 137.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The sink runs on another task because Send blocks this thread while it talks to
                // the sink.
                Task<string> received = Task.Run(() => Sink(listener));
                EmailServer server = new EmailServer("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "", "");
                // On failure, the assertion message carries server.Error.
                Assert.True(server.Send(Message()), "" + server.Error);
                string mail = await received;
                Assert.Contains("Subject: Sign status", mail);
                Assert.Contains("Front sign", mail);
                Assert.Contains("cid:", mail);
                Assert.Contains("inline", mail);
                Assert.Contains("logo.png", mail);
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("PNGDATA")), mail);
            }
            finally
            {
                // Stop runs in finally so the port is released even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void SendWithNothingListeningFailsWithError()
        {
            // No listener is started on this port, so the connection must fail.
            EmailServer server = new EmailServer("127.0.0.1", Tests.Communications.TCPComV2Tests.FreePort(), "", "");
            Assert.False(server.Send(Message()));
            Assert.NotNull(server.Error);
        }
    }
}
