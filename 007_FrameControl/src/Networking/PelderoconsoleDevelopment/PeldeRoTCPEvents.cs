/*
 * Acts as a hub between the TCP command side and whatever handles each command: its methods check
 * that the matching event has subscribers and, if so, invoke it synchronously with empty
 * EventArgs. Commands with no data pass this object as sender. Commands that carry data (error
 * managers, endpoints, a DateTime, pattern or calibration data, a debug string) pass that data in
 * the sender slot instead, so handlers must cast sender to the matching type. Only the two
 * frame-output enable methods report back, returning whether any handler was attached; the rest
 * give the caller no sign of whether anything listened.
 */
using System;
using FrameControl.Networking.PelderoconsoleDevelopment.BoardLevelCalibration;
using FrameControl.Networking.PelderoconsoleDevelopment.Overlay;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class PeldeRoTCPEvents
    {   
        /// <summary>
        /// A public delegate field rather than an event, so outside code can replace every handler
        /// with a plain assignment or invoke it directly, which the event members below do not
        /// allow.
        /// </summary>
        public EventHandler DEBUG_Packet_Received_Event;
        public event EventHandler EnableFrameOutputOn_Event;
        public event EventHandler EnableFrameOutputOff_Event;
        public event EventHandler RestartPeldeRo_Event;
        public event EventHandler ReInitPeldeRo_Event;
        public event EventHandler SendControllerRegisters_Event;
        public event EventHandler SendTestEmail_Event;
        public event EventHandler TurnFrameRakingOn_Event;
        public event EventHandler TurnFrameRakingOff_Event;
        public event EventHandler UpdateSBCTime_Event;
        public event EventHandler DeleteUnusedMessages_Event;
        public event EventHandler GiveLiveVideoFrame_Event;
        public event EventHandler GetSignErrors_Event;
        public event EventHandler SignErrorsRetrieved_Event;
        public event EventHandler SignErrorsChanged_Event;        
        public event EventHandler OutputActivityChanged_Event;
        public event EventHandler Request_Live_Sign_Status_Event;
        public event EventHandler CPS100_PowerCycleOutlet_Event;
        public event EventHandler CPS100_PowerCycleDevice_Event;
        public event EventHandler ForceControllerRegisterLoad_Event;
        public event EventHandler GetLastConfigTestResults_Event;
        /// <summary>
        /// Also a plain delegate field, not an event, so it can be overwritten or invoked from
        /// outside as well as through SendCustomFrameToSign.
        /// </summary>
        public EventHandler SendCustomFrameToSign_Event;
        public event EventHandler ForceFrameOutputOn_Event;
        public event EventHandler ForceFrameOutputOff_Event;
        public event EventHandler TurnTestPatternModeOn_Event;
        public event EventHandler TurnTestPatternModeOff_Event;
        public event EventHandler ChangeToTestPattern_Event;
        public event EventHandler AdjustDisplayBoardCalibration_Event;
        public event EventHandler SaveSignCalibrationTables_Event;
        public event EventHandler DiscardCalibrationTableChanges_Event;
        /// <summary>
        /// Nothing is subscribed at construction, so each raise method does nothing until handlers
        /// attach.
        /// </summary>
        public PeldeRoTCPEvents()
        {
            
        }

        /// <summary>
        /// The error core travels as the sender, so handlers read it by casting sender to
        /// PeldeRoErrorCore; the EventArgs carries nothing.
        /// </summary>
        public void SignErrorsRetrieved(FrameControl.PeldeRoErrors.PeldeRoErrorCore core)
        {
            // Guards against raising with no subscribers, where invoking the null delegate would
            // throw NullReferenceException.
            if (SignErrorsRetrieved_Event != null)
            {
                SignErrorsRetrieved_Event.Invoke(core, new EventArgs());
            }
        }

        /// <summary>
        /// The error manager, not this object, is passed as sender.
        /// </summary>
        public void GetSignErrors(FrameControl.PeldeRoErrors.PeldeRoErrorManager ErrorManager)
        {
            if (GetSignErrors_Event != null)
            {
                GetSignErrors_Event.Invoke(ErrorManager, new EventArgs());
            }
        }

        /// <summary>
        /// The received command text is passed as sender, so a handler gets it by casting sender to
        /// string.
        /// </summary>
        public void DEBUG_Packet_Received(string cmd)
        {
            if (DEBUG_Packet_Received_Event != null)
            {
                DEBUG_Packet_Received_Event.Invoke(cmd, new EventArgs());
            }
        }

        /// <summary>
        /// Returns true only when at least one handler was attached and all of them returned; with
        /// no subscribers it returns false. An exception from a handler propagates to the caller
        /// instead of producing false.
        /// </summary>
        public bool EnableFrameOutputOn()
        {
            bool ret = false;
            if (EnableFrameOutputOn_Event != null)
            {
                EnableFrameOutputOn_Event.Invoke(this, new EventArgs());
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Mirrors EnableFrameOutputOn, including the false result when nothing is subscribed.
        /// </summary>
        public bool EnableFrameOutputOff()
        {
            bool ret = false;
            if (EnableFrameOutputOff_Event != null)
            {
                EnableFrameOutputOff_Event.Invoke(this, new EventArgs());
                ret = true;
            }
            return ret;
        }

        public void SendCustomFrameToSign()
        {
            if (SendCustomFrameToSign_Event != null)
            {
                SendCustomFrameToSign_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Like the other parameterless commands, gives no result, so the caller cannot tell
        /// whether a handler ran.
        /// </summary>
        public void RestartPeldeRo()
        {
            if (RestartPeldeRo_Event != null)
            {
                RestartPeldeRo_Event.Invoke(this, new EventArgs());
            }
        }

        public void ReInitPeldeRo()
        {
            if (ReInitPeldeRo_Event != null)
            {
                ReInitPeldeRo_Event.Invoke(this, new EventArgs());
            }
        }

        public void SendControllerRegisters()
        {
            if (SendControllerRegisters_Event != null)
            {
                SendControllerRegisters_Event.Invoke(this, new EventArgs());
            }
        }

        public void ForceFrameOutputOn()
        {
            if (ForceFrameOutputOn_Event != null)
            {
                ForceFrameOutputOn_Event.Invoke(this, new EventArgs());
            }
        }

        public void ForceFrameOutputOff()
        {
            if (ForceFrameOutputOff_Event != null)
            {
                ForceFrameOutputOff_Event.Invoke(this, new EventArgs());
            }
        }
        
        public void SendTestEmail()
        {
            if (SendTestEmail_Event != null)
            {
                SendTestEmail_Event.Invoke(this, new EventArgs());
            }

        }

        public void TurnFrameRakingOn()
        {
            if (TurnFrameRakingOn_Event != null)
            {
                TurnFrameRakingOn_Event.Invoke(this, new EventArgs());
            }   
        }

        public void TurnFrameRakingOff()
        {
            if (TurnFrameRakingOff_Event != null)
            {
                TurnFrameRakingOff_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The DateTime is boxed into sender; handlers unbox it with (DateTime)sender.
        /// </summary>
        public void UpdateSBCTime(DateTime UTCTime)
        {
            if (UpdateSBCTime_Event != null)
            {
                UpdateSBCTime_Event.Invoke(UTCTime, new EventArgs());
            }
        }

        public void DeleteUnusedMessages()
        {
            if (DeleteUnusedMessages_Event != null)
            {
                DeleteUnusedMessages_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The endpoint, not this object, is passed as sender.
        /// </summary>
        public void GiveLiveVideoFrame(PeldeRoEndpoint sce)
        {
            if (GiveLiveVideoFrame_Event != null)
            {
                GiveLiveVideoFrame_Event.Invoke(sce, new EventArgs());
            }
        }

        /// <summary>
        /// The error manager is passed as sender, as in GetSignErrors.
        /// </summary>
        public void SignErrorsChanged( FrameControl.PeldeRoErrors.PeldeRoErrorManager manager )
        {
            if( SignErrorsChanged_Event != null )
            {
                SignErrorsChanged_Event.Invoke( manager, new EventArgs() );
            }
        }

        public void OutputActivityChanged()
        {
            if (OutputActivityChanged_Event != null)
            {
                OutputActivityChanged_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The LiveSignStatus value is passed as sender rather than this object.
        /// </summary>
        public void RequestLiveSignStatus(LiveSignStatus status)
        {
            if (Request_Live_Sign_Status_Event != null)
            {
                Request_Live_Sign_Status_Event.Invoke(status, new EventArgs());
            }
        }

        public void CPS100_PowerCycleOutlet(Networking.CPS100Development.OutletID id, System.Net.IPAddress address)
        {
        }

        public void CPS100_PowerCycleDevice(Networking.CPS100Development.OutletDevices device, System.Net.IPAddress address)
        {
        }

        public void ForceControllerRegisterLoad()
        {
            if( ForceControllerRegisterLoad_Event != null )
            {
                ForceControllerRegisterLoad_Event.Invoke( this, new EventArgs() );
            }
        }

        /// <summary>
        /// The endpoint is passed as sender.
        /// </summary>
        public void GetLastConfigTestResults( PeldeRoEndpoint sce )
        {
            if( GetLastConfigTestResults_Event != null )
            {
                GetLastConfigTestResults_Event.Invoke( sce, new EventArgs() );
            }
        }

        /// <summary>
        /// Raises TurnTestPatternModeOn_Event; the method name and the event name differ, so search
        /// by the event name when tracing subscribers.
        /// </summary>
        public void TurnTestPatternsOn()
        {
            if (TurnTestPatternModeOn_Event != null)
            {
                TurnTestPatternModeOn_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises TurnTestPatternModeOff_Event despite the different spelling of the method name.
        /// </summary>
        public void TurnTestpatternsOff()
        {
            if (TurnTestPatternModeOff_Event != null)
            {
                TurnTestPatternModeOff_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The pattern data is passed as sender; handlers cast sender to OverlayPatternData.
        /// </summary>
        public void ChangeToTestpattern(OverlayPatternData data)
        {
            if (ChangeToTestPattern_Event != null)
            {
                ChangeToTestPattern_Event.Invoke(data, new EventArgs());
            }
        }

        /// <summary>
        /// The calibration data is passed as sender; handlers cast sender to
        /// CalibrateDisplayBoardData.
        /// </summary>
        public void AdjustDisplayBoardCalibration(CalibrateDisplayBoardData data)
        {
            if (AdjustDisplayBoardCalibration_Event != null)
            {
                AdjustDisplayBoardCalibration_Event.Invoke(data, new EventArgs());
            }
        }

        /// <summary>
        /// Passes this object as sender and carries no data.
        /// </summary>
        public void SaveSignCalibrationTables()
        {
            if (SaveSignCalibrationTables_Event != null)
            {
                SaveSignCalibrationTables_Event.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes this object as sender and carries no data.
        /// </summary>
        public void DiscardCalibrationTableChanges()
        {
            if (DiscardCalibrationTableChanges_Event != null)
            {
                DiscardCalibrationTableChanges_Event.Invoke(this, new EventArgs());
            }
        }
    }
}
