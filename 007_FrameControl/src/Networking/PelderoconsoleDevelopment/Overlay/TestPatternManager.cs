/*
 * Connects to a sign over TCP and asks it to show test patterns over chosen rectangles. The
 * blocking network work runs on new threads, and results are reported through events. A connect
 * call starts a thread that opens the socket, wraps it in a PeldeRoEndpoint, loads the sign
 * settings that SignWidth and SignHeight read, enables test patterns and then raises
 * ConnectToSignDone. ChangeToTestPattern packs the request into an OverlayBuffer and sends it on
 * another thread, then raises ChangedToTestPattern with the result. If it is called before a
 * connect has created the endpoint, the worker catches the exception and reports a failure.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Communications.TCPCommunications;
using System.IO;
using Communications.CommandSet;
using FrameControl.Networking.PelderoconsoleDevelopment;
using FileInterface;
using System.Drawing;
namespace FrameControl.Networking.PelderoconsoleDevelopment.Overlay
{
    public class OverlayBuffer
    {
        public Point Position { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public TestPatterns TestPattern { get; private set; }
        public VPBitmap Data { get; private set; }
        /// <summary>
        /// Fills every pixel with the pattern's numeric value as its color. For example, width 3
        /// and height 2 give six entries, all equal to that value. If either size is zero or
        /// negative, Data stays null and Width and Height stay 0, and those zeros are what the
        /// change request then sends.
        /// </summary>
        public OverlayBuffer(TestPatterns Pattern, int width, int height)
        {
            TestPattern = Pattern;
            uint Color = (uint)Pattern;
            if (width > 0 && height > 0)
            {
                uint[] list = new uint[width * height];
                int i = 0;
                while (i < list.Length)
                {
                    list[i++] = Color;
                }
                Data = new VPBitmap(list, width, height);
                this.Width = width;
                this.Height = height;
            }
        }
    }
    public class OverlayEventArgs : System.EventArgs
    {
        public bool OverlayChangeSuccess { get; private set; }
        public TestPatterns Pattern { get; private set; }
        public OverlayEventArgs(bool changed, TestPatterns pattern)
            : base()
        {
            OverlayChangeSuccess = changed;
            this.Pattern = pattern;
        }
    }
    public class TestPatternManager
    {
        private TCPInterface client = null;
        private PeldeRoEndpoint sbcEndpoint = null;
        private SignSettingsData ssdGlobal = null;

        public event EventHandler ConnectToSignDone;
        public event EventHandler ClientDisconnected;
        public event EventHandler<OverlayEventArgs> ChangedToTestPattern;

        /// <summary>
        /// Returns 0 until the connect thread has loaded the sign settings.
        /// </summary>
        public int SignWidth
        {
            get
            {
                int rtval = 0;
                if (this.ssdGlobal != null)
                {
                    rtval = this.ssdGlobal.PixelWidth;
                }
                return rtval;
            }
        }
        public int SignHeight
        {
            get
            {
                int rtval = 0;
                if (this.ssdGlobal != null)
                {
                    rtval = this.ssdGlobal.PixelHeight;
                }
                return rtval;
            }
        }
        public bool Connected { get; private set; }

        public TestPatternManager()
        {
            Connected = false;
        }

        /// <summary>
        /// Leaves ssdGlobal unchanged when the sign returns no settings data.
        /// </summary>
        private void GetClientSignSettingsData()
        {
            PeldeRoEndpoint ep = sbcEndpoint;
            MemoryStream ms = ep.GetSignSettings();
            if (ms != null && ms.Length > 0)
            {
                SignSettingsData ssd = new SignSettingsData();
                TagReader tr = new TagReader(ms);
                ssd.LoadConfigFromStream(tr, null);
                this.ssdGlobal = ssd;
            }
        }
        /// <summary>
        /// Runs on its own thread. Any exception is swallowed, including a failed connect, which
        /// leaves Connected false. ConnectToSignDone is raised on this thread either way, so
        /// handlers must check Connected.
        /// </summary>
        private void ConnectToSignWorker(object o)
        {
            TcpClient tcpc = new TcpClient();
            try
            {
                IPEndPoint ip = o as IPEndPoint;
                tcpc.Connect(ip);
                this.client = new TCPInterface(tcpc);
                this.sbcEndpoint = new PeldeRoEndpoint(client);
                // The handler is subscribed before the settings and enable calls, so a drop during
                // those calls still reaches client_ClientDisconnected.
                this.sbcEndpoint.ClientDisconnected_Event += new EventHandler(client_ClientDisconnected);
                this.GetClientSignSettingsData();
                // Its result is ignored. Connected becomes true as long as this call does not
                // throw.
                this.EnableTestPatterns();
                this.Connected = true;
            }
            catch (Exception)
            {
            }
            if (ConnectToSignDone != null)
            {
                ConnectToSignDone(this, new EventArgs());
            }
        }
        public void BeginConnectToSign(IPEndPoint address)
        {
            // Returns at once. The outcome arrives later through ConnectToSignDone.
            Thread Connect = new Thread(ConnectToSignWorker);
            Connect.Start(address);
        }
        public void BeginConnectToSign(string IPString)
        {
            IPEndPoint ip = IPParser.GetAddress(IPString, 9762);
            Thread Connect = new Thread(ConnectToSignWorker);
            Connect.Start(ip);
        }

        /// <summary>
        /// Does nothing until a connect attempt has created an endpoint.
        /// </summary>
        public void ForceDisconnect()
        {
            if (sbcEndpoint != null)
            {
                sbcEndpoint.ForceDisconnect();
                Connected = false;
            }
        }

        void client_ClientDisconnected(object sender, EventArgs e)
        {
            // Removing a new delegate for the same method and target removes the one added in
            // ConnectToSignWorker.
            this.sbcEndpoint.ClientDisconnected_Event -= new EventHandler(client_ClientDisconnected);
            this.Connected = false;
            if (ClientDisconnected != null)
            {
                ClientDisconnected(this, new EventArgs());
            }
        }

        private bool EnableTestPatterns()
        {
            bool rtval = this.sbcEndpoint.EnableTestPatterns(true);
            return rtval;
        }
        private void ChangeToTestPatternWorker(object o)
        {
            OverlayBuffer data = o as OverlayBuffer;
            bool bResults = false;
            try
            {
                // A null endpoint or any other exception is caught here and reported as a failed
                // change.
                bResults = this.sbcEndpoint.ChangeToTestPattern(data.TestPattern, data.Position.X, data.Position.Y, data.Width, data.Height);
            }
            catch (Exception)
            {
            }
            OverlayEventArgs oea = new OverlayEventArgs(bResults, data.TestPattern);
            if (this.ChangedToTestPattern != null)
            {
                // Raised on the worker thread, not the caller's thread.
                ChangedToTestPattern(this, oea);
            }
        }
        public void ChangeToTestPattern(TestPatterns TestPattern, int X, int Y, int Width, int Height)
        {
            OverlayBuffer ob = new OverlayBuffer(TestPattern, Width, Height);
            ob.Position = new Point(X, Y);
            Thread t = new Thread(ChangeToTestPatternWorker);
            t.Start(ob);
        }
    }
}
