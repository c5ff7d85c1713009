using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;

using FileInterface;
using Communications;
using DataEnum;

using FrameControl.Networking.CPS100Development;

using Communications.CommandSet;
using Communications.TCPCommunications;
using FrameControl.Networking.PelderoconsoleDevelopment;


namespace FrameControl.Networking
{
    /// <summary>
    /// Generalized Device Manager that can accept a list of any object derived from
    /// the DeviceBase abstract class.
    /// 
    /// Devices are connected to the Device Manager first, which will contain all the configuration
    /// information for each device.  Once the device manager ConnectAllDevices() method is called, it will
    /// mass-connect any devices that were properly initialized
    /// </summary>
    public class DeviceManager
    {
        private List<BaseDevice> lDevices;
        private Queue<String> qErrorMessages;
        private Queue<String> qEventMessages;

        private EventHandler HeartBeatTick;

        public EventHandler SBCUnresponsive;
        public EventHandler SBCResponded;

        SignSettingsEvents ssEvents;

        #region Events

        /// <summary>
        /// Triggers if the sign controller does not respond to the heartbeat
        /// </summary>
        public TCPEventHandler CriticalError;
        #endregion

        #region Properties

        /// <summary>
        /// Returns a reference to the list of all devices that this manager is controlling
        /// </summary>
        public List<BaseDevice> AllDevices
        {
            get { return lDevices; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Either queue may be null. Every enqueue in this class and the devices checks for null
        /// first, so messages are then dropped.
        /// </summary>
        public DeviceManager(Queue<String> ErrorMessages, Queue<String> EventMessages, SignSettingsEvents events)
        {
            lDevices = new List<BaseDevice>();

            qErrorMessages = ErrorMessages;
            qEventMessages = EventMessages;

            ssEvents = events;
            
        }

        /// <summary>
        /// No message queues are set here, so initialization and device messages are discarded.
        /// </summary>
        public DeviceManager()
        {
            lDevices = new List<BaseDevice>();

            ssEvents = new SignSettingsEvents();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Raises the tick on every CPS100 that LoadDevices subscribed. Does nothing until at least
        /// one has been loaded.
        /// </summary>
        public void TickHeartbeat()
        {
            if (HeartBeatTick != null)
                HeartBeatTick(this, new EventArgs());
        }

        /// <summary>
        /// Passes a CPS100 heartbeat conflict on through CriticalError, keeping the device as
        /// sender.
        /// </summary>
        private void CPS100HeartbeatFailure(object sender, TCPEventArgs e)
        {
            if (CriticalError != null)
                CriticalError(sender, e);
        }

        /// <summary>
        /// Attempts to connect all the controls with the current devices
        /// </summary>
        public void ConnectAllDevices()
        {
            // Start the connection with a new thread so that all of the devices don't delay
            // each other if they are timing out
            Thread tConnect = new Thread(this.ConnectWorkerThread);
            // Returns at once. The devices are then connected one after another on the worker
            // thread, so a slow timeout only delays the devices after it.
            tConnect.Start();
        }
        private void ConnectWorkerThread(object o)
        {
            int iCnt = 0;

            // Count is re-read on every pass, so devices appended before the loop finishes are
            // also connected. Devices that already report Connected are skipped, so calling this
            // again only retries the ones that are down.
            while (iCnt < lDevices.Count)
            {
                if (lDevices[iCnt].Connected == false)
                    lDevices[iCnt].Connect();
                iCnt++;
            }
        }

        /// <summary>
        /// Replaces the devices in the manager.  This will be most useful when a new device
        /// is hot-swapped into the sign
        /// </summary>
        public void SideloadDevices(List<BaseDevice> NewDevices)
        {
            // A non-null list is stored as the same reference, so later changes the caller makes
            // to it are seen here. Passing null empties the current list instead of replacing it.
            if (NewDevices != null)
            {
                lDevices = NewDevices;
            }
            else
                lDevices.Clear();
        }
        
        public void SaveDevices(TagReader tgLocal)
        {
            // With no devices, nothing is written, not even an empty tcp_devices root.
            if( lDevices.Count > 0)
            {
                // true opens the root block and false closes it. Each device writes its own nested
                // block in between, which LoadDevices reads back in the same order.
                tgLocal.SaveTagRoot("tcp_devices", true);

                // Save off all of the devices
                for (int iCnt = 0; iCnt < lDevices.Count; iCnt++)
                    lDevices[iCnt].SaveDevice(tgLocal);

                tgLocal.SaveTagRoot("tcp_devices", false);
            }
        }

        /// <summary>
        /// Fills the device manager with the devices read from the tag reader.
        /// </summary>
        /// <param name="Reader"></param>
        public void LoadDevices(TagReaderDataTypes Reader)
        {
            bool bEndOfTag = false;

            while (bEndOfTag == false)
            {
                // Find the next tag
                bEndOfTag = !Reader.ReadNextTag();        // Reverse because TrunoverAscend is when the result is TRUE, but in this case, TRUE means we're out of tags

                TagResults trRes = Reader.Results;

                // If the tag turned out to be valid
                if (trRes.ResultValid)
                {
                    // Check for th ecorrect tag type
                    if (trRes.Tag.Equals("/lm100_devices") || trRes.Tag.Equals("/tcp_devices"))
                        bEndOfTag = true;

                    else if (trRes.Tag.Equals("lm100"))
                    {
                        LM100Development.LM100DeviceV2 LM100 = new LM100Development.LM100DeviceV2(qErrorMessages, qEventMessages);
                        LM100.LoadDevice(Reader);

                        //Make sure the device loaded ok
                        if (LM100.DeviceValid)
                        {
                            lDevices.Add(LM100);

                            if (qErrorMessages != null)
                            {
                                String sErrMsg = "LM100 Initialized (" + LM100.Address + ")";
                                // The queue is shared with the UI thread that drains it, so every
                                // writer locks on the queue object itself.
                                lock (qErrorMessages)
                                    qErrorMessages.Enqueue(sErrMsg);
                            }
                        }
                    }
                    else if (trRes.Tag.Equals("cps100"))
                    {
                       
                        CPS100Device CPS100 = new CPS100Device(qErrorMessages, qEventMessages, ssEvents);
                        CPS100.HeartbeatConflictDetected += CPS100HeartbeatFailure;

                        // Each CPS100 is hooked to the heartbeat and conflict events before
                        // LoadDevice runs, so the handlers are attached whether or not the device
                        // then loads as valid.
                        HeartBeatTick += CPS100.SetHeartbeatTick;

                        CPS100.LoadDevice(Reader);

                        //Make sure the device loaded ok
                        if (CPS100.DeviceValid)
                        {
                            lDevices.Add(CPS100);

                            if (qErrorMessages != null)
                            {
                                String sErrMsg = "CPS100 Initialized (" + CPS100.Address + ")";
                                lock (qErrorMessages)
                                    qErrorMessages.Enqueue(sErrMsg);
                            }
                        }
                    }
                    else if (trRes.Tag.Equals("pelderoconsole"))
                    {
                        PelderoconsoleDevice SBC = new PelderoconsoleDevice(qErrorMessages, qEventMessages, ssEvents);
                        
                        SBC.TargetDeviceExpired += SBCUnresponsiveWorker;
                        SBC.TargetDeviceResponded += SBCResponsiveWorker;

                        SBC.LoadDevice(Reader);

                        //Make sure the device loaded ok
                        if (SBC.DeviceValid)
                        {
                            lDevices.Add(SBC);

                            if (qErrorMessages != null)
                            {
                                String sErrMsg = "SBC Initialized (" + SBC.Address + ")";
                                lock (qErrorMessages)
                                    qErrorMessages.Enqueue(sErrMsg);
                            }
                        }

                    }
                    
                }
            }
        }

        /// <summary>
        /// Forwards the console device's expiry event, keeping it as sender.
        /// </summary>
        private void SBCUnresponsiveWorker(object sender, EventArgs e)
        {
            if (SBCUnresponsive != null)
                SBCUnresponsive(sender, e);
        }

        private void SBCResponsiveWorker(object sender, EventArgs e)
        {
            if (SBCResponded != null)
                SBCResponded(sender, e);
        }
        /// <summary>
        /// Sends a shutdown packet to every device this class is handling
        /// </summary>
        public void Shutdown()
        {
            // Close runs on each device in list order. Devices removed by SideloadDevices are not
            // closed here.
            for (int iCnt = 0; iCnt < lDevices.Count; iCnt++)
                lDevices[iCnt].Close();
        }
        #endregion

        #region Robocop

        /// <summary>
        /// Main power relay control on the CPS-100; no command is sent
        /// </summary>
        /// <returns>Always false</returns>
        public bool CPS100_Turn_Main_Power_Relay_Off()
        {
            bool bRet = false;

            return bRet;
        }

        public bool CPS100_Turn_Main_Power_Relay_On()
        {
            bool bRet = false;

            return bRet;
        }
        #endregion

    }
}
