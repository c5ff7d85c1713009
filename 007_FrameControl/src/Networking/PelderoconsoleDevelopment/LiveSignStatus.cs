/*
 * Models a sign's live status as an XML tree: a core holds faces, each face holds controllers, and
 * each controller carries readings such as dimmer, temperature and cable state. LiveSignStatus
 * fills Core by deserializing the XML in a cmdGetCurrentLiveStatusData packet, and it can
 * serialize Core back to a rewound MemoryStream. Equality runs down the tree. Cores and faces
 * compare their lists by count and then pairwise by index through the overloaded != operators, and
 * controllers match on IP address and feedback flag alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Communications.TCPCommunications;
using Communications.CommandSet;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class LiveSignStatusController
    {
        /// <summary>
        /// A public field rather than a property; XmlSerializer writes public fields too, so it
        /// still appears as the dimmer element.
        /// </summary>
        [XmlElement("dimmer")]
        public int Dimmer;

        [XmlElement("temperature")]
        public double Temperature { get; set; }

        [XmlElement("cablestatus")]
        public byte CableStatus { get; set; }

        [XmlElement("firmwareversion")]
        public string FirmwareVersion { get; set; }

        [XmlElement("controllerip")]
        public string ControllerIPAddress { get; set; }

        [XmlElement("feedbackcontroller")]
        public bool FeedbackController { get; set; }

        [XmlElement("responding")]
        public bool Responding { get; set; }

        [XmlElement("cabletesterror")]
        public bool CableTestError { get; set; }

        [XmlElement("powersupplywarning")]
        public bool PowerSupplyWarning { get; set; }

        [XmlElement("registersloaded")]
        public bool RegistersLoaded { get; set; }

        /// <summary>
        /// Two controllers are equal when ControllerIPAddress and FeedbackController match;
        /// readings such as Dimmer, Temperature or CableStatus are ignored, so the same controller
        /// with a new temperature still compares equal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            else 
            {
                LiveSignStatusController temp = o as LiveSignStatusController;
                if (temp == null)
                {
                    return false;
                }
                else if (temp.ControllerIPAddress != this.ControllerIPAddress)
                {
                    return false;
                }
                else if(temp.FeedbackController != this.FeedbackController)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Typed overload chosen by the operators below for a.Equals(b); it applies the same
        /// two-field rule as the object version.
        /// </summary>
        public bool Equals(LiveSignStatusController controller)
        {
            if (controller == null)
            {
                return false;
            }
            else
            {
                if (controller.ControllerIPAddress != this.ControllerIPAddress)
                {
                    return false;
                }
                else if (controller.FeedbackController != this.FeedbackController)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public static bool operator ==(LiveSignStatusController a, LiveSignStatusController b)
        {
            // The reference check comes first and covers both the same instance and two nulls, so
            // a null a is never dereferenced.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // Casting to object keeps these null tests from recursing into this operator.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Mirror of ==, so a != b is always the negation of a == b.
        /// </summary>
        public static bool operator !=(LiveSignStatusController a, LiveSignStatusController b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return false;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return true;
            }

            return !a.Equals(b);
        }


    }

    public class LiveSignStatusFace
    {
        [XmlElement("controllers")]
        public List<LiveSignStatusController> Controllers { get; set; }

        public LiveSignStatusFace()
        {
            // Initialized so a new face compares and serializes with an empty list instead of
            // null.
            this.Controllers = new List<LiveSignStatusController>();
        }

        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            else
            {
                LiveSignStatusFace tempFace = o as LiveSignStatusFace;
                if (tempFace == null)
                {
                    return false;
                }
                else if (tempFace.Controllers.Count != this.Controllers.Count)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < this.Controllers.Count; i++)
                    {
                        // Comparison is by position, so the same controllers in another order make
                        // the faces unequal; the operator treats null entries at the same index as
                        // equal.
                        if (tempFace.Controllers[i] != this.Controllers[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Same count-then-position rule as the object overload, reached from the == and !=
        /// operators.
        /// </summary>
        public bool Equals(LiveSignStatusFace face)
        {
            if (face == null)
            {
                return false;
            }
            else
            {
                if (face.Controllers.Count != this.Controllers.Count)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < this.Controllers.Count; i++)
                    {
                        if (face.Controllers[i] != this.Controllers[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        public static bool operator ==(LiveSignStatusFace a, LiveSignStatusFace b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(LiveSignStatusFace a, LiveSignStatusFace b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return false;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return true;
            }

            return !a.Equals(b);
        }

    }

    public class LiveSignStatusCore
    {
        [XmlElement("faces")]
        public List<LiveSignStatusFace> Faces { get; set; }

        public LiveSignStatusCore()
        {
            // Empty list by default, so Save on a fresh instance writes a core with no faces.
            this.Faces = new List<LiveSignStatusFace>();
        }

        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            else
            {
                LiveSignStatusCore tempCore = o as LiveSignStatusCore;
                if (tempCore == null)
                {
                    return false;
                }
                else if (tempCore.Faces.Count != this.Faces.Count)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < this.Faces.Count; i++)
                    {
                        // Each face is compared with its counterpart at the same index, so face
                        // order matters.
                        if (this.Faces[i] != tempCore.Faces[i] )
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        public bool Equals(LiveSignStatusCore core)
        {
            if (core == null)
            {
                return false;
            }
            else
            {
                if (core.Faces.Count != this.Faces.Count)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < this.Faces.Count; i++)
                    {
                        if (this.Faces[i] != core.Faces[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        public static bool operator ==(LiveSignStatusCore a, LiveSignStatusCore b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// As with faces, != mirrors ==, so both give opposite answers for null, same-instance and
        /// mismatched cores.
        /// </summary>
        public static bool operator !=(LiveSignStatusCore a, LiveSignStatusCore b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return false;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return true;
            }

            return !a.Equals(b);
        }
    }

    /// <summary>
    /// Wraps the tree with XML load and save; Core is replaced whole on each successful Load, so
    /// references held to an old Core do not see new data.
    /// </summary>
    public class LiveSignStatus
    {
        /// <summary>
        /// Set by Save; each Save replaces it with a new stream, and nothing here disposes the
        /// previous one.
        /// </summary>
        public MemoryStream CurrentMemoryStream { get; set; }

        public LiveSignStatusCore Core { get; private set; }

        public LiveSignStatus()
        {
            this.Core = new LiveSignStatusCore();
        }

        public void Save()
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(LiveSignStatusCore));
            serializer.Serialize(ms, this.Core);
            // Serialization leaves the position at the end, so it is reset to 0 for readers of
            // CurrentMemoryStream.
            ms.Position = 0;
            this.CurrentMemoryStream = ms;
        }

        /// <summary>
        /// Ignores null packets, other packet types, other commands and packets with no data,
        /// leaving Core unchanged.
        /// </summary>
        public void Load(TCPPacket tcp)
        {
            if (tcp != null)
            {
                if (tcp.PacketType == PacketID.PeldeRoConsole)
                {
                    PeldeRoConsoleCommands cmd = (PeldeRoConsoleCommands)tcp.Command;
                    if (cmd == PeldeRoConsoleCommands.cmdGetCurrentLiveStatusData)
                    {
                        byte[] data = tcp.Data;
                        if (data != null)
                        {
                            // The packet's data is wrapped without copying and parsed as XML text.
                            MemoryStream ms = new MemoryStream(data);
                            this.Load(ms);
                        }
                    }
                }
            }
        }

        private void Load(MemoryStream ms)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LiveSignStatusCore));
            TextReader reader = null;
            LiveSignStatusCore tempCore = null;

            if (ms != null)
            {
                try
                {
                    reader = new StreamReader(ms);
                    // An exception from malformed XML is not caught here; the finally block closes
                    // the reader, and with it the stream, before the exception propagates.
                    tempCore = (LiveSignStatusCore)serializer.Deserialize(reader);
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }

                // Core is replaced only after a successful parse, so a failed load keeps the
                // previous state.
                if (tempCore != null)
                {
                    this.Core = tempCore;
                }
            }
        }
    
    }
}
