/*
 * Detects a frozen display by comparing each frame handed in against the last frame that differed.
 * The work runs on a below-normal-priority thread that is started only when the freeze check is
 * enabled in settings. Callers drop frames into a single pending slot through CheckForDifference;
 * the worker compares that frame and then empties the slot. The longer the output stays unchanged,
 * the more bytes each comparison reads, and after the full timeout OutputFrozen fires, limited by
 * the notification timeout. A changed frame becomes the new baseline and raises OutputDifferent.
 */
using System;
using System.Threading;

namespace FrameControl
{
    public class FrameCheckManager
    {
        /// <summary> Previous or "last known good" pixel data </summary>
        VPBitmap _PrevFrame;
        /// <summary> frame with new data waiting to be checked </summary>
        VPBitmap _FrameToCheck;

        VPBuffer _PrevFrameBuffer;
        VPBuffer _FrameToCheckBuffer;

        /// <summary> time that the last new frame was available </summary>
        DateTime dtTimeSinceDifference;

        /// <summary> Manual Reset event for resetting thread check timing </summary>
        ManualResetEvent mreWaitForNextFrame;

        /// <summary> How long to wait until notification when the same frame is present </summary>
        TimeSpan tsFrozenTimeout;
        /// <summary> After this amount of time, check if the data given is different on a per pixel basis. </summary>
        TimeSpan tsFrozenLevel1;
        /// <summary> After this amount of time, check for differences for every value (12bit wide read) </summary>
        TimeSpan tsFrozenLevel2;

        /// <summary>
        /// Starts at DateTime.MinValue so the first frozen detection is not held back by the
        /// notification timeout.
        /// </summary>
        DateTime dtNotificationTime;

        TimeSpan tsNotificationTimeout;

        // Settings
        SignSettingsData ssd;

        /// <summary>
        /// Set by Shutdown; the worker also stops when the shared live settings report shutdown.
        /// </summary>
        public bool _Shutdown = false;

        public event EventHandler OutputFrozen;
        public event EventHandler OutputDifferent;

        #region Constructor
        public FrameCheckManager(SignSettingsData settings)
        {
            ssd = settings;

            dtNotificationTime = DateTime.MinValue;
            dtTimeSinceDifference = DateTime.Now;

            tsFrozenTimeout = ssd.GARRAVEXApp_Settings.GARRAVEXAppFreezeCheck_Timeout;
            // Stages begin at one third and two thirds of the timeout. With a 30 s timeout, Level1
            // runs below 9.9 s, Level2 from 9.9 s and Level3 from 19.8 s. From 30 s on, a Level3
            // result of no change can raise OutputFrozen.
            tsFrozenLevel1 = TimeSpan.FromMilliseconds(tsFrozenTimeout.TotalMilliseconds * 0.33);
            tsFrozenLevel2 = TimeSpan.FromMilliseconds(tsFrozenTimeout.TotalMilliseconds * 0.66);

            tsNotificationTimeout = ssd.GARRAVEXApp_Settings.GARRAVEXAppFreezeCheck_EmailTimeout;

            mreWaitForNextFrame = new ManualResetEvent(false);

            if (settings.GARRAVEXApp_Settings.GARRAVEXAppFreezeCheck_Enabled)
            {
                Thread thdCheckWorker = new Thread(CheckWorker);
                thdCheckWorker.Priority = ThreadPriority.BelowNormal;
                thdCheckWorker.Start();
            }
        }
        #endregion

        #region Check Frame Methods

        public void CheckForDifference(VPBitmap NewFrame)
        {
            if (NewFrame != null)
            {
                // A frame is taken only when the slot is empty; a frame offered while the previous
                // one is still pending is dropped, not queued.
                if (_FrameToCheck == null)
                {
                    _FrameToCheck = NewFrame;
                    mreWaitForNextFrame.Set();
                }
            }
        }

        /// <summary>
        /// Use this method to check for differences between two frames.
        /// </summary>
        /// <param name="NewFrame">new data</param>
        public void CheckForDifference(VPBuffer NewFrame)
        {
            if (NewFrame != null)
            {
                if (_FrameToCheckBuffer == null)
                {
                    // Both slots are filled so the worker can compare the bitmap and later release
                    // the buffer. InFreezeCheck stays true until the worker either rejects this
                    // buffer as unchanged or replaces it as the baseline.
                    _FrameToCheckBuffer = NewFrame;
                    _FrameToCheck = NewFrame.Data;
                    _FrameToCheckBuffer.InFreezeCheck = true;

                    mreWaitForNextFrame.Set();
                }
            }
        }

