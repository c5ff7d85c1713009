// Stand-in for the LED sign, which can't be had here: a console program that answers the client on
// the two protocols the client speaks to a sign, both on ports given on the command line.
//   Sign.exe <tcpcomv2-port> <console-port> <folder> [<width> <height>]
// - TCPComV2 (live view, firmware upload, restart): ComV2Side.
// - Console protocol (SignUpdateManager): the project's own sign side from 007, ClientPool with a
//   PeldeRoEndpoint for each client, created and started here; as the host program would, it
//   turns the sign's frame output off and on when asked.
// The folder is the sign's: received files are kept there, and it becomes the current folder, since
// 007's sign side names its files relative to it. Without a liveframe.png there, a blank one of
// <width> x <height> (default 96 x 32) is written: it is the live frame.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Communications.TCPCommunications;
using FrameControl;
using FrameControl.Networking;
using FrameControl.Networking.PelderoconsoleDevelopment;

namespace Sign
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Sign.exe <tcpcomv2-port> <console-port> <folder> [<width> <height>]");
                return;
            }
            string sFolder = Path.GetFullPath(args[2]);
            Directory.CreateDirectory(Path.Combine(sFolder, "messages"));
            Directory.CreateDirectory(Path.Combine(sFolder, "schedule"));
            Environment.CurrentDirectory = sFolder;
            string sFrame = Path.Combine(sFolder, ComV2Side.LiveFrameFile);
            if (!File.Exists(sFrame))
            {
                using (Bitmap b = new Bitmap(args.Length >= 5 ? Convert.ToInt32(args[3]) : 96, args.Length >= 5 ? Convert.ToInt32(args[4]) : 32))
                {
                    b.Save(sFrame, ImageFormat.Png);
                }
            }
            new ComV2Side(Convert.ToInt32(args[0]), sFolder);

            SignSettingsData ssd = new SignSettingsData();
            ssd.NewStyleListenPortNumber = Convert.ToInt32(args[1]);
            // As the sign's host program: output off/on is its frame output, reported in heartbeats.
            ssd.LiveSignSettings.sbcEvents.EnableFrameOutputOff_Event += delegate { ssd.Frame_Output_Active = false; };
            ssd.LiveSignSettings.sbcEvents.EnableFrameOutputOn_Event += delegate { ssd.Frame_Output_Active = true; };
            ClientPool pool = new ClientPool(ssd, null);
            pool.ClientConnected_Event += delegate (object o, EventArgs e) { new PeldeRoEndpoint((TCPInterface)o, ssd); };
            Console.WriteLine("Sign ready");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
