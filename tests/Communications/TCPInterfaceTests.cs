/*
 * These tests check that packets sent between two TCPInterface ends over loopback arrive whole and
 * in order. Pair connects a TcpClient to a tcpServer on a free port, waits for the server's
 * ClientConnected event, and only then takes the server-side interface from GetClient. Close shuts
 * down both ends before the server. One test sends a single packet through send and reads it back
 * from PacketQueue. The other writes three packets' bytes in one stream write, so the receiver
 * must split a single read into separate queued packets.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Communications.CommandSet;
using Communications.TCPCommunications;
using Xunit;

namespace Tests.Communications
{
    public class TCPInterfaceTests
    {
        // A client TCPInterface joined to the one that tcpServer hands out for it: [client, server side].
        static TCPInterface[] Pair(out tcpServer server)
        {
            // The port comes from TCPComV2Tests.FreePort, which the tests share.
            int port = TCPComV2Tests.FreePort();
            server = new tcpServer(new IPEndPoint(IPAddress.Loopback, port));
            ManualResetEvent connected = new ManualResetEvent(false);
            // The handler is attached before Connect so the connection cannot be raised before
            // anyone is listening for it.
            server.ClientConnected += (s, e) => connected.Set();
            TcpClient tc = new TcpClient();
            tc.Connect(IPAddress.Loopback, port);
            // A 5 second bound makes a lost connection fail the test instead of hanging it, and
            // GetClient is only reached once a client is known to exist.
            Assert.True(connected.WaitOne(5000));
            return new[] { new TCPInterface(tc), server.GetClient() };
        }

        static void Close(TCPInterface[] ends, tcpServer server)
        {
            // The two ends are shut down first, and the server last.
            ends[0].shutdown();
            ends[1].shutdown();
            server.Shutdown();
        }

        [Fact]
        public void PacketArrivesWithIdCommandAndData()
        {
            tcpServer server;
            TCPInterface[] ends = Pair(out server);
            try
            {
                ManualResetEvent got = new ManualResetEvent(false);
                // The handler is attached before sending so an early arrival is not missed.
                ends[1].PacketRecieved += (s, e) => got.Set();
                byte[] data = { 1, 2, 3, 250 };
                ends[0].send(new TCPPacket(PacketID.PELDEROCONSOLE, PeldeRoConsoleCommands.SEND_FILE_CMD, data.Length, 0, data));
                Assert.True(got.WaitOne(5000));
                TCPPacket p = ends[1].PacketQueue.Dequeue();
                Assert.Equal(PacketID.PELDEROCONSOLE, p.PacketType);
                Assert.Equal((byte)PeldeRoConsoleCommands.SEND_FILE_CMD, p.Command);
                Assert.Equal(data, p.Data);
            }
            finally
            {
                Close(ends, server);
            }
        }

        [Fact]
        public void EveryPacketOfOneReadIsQueued()
        {
            tcpServer server;
            TCPInterface[] ends = Pair(out server);
            try
            {
                int count = 0;
                ManualResetEvent got = new ManualResetEvent(false);
                // Increments use Interlocked so each call counts atomically, and the event is set
                // only when the count reaches exactly 3.
                ends[1].PacketRecieved += (s, e) => { if (Interlocked.Increment(ref count) == 3) got.Set(); };
                byte[] three = Enumerable.Range(1, 3).SelectMany(i =>
                    new TCPPacket(PacketID.LM100, (LM100)i, 1, 0, new byte[] { (byte)i }).Payload).ToArray();
                // Writing straight to Stream bypasses send and puts all three packets' Payload
                // bytes into one write.
                ends[0].Stream.Write(three, 0, three.Length);
                Assert.True(got.WaitOne(5000));
                // The data bytes 1, 2, 3 must come out in the order they were written.
                Assert.Equal(new byte[] { 1, 2, 3 }, ends[1].PacketQueue.Select(p => p.Data[0]).ToArray());
            }
            finally
            {
                Close(ends, server);
            }
        }
    }
}