        void CheckWorker(object o)
        {
            while (!ssd.LiveSignSettings.Shutdown && !_Shutdown)
            {
                if (_FrameToCheck != null)
                {
                   bool FrameDifferent = false; 

                    // The time since the last change picks how thorough the comparison is.
                    TimeSpan tsTimeSinceDifference = DateTime.Now - dtTimeSinceDifference;
                    // three stage check based on time the data is the same.

                    if (tsTimeSinceDifference.TotalMilliseconds >= tsFrozenTimeout.TotalMilliseconds)
                    {
                        FrameDifferent = Level3(_FrameToCheck);
                        if (!FrameDifferent)
                        {
                            //send notifications
                            if ((DateTime.Now - dtNotificationTime).TotalMilliseconds > tsNotificationTimeout.TotalMilliseconds)
                            {
                                if (OutputFrozen != null) OutputFrozen(this, new EventArgs());

                                dtNotificationTime = DateTime.Now;
                            }
                        }
                    }
                    else if (tsTimeSinceDifference.TotalMilliseconds >= tsFrozenLevel2.TotalMilliseconds)
                        FrameDifferent = Level3(_FrameToCheck);
                    else if (tsTimeSinceDifference.TotalMilliseconds >= tsFrozenLevel1.TotalMilliseconds)
                        FrameDifferent = Level2(_FrameToCheck);
                    else
                        FrameDifferent = Level1(_FrameToCheck);

                    if (FrameDifferent)
                    {
                        // The changed frame becomes the baseline, the old baseline buffer is
                        // released and the frozen timer restarts. A bitmap-only submission leaves
                        // the buffer slot null, so that baseline has no buffer to release later.
                        _PrevFrame = _FrameToCheck;
                        if(_PrevFrameBuffer != null)
                            _PrevFrameBuffer.InFreezeCheck = false;
                        _PrevFrameBuffer = _FrameToCheckBuffer;

                        dtTimeSinceDifference = DateTime.Now;

                        if (OutputDifferent != null) OutputDifferent(this, new EventArgs());
                    }
                    else
                    {
                        if(_FrameToCheckBuffer != null)
                            _FrameToCheckBuffer.InFreezeCheck = false;
                    }
                    
                    // Emptying both slots lets CheckForDifference accept the next frame.
                    _FrameToCheck = null;
                    _FrameToCheckBuffer = null;
                }

                // Waits until a new frame is signalled or one second passes, so the shutdown flags
                // and stage timing are rechecked at least once a second.
                mreWaitForNextFrame.Reset();
                mreWaitForNextFrame.WaitOne(1000, false);
            }
        }

        /// <summary>
        /// The cheapest check compares only the first raw byte. With no baseline yet, every frame
        /// counts as different, so the first frame becomes the baseline.
        /// </summary>
        bool Level1(VPBitmap NewFrame)
        {
            bool FrameDifferent = false;
            if (_PrevFrame != null)
            {
                byte[] PrevData = _PrevFrame.GetRawData();
                byte[] NewData = NewFrame.GetRawData();

                if (PrevData[0] != NewData[0])
                    FrameDifferent = true;                
            }
            else
                FrameDifferent = true;

            return FrameDifferent;
        }

        bool Level2(VPBitmap NewFrame)
        {
            bool FrameDifferent = false;
            if (_PrevFrame != null)
            {
                byte[] PrevData = _PrevFrame.GetRawData();
                byte[] NewData = NewFrame.GetRawData();

                // A length change counts as different; otherwise every ninth byte is sampled, for
                // example offsets 0, 9 and 18 of a 20-byte frame.
                FrameDifferent = PrevData.Length != NewData.Length;
                int iCoordinate = 0;
                while (!FrameDifferent && iCoordinate < PrevData.Length)
                {
                    if (PrevData[iCoordinate] != NewData[iCoordinate])
                        FrameDifferent = true;

                    iCoordinate += 9;
                }
            }
            else
                FrameDifferent = true;

            return FrameDifferent;
        }

        bool Level3(VPBitmap NewFrame)
        {
            bool FrameDifferent = false;
            if (_PrevFrame != null)
            {
                byte[] PrevData = _PrevFrame.GetRawData();
                byte[] NewData = NewFrame.GetRawData();

                // Compares every byte in turn and stops at the first mismatch.
                FrameDifferent = PrevData.Length != NewData.Length;
                int iCoordinate = 0;
                while (!FrameDifferent && iCoordinate < PrevData.Length)
                {
                    if (PrevData[iCoordinate] != NewData[iCoordinate])
                        FrameDifferent = true;

                    iCoordinate++;
                }
            }
            else
                FrameDifferent = true;

            return FrameDifferent;
        }
        #endregion

        public void Shutdown()
        {
            _Shutdown = true;   // shutdown the check worker thread.
            // Wakes the worker so it sees the flag without waiting out its one-second timeout.
            mreWaitForNextFrame.Set();
        }
    }
}
