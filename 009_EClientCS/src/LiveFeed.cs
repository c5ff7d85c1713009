using Communications;
using FrameControl;
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Threading;
using System.Text;

namespace E_ClientCS
{
    /// <summary>
    /// This class displays the Live Feedback Screen
    /// </summary>
    public partial class LiveFeed : Form
    {
        // Local working directory
        private static string sWorkingDirectory;

        // sign from main - updated in main
        private static SignConfig scSign;

        //background rendering objects
        BufferedGraphics grafxLiveFeed;
        Graphics gCanvasLiveFeed;

        //client object
        private static TCPComV2 Client1;

        private static string sWaitingText;

        private static bool bErrors;

        //should the thread keep looping
        private static bool bGetliveFrames;
        private static Bitmap bmLiveFrame;
        private static bool bUpdateInProgress;
        private static bool bNewUpdateReady;
        private static ManualResetEvent mreFrameSync;

        private static string sStatus;

        private int iConnectDots;

        private Form fParent;

        ///<summary>
        ///Constructor used to build the Live Feed window
        ///<param name='sNewWorkingDirectory'> Working directory</param>
        ///<param name='scNewSign'> SignConfig object with current sign parameters</param>
        ///<param name='fNewParent'> Parent window, disabled while this window is open</param>
        ///</summary>
        public LiveFeed(string sNewWorkingDirectory, SignConfig scNewSign, Form fNewParent)
        {
            InitializeComponent();
            bGetliveFrames = true;
            sWorkingDirectory = sNewWorkingDirectory;
            scSign = scNewSign;
            bUpdateInProgress = false;
            bNewUpdateReady = false;
            iConnectDots = 0;
            //setup graphics doubel buffering for the background
            grafxLiveFeed = BufferedGraphicsManager.Current.Allocate(this.CreateGraphics(), new Rectangle(0, 0, pBackground.Width, pBackground.Height));
            gCanvasLiveFeed = pBackground.CreateGraphics();
            // The event starts unsignaled, so the first frame handed over waits until the timer
            // has ticked at least once.
            mreFrameSync = new ManualResetEvent(false);
            fParent = fNewParent;
        }

        ///<summary>
        ///This is called from main to start the window and update stream
        ///</summary>
        public void GetLiveFeed()
        {
            // The parent stays disabled until LiveFeed_FormClosing turns it back on.
            fParent.Enabled = false;
            Thread t = new Thread(new ThreadStart(Work));
            // The timer is enabled before the worker starts, so status updates begin while the
            // connection is still being made.
            tUpdateBackground.Enabled = true;
            t.Start();
            
        }

        /// <summary>
        /// This runs on the worker thread. The loop ends when a close, a failed connect, a bad port
        /// or a reply timeout clears bGetliveFrames.
        /// </summary>
        private void Work()
        {
            UpdatePart2Thread();
            while (bGetliveFrames)
            {
                GetLiveFrame();
            }
            // Client1 stays null when the port could not be parsed, because no client was ever
            // created.
            if (Client1 != null)
            {
                Client1.Shutdown();
            }
        }

        private void UpdatePart2Thread()
        {
            //sets up the client to get live frames
            sStatus = "Connecting";
            //boolean to tell if the port number is valid
            bool bTemp = false;
            //update the display text
            sWaitingText = sWaitingText + "Connecting to: " + scSign.GetIP() + ":" + scSign.GetPort() + "...";
            //port number parse
            int iPort = -1;
            // A port that is not numeric makes Convert throw, which sets bTemp. No client is
            // created in that case.
            try
            {
                //if fails caught below
                iPort = Convert.ToInt32(scSign.GetPort());
            }
            catch (Exception)
            {
                //we have an error
                bTemp = true;
            }
            //if we did not get an error parsing the port number
            if (!bTemp)
            {
                //setup the IP
                String sAddr = scSign.GetIP();
                //setup the tcp client
                Client1 = new TCPComV2(false, iPort, sAddr, sWorkingDirectory);
                // The return below skips the "Connected" status and leaves bGetliveFrames false,
                // so Work does not enter its request loop.
                Client1.WaitForConnectionWithTimeout();
                //if the connection was not valid, note the error and quit this task
                if (!Client1.ConnectionValid())
                {
                    sWaitingText = sWaitingText + "Error connecting...shutting down\r\n";
                    bErrors = true;
                    Client1.Shutdown();
                    bGetliveFrames = false;
                    sStatus = "Could not connect to the sign";
                    return;
                }
                //we are done!
                sWaitingText = sWaitingText + "Connected\r\n";
                sStatus = "Connected";
            }
            else
            {
                sWaitingText = sWaitingText + "Invalid Port Number.  Please enter a valid port number in the sign setup.\r\n";
                bErrors = true;
                bGetliveFrames = false;
            }
        }

