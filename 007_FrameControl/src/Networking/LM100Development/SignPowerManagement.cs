/*
 * Keeps a list of LM100 devices, which can be built from tags, replaced by a caller or written
 * back to tags, and which shares two message queues with the devices it creates. ConnectAllDevices
 * starts a background thread that walks the list once and connects each device that is not yet
 * connected. Shutdown closes every device in the list on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FileInterface;
using System.Collections;

namespace FrameControl.Networking.LM100Development
{
    public class SignPowerManagement
    {
        /// <summary>
        /// Replaced as a whole by SideloadDevices and added to by LoadLM100Devices. LM100s returns
        /// this same list, not a copy.
        /// </summary>
        private List<LM100Device> lDevices;
        private Queue<string> qErrorMessages;
        private Queue<string> qEventMessages;

        public List<LM100Device> LM100s
        {
            get { return this.lDevices; }
        }

        public SignPowerManagement(Queue<string> ErrorMessages, Queue<string> EventMessages)
        {
            lDevices = new List<LM100Device>();

            qErrorMessages = ErrorMessages;
            qEventMessages = EventMessages;
        }

        /// <summary>
        /// Leaves both queues null. Devices loaded afterwards get null queues, and no load messages
        /// are enqueued.
        /// </summary>
        public SignPowerManagement()
        {
            lDevices = new List<LM100Device>();
        }

        /// <summary>
        /// Returns at once. The connects run on a new thread, so callers cannot rely on the devices
        /// being connected when this returns.
        /// </summary>
        public void ConnectAllDevices()
        {
            Thread tWork = new Thread(ConnectWorkerThread);
            tWork.Start();
        }

        private void ConnectWorkerThread(Object o)
        {
            int iCurrentDevice = 0;

            while (iCurrentDevice < lDevices.Count)
            {
                if (lDevices[iCurrentDevice].Connected == false) lDevices[iCurrentDevice].Connect();
                iCurrentDevice++;
            }
        }

        /// <summary>
        /// A non-null list is stored as given, so the caller and this class then share the same
        /// list. A null list empties the current list.
        /// </summary>
        public void SideloadDevices(List<LM100Device> NewDevices)
        {
            if (NewDevices != null)
            {
                lDevices = NewDevices;
            }
            else lDevices.Clear();
        }

        /// <summary>
        /// An empty list writes nothing at all, not even an empty root element.
        /// </summary>
        public void SaveLM100Devices(TagReader tgLocal)
        {
            if (lDevices.Count > 0)
            {
                tgLocal.SaveTagRoot(@"lm100_devices", true);

                int iCurrent = 0;

                while (iCurrent < lDevices.Count)
                {
                    lDevices[iCurrent++].SaveLM100Device(tgLocal);
                }

                tgLocal.SaveTagRoot(@"lm100_devices", false);
            }
        }

        /// <summary>
        /// Adds to the existing list without clearing it first. Only devices that report
        /// DeviceValid after loading are kept.
        /// </summary>
        public void LoadLM100Devices(TagReaderDataTypes Reader)
        {
            bool bDone = false;

            while (bDone == false)
            {
                bDone = !Reader.ReadNextTag();

                TagResults tgResults = Reader.Results;

                if (tgResults.ResultValid == true)
                {
                    if (tgResults.Tag.Equals(@"/lm100_devices")) bDone = true;
                    else if (tgResults.Tag.Equals(@"lm100"))
                    {
                        LM100Device load = new LM100Device(qErrorMessages, qEventMessages);
                        load.LoadLM100Device(Reader);

                        if (load.DeviceValid)
                        {
                            lDevices.Add(load);

                            // The "initialized" notice goes on the error queue. The lock on the
                            // queue object guards access from other threads that lock the same
                            // queue.
                            if (qErrorMessages != null)
                            {
                                string sOut = "LM100 Initialized (" + load.Address + ")";

                                lock (qErrorMessages)
                                {
                                    qErrorMessages.Enqueue(sOut);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Shutdown()
        {
            int iCurrent = 0;

            while (iCurrent < lDevices.Count)
            {
                lDevices[iCurrent].Close();
                iCurrent++;
            }
        }
    }
}
