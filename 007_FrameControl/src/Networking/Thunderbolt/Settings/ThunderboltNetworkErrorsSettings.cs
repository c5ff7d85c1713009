/*
 * Holds count thresholds and decay times for four kinds of network error: idle, jabber, receive
 * and port re-initialisation. Both constructors start from the same defaults, and the reading
 * constructor then overwrites only the values whose tags appear before /network_error_settings, so
 * a missing tag keeps its default. Decay times are kept as TimeSpan but travel as minutes in the
 * tag stream. Save writes them back under the names the reader accepts, inside a
 * network_error_settings root. Unknown tags are skipped without logging, and no read error is
 * reported to the caller.
 */
using System;
using System.Linq;

using FileInterface;
using DataEnum;

namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltNetworkErrorsSettings
    {
        public TimeSpan Idle_Error_Decay;
        public TimeSpan Jabber_Error_Decay;
        public TimeSpan RX_Error_Decay;
        public TimeSpan Port_ReInit_Decay;

        public int Idle_Error_Threshold;
        public int Jabber_Error_Threshold;
        public int RX_Error_Threshold;
        public int Port_ReInit_Threshold;

        /// <summary>
        /// Initializes a new instance of the ThunderboltNetworkErrorsSettings class with default values.
        /// </summary>
        public ThunderboltNetworkErrorsSettings()
        {
            // Defaults: idle errors decay after 10 minutes with a threshold of 20, and jabber,
            // receive and re-init errors decay after 60 minutes with thresholds of 5, 3 and 2.
            Idle_Error_Decay = TimeSpan.FromMinutes(10);
            Jabber_Error_Decay = TimeSpan.FromMinutes(60);
            RX_Error_Decay = TimeSpan.FromMinutes(60);
            Port_ReInit_Decay = TimeSpan.FromMinutes(60);
            Idle_Error_Threshold = 20;
            Jabber_Error_Threshold = 5;
            RX_Error_Threshold = 3;
            Port_ReInit_Threshold = 2;
        }

        /// <summary>
        /// Initializes a new instance of the ThunderboltNetworkErrorsSettings class from the specified reader.
        /// </summary>
        /// <param name="Reader">The tag reader to read the settings from.</param>
        public ThunderboltNetworkErrorsSettings(TagReaderDataTypes Reader)
        {
            // These are the same defaults as the parameterless constructor, so any tag missing
            // from the stream leaves its value here.
            Idle_Error_Decay = TimeSpan.FromMinutes(10);
            Jabber_Error_Decay = TimeSpan.FromMinutes(60);
            RX_Error_Decay = TimeSpan.FromMinutes(60);
            Port_ReInit_Decay = TimeSpan.FromMinutes(60);
            Idle_Error_Threshold = 20;
            Jabber_Error_Threshold = 5;
            RX_Error_Threshold = 3;
            Port_ReInit_Threshold = 2;

            // Get the data...
            bool bEndFound = false;
            while (bEndFound == false)
            {
                // When ReadNextTag returns false, the loop still inspects Results once in this
                // pass before it stops.
                bEndFound = !Reader.ReadNextTag();
                TagResults res = Reader.Results;
                // An invalid result ends reading quietly, keeping the values read so far and the
                // defaults for the rest.
                if (res.ResultValid)
                {
                    // The closing tag is consumed here, so a caller sharing the reader resumes at
                    // the tag after it.
                    if (res.Tag.Equals("/network_error_settings")) 
                        bEndFound = true;
                    else if (res.Tag.Equals("idle_error_decay_minutes")) 
                        Idle_Error_Decay = TimeSpan.FromMinutes(res.IntResult);
                    else if (res.Tag.Equals("jabber_error_decay_minutes")) 
                        Jabber_Error_Decay = TimeSpan.FromMinutes(res.IntResult);
                    else if (res.Tag.Equals("rx_error_decay_minutes")) 
                        RX_Error_Decay = TimeSpan.FromMinutes(res.IntResult);
                    else if (res.Tag.Equals("port_reinit_decay_minutes")) 
                        Port_ReInit_Decay = TimeSpan.FromMinutes(res.IntResult);
                    else if (res.Tag.Equals("idle_error_threshold")) 
                        Idle_Error_Threshold = res.IntResult;
                    else if (res.Tag.Equals("jabber_error_threshold"))
                        Jabber_Error_Threshold = res.IntResult;
                    else if (res.Tag.Equals("rx_error_threshold"))
                        RX_Error_Threshold = res.IntResult;
                    else if (res.Tag.Equals("port_reinit_threshold"))
                        Port_ReInit_Threshold = res.IntResult;
                }
                else // Results not valid... weird.
                    bEndFound = true;
            }
        }


        /// <summary>
        /// Saves the settings using the specified tag reader.
        /// </summary>
        /// <param name="trReader">The tag reader to save the settings with.</param>
        public void Save(TagReader trReader)
        {
            // The opening root is written first and closed last, and its name must match the
            // closing tag the reader looks for.
            trReader.SaveTagRoot("network_error_settings", true);

            // Thresholds are written before decay times. The reader matches by tag name, so this
            // order does not have to follow its branches.
            trReader.SaveTag("idle_error_threshold", Idle_Error_Threshold.ToString());
            trReader.SaveTag("jabber_error_threshold", Jabber_Error_Threshold.ToString());
            trReader.SaveTag("rx_error_threshold", RX_Error_Threshold.ToString());
            trReader.SaveTag("port_reinit_threshold", Port_ReInit_Threshold.ToString());

            // TotalMinutes is a double, so a whole-minute span such as 60 minutes is written as
            // "60", the form the reader turns back into minutes through IntResult.
            trReader.SaveTag("idle_error_decay_minutes", Idle_Error_Decay.TotalMinutes.ToString());
            trReader.SaveTag("jabber_error_decay_minutes", Jabber_Error_Decay.TotalMinutes.ToString());
            trReader.SaveTag("rx_error_decay_minutes", RX_Error_Decay.TotalMinutes.ToString());
            trReader.SaveTag("port_reinit_decay_minutes", Port_ReInit_Decay.TotalMinutes.ToString());

            trReader.SaveTagRoot("network_error_settings", false);
        }
    }
}
