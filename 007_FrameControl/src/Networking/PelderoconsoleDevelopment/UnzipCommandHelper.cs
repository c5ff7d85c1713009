/*
 * Runs one unzip command synchronously on top of CommandHelper. StartCommand sends an UnZipFile
 * packet for the stored path, arms a one-shot 30-second timer and blocks the calling thread until
 * Done sets the local event. ClientResponse, called as replies arrive, records the latest unzip
 * flag and ends the command once the flag is anything but IN_PROGRESS. Each reply re-arms the
 * timer, so the 30 seconds count from the last reply. If no reply comes in time, the timer
 * callback ends the command instead.
 */
using System;
using System.Threading;
using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class UnzipCommandHelper:CommandHelper
    {
        /// <summary>
        /// Only Done sets it; StartCommand waits on it.
        /// </summary>
        private ManualResetEvent mreLocal;
        private string FilePath;
        private SBCCommands.UnZipFileFlag _UnZipFlag;
        public SBCCommands.UnZipFileFlag UnZipFlag
        {
            get
            {
                return _UnZipFlag;
            }
        }

        public UnzipCommandHelper(string path):base()
        {

            mreLocal = new ManualResetEvent(false);
            mreLocal.Reset();
            tCommandTimeout = new Timer(new TimerCallback(NoResponseCallback));
            FilePath = path;
        }

        private void NoResponseCallback(object o)
        {
            Done();
        }

        public override void StartCommand()
        {
            SBCCommands.UnzipFile data = new SBCCommands.UnzipFile(FilePath);
            byte[] payload = data.payload;
            TCPPacket tcp = new TCPPacket(PacketID.ServreadyPacketID, PeldeRoConsoleCommands.UnZipFile, payload.Length, 0, payload);
            // With no PacketReadyToSend handler nothing is sent, the timer is never armed and
            // StartCommand returns at once without calling Done.
            if (PacketReadyToSend != null)
            {
                // Armed before the packet is handed on so a lost reply still ends the wait; due
                // after 30000 ms, and a period of -1 means it fires once.
                tCommandTimeout.Change(30000, -1);
                PacketReadyToSend(tcp,new EventArgs());
                mreLocal.WaitOne();
            }
        }

        public override void ClientResponse(TCPPacket tcp)
        {
            tCommandTimeout.Change(30000, -1);
            if (tcp != null && tcp.PacketType == PacketID.ServreadyPacketID)
            {
                PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                switch (cmd)
                {
                    case PeldeRoConsoleCommands.UpdateResponse:
                        {
                            SBCCommands.UnzipFile resp = new SBCCommands.UnzipFile(tcp);
                            // UnZipFlag keeps the last flag seen. After a timeout it holds the
                            // last reported flag, or the default if no reply came.
                            _UnZipFlag = resp.flag;
                            if (resp.flag != SBCCommands.UnZipFileFlag.IN_PROGRESS)
                            {
                                Done();
                            }
                        }
                        break;
                    default:
                        break;
                }

            }
        }

        protected override void Done()
        {
            try
            {
                // Exceptions are swallowed so a second Done, such as a reply and a timeout both
                // finishing, still sets the event and calls base.Done.
                tCommandTimeout.Change(-1, -1);
                tCommandTimeout.Dispose();
            }
            catch (Exception ex)
            { }
            mreLocal.Set();
            base.Done();
        }
    }
}