        ///<summary>
        ///Requests and receives one live frame from the sign
        ///</summary>
        private void GetLiveFrame()
        {

            //request the next frame, no data block, so no byte count
            Client1.Send("GETLIVEFRAME");
            //wait for the reply
            Client1.WaitForDataWithTimeout();
            //if we have a new frame (if we did not timeout this time)
            if (Client1.DataAvailable() == 1)
            {
                //get the frame
                Stream NewFrame = Client1.GetBinaryData();
                //if something is there
                if (NewFrame != null)
                {
                    //get the frame number from the first payload byte (hopefully)
                    //this is probably responant for errors
                    int iFrameNumber = NewFrame.ReadByte();
                    //ReadByte returns -1 when the payload is empty
                    bool bError = iFrameNumber < 0;
                    // The first payload byte is the length of the name text that follows it.
                    // ReadByte gives -1 on an empty payload, and Math.Max keeps the array size at
                    // zero in that case, because a negative size would throw.
                    byte[] b = new byte[Math.Max(iFrameNumber, 0)];
                    //if we have more data than just the frame number
                    if (!bError && NewFrame.Read(b, 0, iFrameNumber) > 0)
                    {
                        //this might throw an exeption, thats okay because #1 we don't need it and #2 the parser can handle dumb data
                        try
                        {
                            // The decoded frame name becomes the status text shown in the window.
                            sStatus =(Encoding.ASCII.GetString(b));
                        }
                        catch (Exception)
                        {
                            sStatus = "Invalid frame name";
                            bError = true;
                        }
                    }
                    else
                    {
                        sStatus = "Frame name parse error";
                        bError = true;
                    }

                    //blank frame - this will blank the screen if something is wrong.
                    Bitmap bmNewBI = new Bitmap(scSign.GetWith(), scSign.GetHeight());
                    MemoryStream instream = null;
                    // if we don't have an error that we don't need the new frame anyway
                    // this is really the only error we can fallback on, we might get something we cannot handle but are missing the last byte
                    // etc. to update.  This will cause a crash so for now skip updating this frame if we have an error.
                    if (!bError)
                    {
                        try
                        {
                            //copy the data into memory, this one took me a long time to find, in C++ the stream automatically trunctates by 1 byte (don't know why)
                            byte[] serializedBitmap = new byte[NewFrame.Length - iFrameNumber];
                            // Skip the length byte plus the name bytes. With a length of 5, the
                            // name sits at offsets 1 to 5 and the image data starts at offset 6.
                            NewFrame.Position = iFrameNumber +1;
                            NewFrame.Read(serializedBitmap, 0, serializedBitmap.Length);
                            instream = new MemoryStream(serializedBitmap);
                            bmNewBI = new Bitmap(instream);

                        }
                        catch (Exception)
                        {
                            sStatus = "Invalid Frame"; //parse error this should never happen
                        }
                        //cleanup
                        try
                        {
                            // instream is still null if the copy failed before it was created. The
                            // empty catch absorbs that case.
                            instream.Close();
                            NewFrame.Close();
                        }
                        catch (Exception)
                        {
                        }
                        // update frame (cleanup and deallocate the last frame)
                        if (bmLiveFrame != null)
                        {
                            // The timer locks the same bitmap object while copying it, so disposal
                            // waits until any copy in progress is done.
                            lock (bmLiveFrame)
                            {
                                try
                                {
                                    bmLiveFrame.Dispose();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // after cleanup
                    bmLiveFrame = bmNewBI;
                    //signal the display thread, that we have a new frame, with whatever conditions
                    bNewUpdateReady = true;
                    //wait for the display thread to finish with the frame before moving forward
                    mreFrameSync.WaitOne();
                }
            }
            else // we timed out waiting for the sign to reply
            {
                // A timed-out reply ends the request loop, and Work then shuts the client down.
                bGetliveFrames = false;
                sStatus = "Connection lost";
            }
        }
        private void LiveFeed_MouseHover(object sender, EventArgs e)
        {

        }

        private void LiveFeed_MouseLeave(object sender, EventArgs e)
        {

        }

        private void tbTrack_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// This runs on the UI thread on each timer tick. While connecting, it cycles the label
        /// through 0 to 3 trailing dots, for example "Connecting", "Connecting.", "Connecting.."
        /// and "Connecting...".
        /// </summary>
        private void tHideControls_Tick(object sender, EventArgs e)
        {
            bool bError = false;
            if (sStatus.Equals("Connecting"))
            {
                switch (iConnectDots)
                {
                    case 1:
                        lblConnecting.Text = sStatus + ".";
                        break;
                    case 2:
                        lblConnecting.Text = sStatus + "..";
                        break;
                    case 3:
                        lblConnecting.Text = sStatus + "...";
                        break;
                    default:
                        lblConnecting.Text = sStatus;
                        break;
                }
                iConnectDots++;
                if (iConnectDots > 3)
                {
                    iConnectDots = 0;
                }
            }
            else
            {
                lblConnecting.Text = sStatus;
            }
            // if we have a new frame
            if ((!bUpdateInProgress) && (bmLiveFrame != null))
            {
                // This flag stops a tick from starting a draw while another draw is still marked
                // in progress.
                bUpdateInProgress = true;
                Bitmap BMTempFrame = null;
                //lock the bitmap and then copy it, because we don't want to pull the frame out from under the update thread
                lock (bmLiveFrame)
                {
                    try
                    {
                        // The bitmap is copied under the lock so drawing works on a private copy
                        // while the worker may replace bmLiveFrame.
                        BMTempFrame = new Bitmap((Image)bmLiveFrame);
                    }
                    catch (Exception)
                    {
                        bError = true;
                    }
                }
                //draw it into the background
                if (!bError)
                {
                    grafxLiveFeed.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    grafxLiveFeed.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                    // The frame is stretched over the area above panel1. With the designer sizes,
                    // that is 557 by 350 (377 minus 27). Nearest-neighbour scaling keeps the
                    // sign's pixels as hard blocks.
                    grafxLiveFeed.Graphics.DrawImage(BMTempFrame, 0, 0, pBackground.Width, pBackground.Height - panel1.Height);
                    grafxLiveFeed.Render(gCanvasLiveFeed);
                    BMTempFrame.Dispose();
                }
                bUpdateInProgress = false;
                bNewUpdateReady = false;
            }
            //update is complete, unsafe, the frame but whatever they won't be around for long.
            mreFrameSync.Set();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            bGetliveFrames = false;
            this.Close();
        }

        private void LiveFeed_FormClosing(object sender, FormClosingEventArgs e)
        {
            bGetliveFrames = false;
            // Both the Close button and the window's own close path pass through here, so the
            // parent is re-enabled and the worker loop is told to stop.
            fParent.Enabled = true;
        }

        private void LiveFeed_Resize(object sender, EventArgs e)
        {
            // The back buffer is reallocated so it matches the panel's new size after a resize.
            grafxLiveFeed = BufferedGraphicsManager.Current.Allocate(this.CreateGraphics(), new Rectangle(0, 0, pBackground.Width, pBackground.Height));
        }
    }
}
