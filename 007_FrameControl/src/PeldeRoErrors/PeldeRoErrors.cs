/*
 * Holds the sign's per-fault alert state and moves it as XML in memory. Each ErrorTracker
 * subscribes to its fault code on the settings event set through RegisterID. Raise and clear
 * events update its counters and active time, and callers then poll EmailNeeded, EmailSent and
 * CheckIfPushAlertNeeded to decide on notifications. PeldeRoErrorCore is the serialized list of
 * trackers. PeldeRoErrorManager builds it from an XML byte stream or a sign-errors acknowledgement
 * packet and writes it back to a rewound MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Communications.CommandSet;
using Communications.TCPCommunications;
using System.Xml;
using System.Xml.Serialization;

using FileInterface;

namespace FrameControl.PeldeRoErrors
{
    /// <summary>
    /// Tracks one sign fault code: how often it fired, how long it has been active, and when an
    /// e-mail or push alert is due. Serialized as part of PeldeRoErrorCore.
    /// </summary>
    public class ErrorTracker
    {


        [XmlAttribute("email_sent_time_stamp")]
        public DateTime EmailSentTimeStamp { get; set; }

        [XmlAttribute("total_error_count")]
        public int TotalErrorCount { get; set; }

        [XmlAttribute("error_count_since_last_email")]
        public int ErrorCountSinceLastEmail { get; set; }

        [XmlAttribute("error_count_threshold")]
        public int ErrorCountThreshold { get; set; }

        private TimeSpan m_EmailFrequency;

        [XmlIgnore]
        public TimeSpan EmailFrequency
        {
            get { return m_EmailFrequency; }
            set { m_EmailFrequency = value; }
        }

        /// <summary>
        /// The TimeSpan property is kept out of the XML and stored as a tick count instead;
        /// EmailFrequency and this property share one field.
        /// </summary>
        [XmlElement("email_frequency")]
        public long EmailFrequencyTicks
        {
            get { return m_EmailFrequency.Ticks; }
            set { m_EmailFrequency = new TimeSpan(value); }
        }

        SBCEventIDs _ErrorCode;
        [XmlIgnore]
        public SBCEventIDs ErrorCode
        {
            get { return _ErrorCode; }
            // The value goes through its name string, so a value not defined in SBCEventIDs
            // becomes UNKNOWN instead of being stored.
            set { ErrorCode_old = value.ToString(); }
        }

        [XmlAttribute("error_code")]
        public string ErrorCode_old
        {
            get { return _ErrorCode.ToString(); }
            // Matches by enum member name only; an unknown name, or a bare number, in the XML
            // becomes UNKNOWN.
            set
            {
                if (Enum.IsDefined(typeof(SBCEventIDs), value) == true)
                    _ErrorCode = (SBCEventIDs)Enum.Parse(typeof(SBCEventIDs), value);
                else
                    _ErrorCode = SBCEventIDs.UNKNOWN;
            }
        }

        TimeSpan m_ErrorDurationThreshold;

        [XmlIgnore]
        public TimeSpan ErrorDurationThreshold
        {
            get { return m_ErrorDurationThreshold; }
            set { m_ErrorDurationThreshold = value; }
        }

        [XmlElement("error_duration_threshold")]
        public long ErrorDurationThresholdTicks
        {
            get { return m_ErrorDurationThreshold.Ticks; }
            set { m_ErrorDurationThreshold = new TimeSpan(value); }
        }

        [XmlAttribute("error_reported_time")]
        public DateTime ErrorReportedTime { get; set; }

        [XmlAttribute("error_active")]
        public bool ErrorActive { get; set; }

        [XmlIgnore]
        public bool NotValidForEmailAlert { get; set; }

        [XmlIgnore]
        public bool WaitingForEmailNotification { get; set; }

        public event EventHandler ErrorChanged_Event;


        public ErrorTracker()
        {
            WaitingForEmailNotification = false;
            ErrorActive = false;
            NotValidForEmailAlert = false;
            PushFlagWasSetLastCheck = false;
            // MinValue lets the first frequency check pass. A MaxValue duration threshold turns
            // off the duration rule, and a MaxValue ErrorReportedTime means the fault is not
            // currently reported. ErrorCountThreshold stays 0, which turns off the count rule.
            EmailSentTimeStamp = DateTime.MinValue;
            EmailFrequency = TimeSpan.FromMinutes(60);
            ErrorDurationThreshold = TimeSpan.MaxValue;
            ErrorReportedTime = DateTime.MaxValue;
        }



        /// <summary>
        /// A raise increments both counters every time, but sets ErrorReportedTime and fires
        /// ErrorChanged_Event only on the first raise after a clear. A clear resets the count and
        /// the time, and fires the event only if raises were counted since the last clear.
        /// </summary>
        private void ErrorFlagged(object sender, SignEventArgs e)
        {
            if(e.ClearError == false)
            {
                ErrorActive = true;
                TotalErrorCount++;
                ErrorCountSinceLastEmail++;

                if(ErrorReportedTime == DateTime.MaxValue)
                {
                    ErrorReportedTime = DateTime.Now;
                    if (ErrorChanged_Event != null)
                        ErrorChanged_Event(this, new EventArgs());
                }

            }
            else
            {
                ErrorActive = false;

                bool Event = false;

                if (ErrorCountSinceLastEmail != 0)
                    Event = true;

                // Only a clear resets this count; EmailSent leaves it unchanged.
                ErrorCountSinceLastEmail = 0;

                ErrorReportedTime = DateTime.MaxValue;

                if (Event)
                {
                    if (ErrorChanged_Event != null)
                        ErrorChanged_Event(this, new EventArgs());
                }
            }

        }

        /// <summary>
        /// Uses ErrorCode as it is at call time, so the code must already be set, for example by
        /// loading, before registering.
        /// </summary>
        public void RegisterID(SignSettingsEvents Events)
        {

            Events.Register_Handler(ErrorCode, ErrorFlagged);
        }

        /// <summary>
        /// Has an effect only after EmailNeeded returned true and set WaitingForEmailNotification.
        /// The new timestamp then holds off further emails for EmailFrequency.
        /// </summary>
        public void EmailSent()
        {
            if (WaitingForEmailNotification)
            {

                WaitingForEmailNotification = false;
                EmailSentTimeStamp = DateTime.Now;

            }
        }

        /// <summary>
        /// EmailFrequency gates both rules. Example: frequency 60 minutes, last email at 09:00,
        /// duration threshold 5 minutes, fault reported at 11:00. At 11:06 both gaps are exceeded,
        /// so it returns true and marks the tracker as waiting. With ErrorCountThreshold 3 and
        /// three raises since the last clear, the count rule alone also returns true.
        /// </summary>
        public bool EmailNeeded()
        {

            bool bRet = false;

            if (!NotValidForEmailAlert)
            {



                if ((System.DateTime.Now - EmailSentTimeStamp).TotalMilliseconds > EmailFrequency.TotalMilliseconds)
                {

                    if ((ErrorReportedTime != DateTime.MaxValue) && (ErrorDurationThreshold != TimeSpan.MaxValue))
                    {
                        if ((System.DateTime.Now - ErrorReportedTime).TotalMilliseconds > ErrorDurationThreshold.TotalMilliseconds)
                        {
                            bRet = true;
                            WaitingForEmailNotification = true;

                        }

                    }
                    if ((ErrorCountThreshold > 0) && (ErrorCountSinceLastEmail >= ErrorCountThreshold))
                    {
                        bRet = true;
                        WaitingForEmailNotification = true;

                    }



                }
            }
            return bRet;

        }
        [XmlIgnore]
        bool PushFlagWasSetLastCheck;
        /// <summary>
        /// Edge-triggered: returns true only when the alert condition differs from the previous
        /// call, in either direction. Unlike EmailNeeded, it ignores EmailFrequency and
        /// NotValidForEmailAlert. Example: the condition reading false, true, true, false over four
        /// calls returns false, true, false, true.
        /// </summary>
        public bool CheckIfPushAlertNeeded()
        {
            bool bRet = false;


            bool AlertStateFlag = false;
            if ((ErrorReportedTime != DateTime.MaxValue) && (ErrorDurationThreshold != TimeSpan.MaxValue))
            {
                if ((System.DateTime.Now - ErrorReportedTime).TotalMilliseconds > ErrorDurationThreshold.TotalMilliseconds)
                {
                    AlertStateFlag = true;

                }

            }
            if ((ErrorCountThreshold > 0) && (ErrorCountSinceLastEmail >= ErrorCountThreshold))
            {
                AlertStateFlag = true;

            }

            if (AlertStateFlag != PushFlagWasSetLastCheck)
                bRet = true;

            PushFlagWasSetLastCheck = AlertStateFlag;

            return bRet;

        }
    }

    public class PeldeRoErrorCore
    {

        [XmlElement("all_sign_errors")]
        public List<ErrorTracker> AllSignErrors { get; set; }


        [XmlElement("output_active")]
        public bool OutputActive { get; set; }

        public PeldeRoErrorCore()
        {
            AllSignErrors = new List<ErrorTracker>();

        }
    }

    public class PeldeRoErrorManager
    {
        public MemoryStream CurrentMemoryStream { get; set; }

        public PeldeRoErrorCore Core { get; private set; }

        System.Xml.Serialization.XmlDeserializationEvents xEvents;

        public PeldeRoErrorManager()
        {
            CurrentMemoryStream = null;
            Core = new PeldeRoErrorCore();

            xEvents = new System.Xml.Serialization.XmlDeserializationEvents();

            xEvents.OnUnknownAttribute += xUnkownAttribute;


        }
        private void xUnkownAttribute(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any failure leaves the existing Core in place; closing the reader also closes the stream
        /// passed in.
        /// </summary>
        public void Load(MemoryStream ms)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer xSerial =
                    new System.Xml.Serialization.XmlSerializer(typeof(PeldeRoErrorCore));


                StreamReader sr = null;
                PeldeRoErrorCore wdReader = null;

                if (ms != null)
                {

                    try
                    {
                        sr = new StreamReader(ms);
                        wdReader = (PeldeRoErrorCore)xSerial.Deserialize(sr);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {

                        if (sr != null)
                            sr.Close();
                    }
                }

                if (wdReader != null)
                {
                    // The whole tracker list is replaced, and the new trackers are not registered
                    // for events here.
                    Core = wdReader;
                }
            }
            catch (Exception)
            {
            }



        }

        public void Load(TCPPacket tcp)
        {
            if (tcp != null)
            {
                // Only packet type 9509 carrying GET_SIGN_ERRORS_ACK holds an error list. Every other
                // packet is ignored.
                if ((int)tcp.PacketType == 9509)
                {
                    PeldeRoConsoleCommands Command = (PeldeRoConsoleCommands)tcp.Command;

                    if (Command == PeldeRoConsoleCommands.GET_SIGN_ERRORS_ACK)
                    {
                        byte[] data = tcp.Data;
                        if (data != null)
                        {
                            MemoryStream ms = new MemoryStream(data);
                            Load(ms);
                        }



                    }

                }
            }
        }





        /// <summary>
        /// Serializes into a new stream and rewinds it to position 0 so a reader starts at the XML.
        /// Unlike Load, serialization errors are not caught here.
        /// </summary>
        public void Save()
        {

            MemoryStream ms = new MemoryStream();

            System.Xml.Serialization.XmlSerializer xSerial =
                new System.Xml.Serialization.XmlSerializer(typeof(PeldeRoErrorCore)); ;

            xSerial.Serialize(ms, Core);

            ms.Position = 0;



            CurrentMemoryStream = ms;


        }
    }
}
