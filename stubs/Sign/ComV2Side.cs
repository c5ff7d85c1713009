// Stand-in for the sign's side of 001's TCPComV2 protocol (the sign's server is not in the repo).
// It runs TCPComV2 in server mode, one client at a time, and answers the commands the client sends:
// its live view, firmware upload and restart. Received files are kept in the sign folder under the
// names they were sent with; GETLIVEFRAME answers with the folder's liveframe.png.
using System;
using System.IO;
using System.Threading;
using Communications;

namespace Sign
{
    public class ComV2Side
    {
        public const string LiveFrameFile = "liveframe.png";

        private int iPort;
        private string sFolder;
        private TCPComV2 Server;

        public ComV2Side(int iNewPort, string sNewFolder)
        {
            iPort = iNewPort;
            sFolder = sNewFolder;
            Server = new TCPComV2(true, iPort, "127.0.0.1", sFolder);
            Thread t = new Thread(Serve);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// A TCPComV2 server takes one client, so a new one listens after each client leaves (the
        /// port may take a moment to be free again).
        /// </summary>
        private TCPComV2 Listen()
        {
            while (true)
            {
                try
                {
                    return new TCPComV2(true, iPort, "127.0.0.1", sFolder);
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void Serve()
        {
            while (true)
            {
                Server.WaitForConnection();
                while (true)
                {
                    Server.WaitForData();
                    int iType = Server.DataAvailable();
                    if (iType == 1)
                    {
                        Store(Server.GetBinaryData());
                    }
                    else if (iType == 2)
                    {
                        Answer(Server.GetMessage());
                    }
                    else if (!Server.ConnectionValid())
                    {
                        break;
                    }
                }
                Server.ServerShutdown();
                Server = Listen();
            }
        }

        /// <summary>
        /// A file arrives as [name length][name][content]; the name is relative to the sign folder.
        /// </summary>
        private void Store(Stream sData)
        {
            int iNameLength = sData.ReadByte();
            byte[] bName = new byte[Math.Max(iNameLength, 0)];
            sData.Read(bName, 0, bName.Length);
            string sName = System.Text.Encoding.ASCII.GetString(bName).Replace('\\', '/').TrimStart('/');
            string sPath = Path.Combine(sFolder, sName);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            using (FileStream fs = File.Create(sPath))
            {
                sData.CopyTo(fs);
            }
            sData.Close();
            if (sData is FileStream)
            {
                File.Delete(((FileStream)sData).Name);
            }
            Console.WriteLine("Received " + sName);
            Server.Send("OK");
        }

        private void Answer(string sCommand)
        {
            Console.WriteLine("Command " + sCommand);
            string sVerb = sCommand.Split('|')[0];
            if (sVerb == "GETLIVEFRAME")
            {
                SendFile(Path.Combine(sFolder, LiveFrameFile));
            }
            else if (sVerb == "RELOAD")
            {
                Server.Send("RELOADING");
            }
            // STARTUPDATE and ENDUPDATE only bracket the files: the client waits for no reply.
        }

        private void SendFile(string sPath)
        {
            using (FileStream fs = File.OpenRead(sPath))
            {
                Server.Send(fs, Path.GetFileName(sPath));
            }
        }
    }
}
