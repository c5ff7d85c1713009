/*
 * Encodes and decodes CPS-100 payloads and runs three request/response exchanges with the device.
 * CPS100NetworkSettings and OutletNames each parse a REPLY_RX packet whose fields start 14 bytes
 * into the payload, and serialize back to the layout sent in a setter command: 64 bytes for
 * network settings and 96 for outlet tables. CPS100Serial builds the 8-byte serial-number payload.
 * The three CommandHelper subclasses share one pattern: a request is raised through
 * PacketReadyToSend with a 30-second one-shot timeout armed, StartCommand blocks on a
 * ManualResetEvent, and ClientResponse advances the exchange on each reply until Done sets the
 * event. Each helper disposes its timer on final completion, so an instance serves one command
 * run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Communications;
using TCPCommunications = Communications.TCPCommunications;
using CommandSet = Communications.CommandSet;
using System.Net;
using System.Data;

namespace FrameControl.Networking.CPS100Development
{
    /// <summary>
    /// Holds the network settings for a CPS-100
    /// NOTE: to save network changes, send this class's PacketData command to the CPS.
    /// </summary>
    public class CPS100NetworkSettings
    {
        #region Members

        /// <summary>
        /// Each address is treated as IPv4: PacketData sends only the first four bytes of each, and
        /// the parsing constructor builds each from four bytes.
        /// </summary>
        private System.Net.IPAddress _CurrentAddress;
        private System.Net.IPAddress _DefaultAddress;
        private System.Net.IPAddress _SubnetMask;
        private System.Net.IPAddress _DefaultSubnetMask;
        private System.Net.IPAddress _Gateway;
        private System.Net.IPAddress _PrimaryDNS;
        private System.Net.IPAddress _SecDNS;
        /// <summary>
        /// Filled only by the parsing constructor; PacketData leaves its six-byte slot zero.
        /// </summary>
        private byte[] _MacAddress;
        private int _TCPPort;
        private bool _DHCPEnabled;
        private string _NetBiosName;
        private int _SerialNumber;

        #endregion

        #region Properties

        public System.Net.IPAddress CurrentAddress
        {
            get { return _CurrentAddress; }
            set { _CurrentAddress = value; }
        }

        public System.Net.IPAddress DefaultAddress
        {
            get { return _DefaultAddress; }
            set { _DefaultAddress = value; }
        }

        public System.Net.IPAddress SubnetMask
        {
            get { return _SubnetMask; }
            set { _SubnetMask = value; }
        }

        public System.Net.IPAddress DefaultSubnetMask
        {
            get { return _DefaultSubnetMask; }
            set { _DefaultSubnetMask = value; }
        }   

        public System.Net.IPAddress Gateway
        {
            get { return _Gateway; }
            set { _Gateway = value; }
        }

        public System.Net.IPAddress PrimaryDNS
        {
            get { return _PrimaryDNS; }
            set { _PrimaryDNS = value; }
        }

        public System.Net.IPAddress SecDNS
        {
            get { return _SecDNS; }
            set { _SecDNS = value; }
        }

        public byte[] MacAddress
        {
            get { return _MacAddress; }
            set { _MacAddress = value; }
        }

        /// <summary>
        /// Only two bytes of the port are exchanged with the device, written and read in the same
        /// Byte1, Byte0 order.
        /// </summary>
        public int TCPPort
        {
            get { return _TCPPort; }
            set { _TCPPort = value; }
        }

        public bool DHCPEnabled
        {
            get { return _DHCPEnabled; }
            set { _DHCPEnabled = value; }
        }

        public string NetBiosName
        {
            get { return _NetBiosName; }
            set { _NetBiosName = value; }
        }

        /// <summary>
        /// Like TCPPort, only two bytes are carried in the packet, at the very end of the layout.
        /// </summary>
        public int SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; }
        }

        /// <summary>
        /// Gets the PacketData
        /// This is the payload set to the CPS-100
        /// </summary>
        public byte[] PacketData
        {
            // Builds the 64-byte setter layout: seven addresses at 0-27, zeros at 28-37, port at
            // 38-39, zeros at 40-42, DHCP flag at 43, name at 44-58, zeros at 59-61 and serial at
            // 62-63. This leaves i at exactly 64. The parsing constructor reads the same fields 14
            // bytes further along.
            get
            {
                byte[] Result = new byte[64];
                int i = 0;

                #region IP addresses

                   Result[i++] = _CurrentAddress.GetAddressBytes()[0];
                    Result[i++] = _CurrentAddress.GetAddressBytes()[1];
                    Result[i++] = _CurrentAddress.GetAddressBytes()[2];
                    Result[i++] = _CurrentAddress.GetAddressBytes()[3];

                    Result[i++] = _DefaultAddress.GetAddressBytes()[0];
                    Result[i++] = _DefaultAddress.GetAddressBytes()[1];
                    Result[i++] = _DefaultAddress.GetAddressBytes()[2];
                    Result[i++] = _DefaultAddress.GetAddressBytes()[3];

                    Result[i++] = _SubnetMask.GetAddressBytes()[0];
                    Result[i++] = _SubnetMask.GetAddressBytes()[1];
                    Result[i++] = _SubnetMask.GetAddressBytes()[2];
                    Result[i++] = _SubnetMask.GetAddressBytes()[3];

                    Result[i++] = _DefaultSubnetMask.GetAddressBytes()[0];
                    Result[i++] = _DefaultSubnetMask.GetAddressBytes()[1];
                    Result[i++] = _DefaultSubnetMask.GetAddressBytes()[2];
                    Result[i++] = _DefaultSubnetMask.GetAddressBytes()[3];

                    Result[i++] = _Gateway.GetAddressBytes()[0];
                    Result[i++] = _Gateway.GetAddressBytes()[1];
                    Result[i++] = _Gateway.GetAddressBytes()[2];
                    Result[i++] = _Gateway.GetAddressBytes()[3];

                    Result[i++] = _PrimaryDNS.GetAddressBytes()[0];
                    Result[i++] = _PrimaryDNS.GetAddressBytes()[1];
                    Result[i++] = _PrimaryDNS.GetAddressBytes()[2];
                    Result[i++] = _PrimaryDNS.GetAddressBytes()[3];

                    Result[i++] = _SecDNS.GetAddressBytes()[0];
                    Result[i++] = _SecDNS.GetAddressBytes()[1];
                    Result[i++] = _SecDNS.GetAddressBytes()[2];
                    Result[i++] = _SecDNS.GetAddressBytes()[3];

                #endregion

                #region MAC Address

                    // Result starts all zero, so every skipped byte is sent as 0.
                    i = i + 2; //2 bytes are being ignored

                    i = i + 6; //The mac address is read only, so just skip it

                    i = i + 2; //2 bytes are being ignored

                #endregion

                #region TCP Port
                    // Byte1 goes first and Byte0 second, the same order the parsing constructor
                    // reads back from payload offsets 52 and 53. Only these two bytes of the value
                    // are sent.
                    CommandSet.IntBytes iTemp = new CommandSet.IntBytes(_TCPPort);
                    Result[i++] = iTemp.Byte1;
                    Result[i++] = iTemp.Byte0;
                #endregion

                i = i + 3; //3 bytes are being ignored

                #region DHCP
                    // Written as exactly 1 or 0 at offset 43; the parser accepts any nonzero byte
                    // as enabled.
                    if (_DHCPEnabled)
                        Result[i++] = 1;
                    else
                        Result[i++] = 0;
                #endregion

                #region NetBios Name

                    // Forces the name to exactly 15 characters, space padded or cut, and stores
                    // that back in _NetBiosName, so reading PacketData changes the NetBiosName
                    // property. For example, "CPS" becomes "CPS" followed by 12 spaces.
                    // NetBiosName must be set beforehand.
                    if (_NetBiosName.Length < 15)
                        _NetBiosName = _NetBiosName.PadRight(15);
                    else if (_NetBiosName.Length > 15)
                        _NetBiosName = _NetBiosName.Substring(0,15);

                    System.Text.ASCIIEncoding aEncoding = new System.Text.ASCIIEncoding();
                    byte[] TextByteArray = new byte[15];

                    try
                    {
                        // ASCII gives one byte per character, so the 15-character string fills
                        // exactly the 15 bytes copied below; the fallback text is also 15
                        // characters for the same reason.
                        TextByteArray = aEncoding.GetBytes(_NetBiosName);
                    }
                    catch (Exception)
                    {
                        TextByteArray = aEncoding.GetBytes("Name Error     ");
                    }
                    
                    Array.Copy(TextByteArray, 0, Result, i, 15);
                    i = i + 16; //15 byte name plus 1 null byte

                #endregion

                i = i + 2; //2 bytes are being ignored

                #region Serial Number
                // Same two-byte order as the port, landing at offsets 62 and 63, the last two of
                // the 64.
                iTemp = new CommandSet.IntBytes(_SerialNumber);
                Result[i++] = iTemp.Byte1;
                Result[i++] = iTemp.Byte0;
                #endregion
                
                return Result;
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Leaves every address and the name null, so all seven addresses and NetBiosName must be
        /// assigned before PacketData is read.
        /// </summary>
        public CPS100NetworkSettings()
        {

        }

        /// <summary>
        /// Responsible for parsing a CPS-100 network packet
        /// </summary>
        /// <param name="tcp"></param>
        public CPS100NetworkSettings(TCPCommunications.TCPPacket tcp)
        {
            // A packet that is null, not REPLY_RX, not a network settings response, or shorter
            // than 78 bytes is ignored. Every field then keeps its default: null addresses, MAC
            // and name, zero port and serial, DHCP off.
            if (tcp != null)
            {
                if (tcp.PacketType == CommandSet.PacketID.REPLY_RX)
                {
                    if (tcp.Command == (int)CommandSet.CPS100.GETTER_NETWORK_SETTINGS_RESPONSE)
                    {
                        //This is what we came to do
                        byte[] Payload = tcp.Payload;

                        if (Payload != null)
                            if (Payload.Length >= 78)
                            {
                                // The seven addresses are consecutive four-byte blocks at 14, 18,
                                // 22, 26, 30, 34 and 38.
                                byte[] bIP = new byte[4];
                                Array.Copy(Payload, 14, bIP, 0, 4);
                                _CurrentAddress = new System.Net.IPAddress(bIP);

                                Array.Copy(Payload, 18, bIP, 0, 4);
                                _DefaultAddress = new System.Net.IPAddress(bIP);

                                Array.Copy(Payload, 22, bIP, 0, 4);
                                _SubnetMask = new System.Net.IPAddress(bIP);

                                Array.Copy(Payload, 26, bIP, 0, 4);
                                _DefaultSubnetMask = new System.Net.IPAddress(bIP);

                                Array.Copy(Payload, 30, bIP, 0, 4);
                                _Gateway = new System.Net.IPAddress(bIP);

                                Array.Copy(Payload, 34, bIP, 0, 4);
                                _PrimaryDNS = new System.Net.IPAddress(bIP);

                                Array.Copy(Payload, 38, bIP, 0, 4);
                                _SecDNS = new System.Net.IPAddress(bIP);

                                _MacAddress = new byte[6];
                                // The MAC at 44-49 matches the six bytes PacketData skips at
                                // 30-35; bytes 42-43 and 50-51 are not read.
                                Array.Copy(Payload, 44, _MacAddress, 0, 6);

                                CommandSet.IntBytes iTemp = new CommandSet.IntBytes();
                                // Byte1 comes from the lower offset and Byte0 from the next,
                                // mirroring how PacketData writes the port.
                                iTemp.Byte1 = Payload[52];
                                iTemp.Byte0 = Payload[53];
                                _TCPPort = iTemp.Integer;


                                // Any nonzero byte counts as enabled, e.g. 0x01 or 0xFF.
                                if (Payload[57] > 0)
                                    _DHCPEnabled = true;
                                else
                                    _DHCPEnabled = false;


                                byte[] Temp = new byte[15];
                                // Only the 15 name bytes at 58-72 are decoded; 73, the terminator
                                // slot, and 74-75 are skipped.
                                Array.Copy(Payload, 58, Temp, 0, 15);
                                try
                                {
                                    _NetBiosName = System.Text.Encoding.ASCII.GetString(Temp);
                                    // Trim removes the space padding PacketData adds, so a name
                                    // written as "CPS" plus 12 spaces reads back as "CPS".
                                    _NetBiosName = _NetBiosName.Trim();
                                }
                                catch (Exception)
                                {
                                    // The fallback keeps NetBiosName non-null when decoding
                                    // throws.
                                    _NetBiosName = "Name Error";
                                }

                                iTemp = new CommandSet.IntBytes();
                                iTemp.Byte1 = Payload[76];
                                iTemp.Byte0 = Payload[77];
                                _SerialNumber = iTemp.Integer;
                            }
                    }
                }



            }
        }

        #endregion
    }


    /// <summary>
    /// Helper class to set the serial number of a CPS
    /// </summary>
    public class CPS100Serial
    {
        #region Members

        int _SerialNumber;

        #endregion

        #region Properties

        public int SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; }
        }

        public byte[] Payload
        {
            // Builds the 8-byte SETTER_SERIAL_NUMBER payload with the serial's two bytes, Byte1
            // then Byte0, written twice: at 2-3 and again at 6-7. Bytes 0, 1, 4 and 5 stay zero,
            // and a new array is built on each read.
            get
            {
                byte[] Payload = new byte[8];
                CommandSet.IntBytes iTemp = new CommandSet.IntBytes(_SerialNumber);
                Payload[2] = iTemp.Byte1;
                Payload[3] = iTemp.Byte0;
                Payload[6] = iTemp.Byte1;
                Payload[7] = iTemp.Byte0;

                return Payload;
            }
        }

        #endregion

        #region Ctor

        public CPS100Serial()
        {
        }

        #endregion
           
    }


    /// <summary>
    /// Holds six 16-byte outlet tables, A to F, where each byte is an OutletDevices code. The
    /// parsing constructor fills them from a reply, SetOutletDecices replaces one, and
    /// RawOutletData concatenates them for sending.
    /// </summary>
    public class OutletNames
    {
        #region Members

        byte[] OutletA;
        byte[] OutletB;
        byte[] OutletC;
        byte[] OutletD;
        byte[] OutletE;
        byte[] OutletF;

        #endregion

        #region Propertioes

        /// <summary>
        /// Decodes all six tables afresh on each read and returns them in A-F order, so index 0 is
        /// outlet A.
        /// </summary>
        public List<OutletDevices[]> AllOutlets
        {
            get
            {
                List<OutletDevices[]> Temp = new List<OutletDevices[]>();

                Temp.Add(Outlet_A_Devices);
                Temp.Add(Outlet_B_Devices);
                Temp.Add(Outlet_C_Devices);
                Temp.Add(Outlet_D_Devices);
                Temp.Add(Outlet_E_Devices);
                Temp.Add(Outlet_F_Devices);

                return Temp;
            }
        }

        /// <summary>
        /// Each outlet property decodes its table through GetOutletDevices and returns a new array,
        /// so editing the result does not change the stored bytes.
        /// </summary>
        public OutletDevices[] Outlet_A_Devices
        {
            get
            {
                return GetOutletDevices(OutletA);
            }
        }

        public OutletDevices[] Outlet_B_Devices
        {
            get
            {
                return GetOutletDevices(OutletB);
            }
        }

        public OutletDevices[] Outlet_C_Devices
        {
            get
            {
                return GetOutletDevices(OutletC);
            }
        }

        public OutletDevices[] Outlet_D_Devices
        {
            get
            {
                return GetOutletDevices(OutletD);
            }
        }

        public OutletDevices[] Outlet_E_Devices
        {
            get
            {
                return GetOutletDevices(OutletE);
            }
        }

        public OutletDevices[] Outlet_F_Devices
        {
            get
            {
                return GetOutletDevices(OutletF);
            }
        }

        

        public byte[] RawOutletData
        {
            // Concatenates the six tables into 96 bytes, A at 0-15 through F at 80-95, as the
            // payload for SETTER_OUTLET_NAMES. The reply layout read by the parsing constructor is
            // this same layout shifted 14 bytes.
            get
            {
                byte[] Temp = new byte[16 * 6];
                int i = 0;

                Array.Copy(OutletA, 0, Temp, i, 16);
                i = i + 16;

                Array.Copy(OutletB, 0, Temp, i, 16);
                i = i + 16;

                Array.Copy(OutletC, 0, Temp, i, 16);
                i = i + 16;

                Array.Copy(OutletD, 0, Temp, i, 16);
                i = i + 16;

                Array.Copy(OutletE, 0, Temp, i, 16);
                i = i + 16;

                Array.Copy(OutletF, 0, Temp, i, 16);

                return Temp;
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Starts all six tables as 16 zero bytes, so RawOutletData always has a full 16-byte block
        /// per outlet to copy.
        /// </summary>
        public OutletNames()
        {
            OutletA = new byte[16];
            OutletB = new byte[16];
            OutletC = new byte[16];
            OutletD = new byte[16];
            OutletE = new byte[16];
            OutletF = new byte[16];
        }

        public OutletNames(TCPCommunications.TCPPacket tcp)
        {
            // The tables are allocated before the packet checks, so a packet that fails any check
            // still yields six zero tables rather than null ones.
            OutletA = new byte[16];
            OutletB = new byte[16];
            OutletC = new byte[16];
            OutletD = new byte[16];
            OutletE = new byte[16];
            OutletF = new byte[16];

            if (tcp != null)
            {
                if (tcp.PacketType == CommandSet.PacketID.REPLY_RX)
                    if (tcp.Command == 39)
                    {
                        //This is what we came to do
                        byte[] Payload = tcp.Payload;

                        if (Payload != null)
                            if (Payload.Length >= 109)
                            {

                                // Six consecutive 16-byte blocks: A at 14, B at 30, C at 46, D at
                                // 62, E at 78 and F at 94. OutletA.Length is 16, like every table
                                // here.
                                Array.Copy(Payload, 14, OutletA, 0, OutletA.Length);
                                Array.Copy(Payload, 30, OutletB, 0, OutletA.Length);
                                Array.Copy(Payload, 46, OutletC, 0, OutletA.Length);
                                Array.Copy(Payload, 62, OutletD, 0, OutletA.Length);
                                Array.Copy(Payload, 78, OutletE, 0, OutletA.Length);
                                Array.Copy(Payload, 94, OutletF, 0, OutletA.Length);
                            }
                    }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Keeps, in table order, each byte that is a defined OutletDevices member other than NONE,
        /// and drops the rest. For example, SBC_A followed by fifteen NONE or undefined bytes gives
        /// a one-element array. A table with nothing kept gives an empty array, never null.
        /// </summary>
        private OutletDevices[] GetOutletDevices(byte[] bOutlet)
        {
            List<OutletDevices> DeviceList = new List<OutletDevices>();

            OutletDevices[] Results;

            for (int i = 0; i < bOutlet.Length; i++)
            {
                OutletDevices Temp = (OutletDevices)bOutlet[i];

                if (Temp != OutletDevices.NONE)
                    if (Enum.IsDefined(typeof(OutletDevices), Temp))
                    {
                        DeviceList.Add(Temp);
                    }
            }

            Results = null;

            Results = new OutletDevices[DeviceList.Count];

            for (int i = 0; i < DeviceList.Count; i++)
                Results[i] = DeviceList[i];

            return Results;
        }

        /// <summary>
        /// Copies devices into a fresh 16-byte table, leaving unused slots as 0, and replaces the
        /// chosen outlet's table. devices must hold at most 16 entries, and an OID matching none of
        /// A-F changes nothing.
        /// </summary>
        public void SetOutletDecices(OutletDevices[] devices, OutletID OID)
        {
            byte[] Temp = new byte[16];
            for (int i = 0; i < devices.Length; i++)
                Temp[i] = (byte)devices[i];

            if (OID == OutletID.OutletA)
                OutletA = Temp;
            else if (OID == OutletID.OutletB)
                OutletB = Temp;
            else if (OID == OutletID.OutletC)
                OutletC = Temp;
            else if (OID == OutletID.OutletD)
                OutletD = Temp;
            else if (OID == OutletID.OutletE)
                OutletE = Temp;
            else if (OID == OutletID.OutletF)
                OutletF = Temp;

        }

        #endregion
    }

    #region Command helpers

    /// <summary>
    /// Switches the device to ActiveOutlet and blocks the caller until the switch response arrives
    /// or 30 seconds pass with no reply; ErrorOnSwitch holds the outcome.
    /// </summary>
    public class OutletSwitchingHelper : PelderoconsoleDevelopment.CommandHelper
    {
        #region Members
        
        System.Threading.ManualResetEvent mreLocal;            

        /// <summary>
        /// Must be set before StartCommand; its byte value is sent as the command payload.
        /// </summary>
        public OutletID ActiveOutlet;
        public bool ErrorOnSwitch;

        #endregion

        #region Ctor

        public OutletSwitchingHelper()
        {
            ErrorOnSwitch = false;
            ActiveOutlet = OutletID.None;

            mreLocal = new System.Threading.ManualResetEvent(false);
            mreLocal.Reset();

            // Created unarmed; StartCommand arms it and Done disposes it, so the instance is good
            // for one command.
            tCommandTimeout = new System.Threading.Timer(NoResponseCallback);
        }

        #endregion

        #region Overrides

        public override void ClientResponse(TCPCommunications.TCPPacket tcp)
        {

            // Any packet, including unrelated ones and null, pushes the timeout 30 seconds further
            // out before the packet is examined.
            tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);

            if (tcp != null)
                if (tcp.PacketType == CommandSet.PacketID.REPLY_RX)
                {
                    if (tcp.Command == (int)CommandSet.CPS100.SETTER_SWITCH_OUTLET_RESPONSE)
                    {
                        ErrorOnSwitch = false;

                        Done();
                    }
                }
        }

        /// <summary>
        /// Runs on a thread-pool thread when 30 seconds pass without a call to ClientResponse; it
        /// records failure and releases StartCommand through Done.
        /// </summary>
        private void NoResponseCallback(object o)
        {
            ErrorOnSwitch = true;
            Done();
        }

        protected override void Done()
        {
            try
            {
                // Stops and disposes the timer, swallowing any exception such as the one a
                // disposed timer throws on Change. It then sets mreLocal to wake StartCommand and
                // lets the base class finish.
                tCommandTimeout.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                tCommandTimeout.Dispose();
            }
            catch (Exception)
            { 
            }

            mreLocal.Set();
            base.Done();
        }

        public override void StartCommand()
        {
            // A 4-byte payload with the outlet code in its last byte, e.g. bytes 0, 0, 0, n for
            // the outlet whose OutletID value is n.
            byte[] bPayload = new byte[4];
            bPayload[3] = (byte)ActiveOutlet;


            TCPCommunications.TCPPacket Temp
                = new TCPCommunications.TCPPacket(CommandSet.PacketID.SEND_TX,
                CommandSet.CPS100.SETTER_SWITCH_OUTLET,
                bPayload.Length,
                0,
                bPayload);

            // With no PacketReadyToSend subscriber nothing is sent, and the method returns at once
            // without calling Done, leaving ErrorOnSwitch unchanged.
            if (PacketReadyToSend != null)
            {
                // Arming before the send matters: a quickly handled reply can reach Done and
                // dispose the timer, after which a Change call here would throw.
                this.tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);
                PacketReadyToSend(Temp, new EventArgs());
                // Blocks the calling thread until Done sets mreLocal, from either the response or
                // the timeout callback.
                mreLocal.WaitOne();
            }
        }

        #endregion
    }

    /// <summary>
    /// Checks the flash device.  Looks for bad devices.
    /// Will try to correct the device
    /// </summary>
    public class CheckOutletDeviceHelper : PelderoconsoleDevelopment.CommandHelper
    {
        #region Members

        System.Threading.ManualResetEvent mreLocal;

        /// <summary>
        /// Stays false, its default, on success; it is set true together with ErrorText on timeout,
        /// missing sender or a failed check.
        /// </summary>
        public bool Error;

        #endregion

        #region Members

        /// <summary>
        /// True until the first outlet-names reply is taken as the original tables.
        /// VerifyOutletNames then marks the next outlet-names reply as the read-back check.
        /// </summary>
        private bool bGetOutletNames;
        private bool VerifyOutletNames;
        private OutletNames oNames;
        /// <summary>
        /// Milliseconds paused on the response thread before each follow-up command.
        /// </summary>
        private int SleepTime;
        public string ErrorText;

        #endregion

        #region Ctor

        public CheckOutletDeviceHelper()
        {
            SleepTime = 3500;
            ErrorText = "";
            bGetOutletNames = true;
            mreLocal = new System.Threading.ManualResetEvent(false);
            mreLocal.Reset();

            tCommandTimeout = new System.Threading.Timer(NoResponseCallback);
        }

        #endregion

        #region Overrides

        public override void ClientResponse(TCPCommunications.TCPPacket tcp)
        {
            // Any packet re-arms the 30-second timeout first; the 3500 ms pauses below fit inside
            // that window.
            tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);

            if (tcp != null)
                if (tcp.PacketType == CommandSet.PacketID.REPLY_RX)
                {
                    // Flow: the first outlet-names reply writes the modified tables, the setter
                    // reply triggers a second read, and the second outlet-names reply checks
                    // outlet A and finishes.
                    if (tcp.Command == (int)CommandSet.CPS100.GETTER_OUTLET_NAMES_RESPONSE)
                    {
                        OutletNames Temp = new OutletNames(tcp);

                        if (bGetOutletNames)
                        {
                            // The tables read first are kept so that SetOutletNames can send C to
                            // F back unchanged.
                            oNames = Temp;
                            VerifyOutletNames = true;
                            bGetOutletNames = false;
                            // Blocks this response thread for 3500 ms before sending the write.
                            System.Threading.Thread.Sleep(SleepTime);
                            SetOutletNames();
                        }
                        else if (VerifyOutletNames)
                        {
                            // Success means outlet A's first decoded device is SBC_A, which is
                            // what SetOutletNames wrote. An empty decode means outlet A came back
                            // with no recognised devices.
                            OutletDevices[] Check = Temp.Outlet_A_Devices;
                            if (Check.Length > 0)
                                if (Check[0] == OutletDevices.SBC_A)
                                    Error = false;
                                else
                                {
                                    Error = true;
                                    ErrorText = "===Flash error detected===";
                                }
                            else
                            {
                                Error = true;
                                ErrorText = "===Get Flash Names Error==="; 
                            }

                            Done();
                        }
                    }
                    else if (tcp.Command == (int)CommandSet.CPS100.SETTER_OUTLET_NAMES_RESPONSE)
                    {
                        // bGetOutletNames is already false here, so the reply to this second read
                        // goes to the verify branch.
                        System.Threading.Thread.Sleep(SleepTime);
                        GetOutletNames();
                    }
                }
        }

        private void SetOutletNames()
        {
            // Writes outlet A as SBC_A followed by fifteen default entries and outlet B as sixteen
            // default entries; default enum entries are stored as byte 0. C to F are kept as read,
            // and all 96 bytes go out with SETTER_OUTLET_NAMES.
            OutletDevices[] tempO = new OutletDevices[16];
            tempO[0] = OutletDevices.SBC_A;

            OutletDevices[] tempD = new OutletDevices[16];

            oNames.SetOutletDecices(tempO, OutletID.OutletA);
            oNames.SetOutletDecices(tempD, OutletID.OutletB);

            TCPCommunications.TCPPacket Temp
                = new TCPCommunications.TCPPacket(CommandSet.PacketID.SEND_TX,
                CommandSet.CPS100.SETTER_OUTLET_NAMES,
                oNames.RawOutletData.Length,
                0,
                oNames.RawOutletData);

            // With no sender the write is skipped, and the timeout re-armed in ClientResponse ends
            // the run as a timeout error.
            if (PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);
                PacketReadyToSend(Temp, new EventArgs());
            }
        }

        /// <summary>
        /// Fires after 30 seconds without a packet and ends the run with a timeout error.
        /// </summary>
        private void NoResponseCallback(object o)
        {
            Error = true;
            ErrorText = "Timed out waiting for a response";
            Done();
        }

        protected override void Done()
        {
            try
            {
                // Same shutdown as OutletSwitchingHelper: stop and dispose the timer, wake
                // StartCommand, then call base.Done.
                tCommandTimeout.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                tCommandTimeout.Dispose();
            }
            catch (Exception) { }
            mreLocal.Set();
            base.Done();
        }

        public override void StartCommand()
        {
            // Waits only if the first read was sent. Otherwise GetOutletNames has already set
            // Error and ErrorText, and the method returns without calling Done.
            if (GetOutletNames())
                mreLocal.WaitOne();
        }

        /// <summary>
        /// Returns whether a GETTER_OUTLET_NAMES request with an empty payload was handed to
        /// PacketReadyToSend, arming the 30-second timeout first.
        /// </summary>
        private bool GetOutletNames()
        {
            bool Check = false;
            TCPCommunications.TCPPacket Temp
                  = new TCPCommunications.TCPPacket(CommandSet.PacketID.SEND_TX,
                  CommandSet.CPS100.GETTER_OUTLET_NAMES,
                  0,
                  0,
                  null);

            if (PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);
                PacketReadyToSend(Temp, new EventArgs());
                Check = true;
            }
            else
            {
                Error = true;
                ErrorText = "Null Send handler";
            }

            return Check;
        }

        #endregion
    }


    /// <summary>
    /// Helper to set the serial number of a device
    /// </summary>
    public class SerialHelper : PelderoconsoleDevelopment.CommandHelper
    {
        #region Members

        System.Threading.ManualResetEvent mreLocal;

        public bool Error;
        /// <summary>
        /// Serial number read back from the device after the change; 0 until then.
        /// </summary>
        public int Serial;
        private int SerialToChangeTo;
        private int SleepTime;
        /// <summary>
        /// Raised, if set, between the pauses that follow the serial write, before the read-back
        /// request.
        /// </summary>
        public EventHandler RequestReconnect;

        /// <summary>
        /// Set by StartCommand before the write and cleared by the first Done, which then runs the
        /// reconnect and read-back instead of finishing.
        /// </summary>
        private bool DisconnectExpected;

        #endregion

        #region Ctor

        public SerialHelper(int NewSerial)
        {
            DisconnectExpected = false;
            SleepTime = 3500;
            SerialToChangeTo = NewSerial;

            mreLocal = new System.Threading.ManualResetEvent(false);
            mreLocal.Reset();

            Serial = 0;

            tCommandTimeout = new System.Threading.Timer(NoResponseCallback);
        }

        #endregion

        #region Overrides

        public override void ClientResponse(TCPCommunications.TCPPacket tcp)
        {
            tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);

            if (tcp != null)
                if (tcp.PacketType == CommandSet.PacketID.REPLY_RX)
                {
                    // The setter's own reply only re-arms the timeout above; completion comes from
                    // the network settings read-back or from a timeout.
                    if (tcp.Command == (int)CommandSet.CPS100.SETTER_SERIAL_NUMBER_RESPONSE)
                    {
                    }
                    else if (tcp.Command == (int)CommandSet.CPS100.GETTER_NETWORK_SETTINGS_RESPONSE)
                    {
                        ParseNetPacket(tcp);
                        Done();
                    }
                }
        }

        private void ParseNetPacket(TCPCommunications.TCPPacket tcp)
        {
            // The serial comes from offsets 76-77 of the reply. A reply CPS100NetworkSettings
            // cannot parse yields 0, which fails the comparison unless the requested serial was 0.
            CPS100NetworkSettings Temp = new CPS100NetworkSettings(tcp);
            Serial = Temp.SerialNumber;
            if (Serial != SerialToChangeTo)
            {
                Error = true;
                _ErrorMSG = "Serial number not saved";
            }
            else
                Error = false;
        }

        /// <summary>
        /// Asks for the network settings, whose reply carries the serial, and re-arms the 30-second
        /// timeout.
        /// </summary>
        private void RequestSerialNumber()
        {
            TCPCommunications.TCPPacket Temp
                = new TCPCommunications.TCPPacket(CommandSet.PacketID.SEND_TX,
                CommandSet.CPS100.GETTER_NETWORK_SETTINGS,
                0,
                0,
                null);

            if (PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);
                PacketReadyToSend(Temp, new EventArgs());
            }
        }

        /// <summary>
        /// Error and _ErrorMSG are set even on a firing while DisconnectExpected is true; a later
        /// read-back then resets Error through ParseNetPacket.
        /// </summary>
        private void NoResponseCallback(object o)
        {
            Error = true;
            _ErrorMSG = "Timed out waiting for a response";
            Done();
        }

        protected override void Done()
        {
            // Two-phase finish: the first call after StartCommand takes the else branch, and the
            // next call completes the command and wakes StartCommand.
            if (!DisconnectExpected)
            {
                try
                {
                    tCommandTimeout.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    tCommandTimeout.Dispose();
                }
                catch (Exception) { }
                mreLocal.Set();
                base.Done();
            }
            else
            {
                // Cleared first so that the next Done call, from the read-back reply or its
                // timeout, completes the command.
                DisconnectExpected = false;

                // Three pauses of 3500 ms, 10.5 s in all, come before RequestReconnect, then one
                // more, 14 s in total, before the read-back. All run on the thread that called
                // Done, such as the timer callback thread.
                System.Threading.Thread.Sleep(SleepTime);
                System.Threading.Thread.Sleep(SleepTime);
                System.Threading.Thread.Sleep(SleepTime);
                if (RequestReconnect != null)
                    RequestReconnect(this, new EventArgs());

                System.Threading.Thread.Sleep(SleepTime);
                // The timer is not disposed on this branch, so RequestSerialNumber can re-arm it
                // for the read-back.
                RequestSerialNumber();
            }
        }

        public override void StartCommand()
        {
            // Error starts true, so the run counts as failed unless ParseNetPacket sees the
            // requested serial.
            Error = true;
            CPS100Serial temp = new CPS100Serial();
            temp.SerialNumber = SerialToChangeTo;

            byte[] bTemp = temp.Payload;

            TCPCommunications.TCPPacket Temp
                = new TCPCommunications.TCPPacket(CommandSet.PacketID.SEND_TX,
                CommandSet.CPS100.SETTER_SERIAL_NUMBER,
                bTemp.Length,
                0,
                bTemp);

            // Set before the send so that even an immediate Done takes the reconnect path.
            DisconnectExpected = true;

            if (PacketReadyToSend != null)
            {
                this.tCommandTimeout.Change(30000, System.Threading.Timeout.Infinite);
                PacketReadyToSend(Temp, new EventArgs());
                // Returns only after the second-phase Done, that is after the write, the pauses
                // and the read-back or its timeout.
                mreLocal.WaitOne();
            }
        }

        #endregion
    }

    #endregion
}
