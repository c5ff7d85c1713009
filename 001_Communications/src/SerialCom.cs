using System;
using System.IO.Ports;
namespace Communications
{
    /// <summary>
    /// This class is used to make using a serial port very simple.
    /// </summary>
    public class SerialCom
    {
        /// <summary>
        /// All ports here use 8 data bits, no parity and one stop bit. Only the port name and baud
        /// rate vary.
        /// </summary>
        private SerialPort spMain;
        /// <summary>
        /// Tracks whether this object opened the port. BeginRead and Connect set it; EndRead,
        /// Disconnect and failed opens clear it. It is never read back from the port itself.
        /// </summary>
        private bool bConnected;
        private string sException;
        private string[] sAllPorts;

        /// <summary>
        /// This is the default constructor.
        /// </summary>
        public SerialCom()
        {
            int iBaud = 0;
            iBaud = 115200;

            // No port is created here, so Connect must be called before BeginRead, WriteBytes or
            // ReadByte.
            sException = "";
        }


        /// <summary>
        /// This is a general constructor
        /// </summary>
        /// <param name="sPort"></param>
        public SerialCom(string sPort)
        {
            sException = "";
            //Constructor for communications

            int iBaud = 0;
            iBaud = 115200;

            try
            {
                // Creating the SerialPort does not open it. The port stays closed until BeginRead
                // or Connect.
                spMain = new SerialPort(sPort, iBaud, Parity.None, 8, StopBits.One);
                bConnected = false;

            }
            catch (Exception)
            {
                bConnected = false;
            }
        }

        /// <summary>
        /// This is normally the constructor that should be called by any class wanting to be able to connect to a serial
        /// device.  It has 2 parameters: COM port and baud rate.  Both of these must be provided.  Errors are most likely
        /// caused by straight out setup issues with the device in question.  This could be the COM port, baud rate, or if
        /// it's a bluetooth device, one or more of a variety of different things.
        /// </summary>
        /// <param name="sCom">Serial/COM port to connect to.  This is always COM[x] in windows.  On Linux variants such
        /// as Ubuntu, Suse, posix, etc.  Any serial port is always /dev/ttyS* (* is a number).  Linux PCs and motherboards
        /// with only one serial port usually have the serial port set to /dev/ttyS0.  PCI cards usually are /dev/ttyS1
        /// and beyond.</param>
        /// <param name="iBaud">This is the BAUD rate for the device in question.  It must match the settings on your
        /// remote device exactly, or strange things could happen.  Setting this too fast is the same as setting a speed
        /// setting for something that is too slow.  There is no way it can actually make it work correctly.</param>
        public SerialCom(string sCom, int iBaud)
        {
            sException = "";
            try
            {
                spMain = new SerialPort(sCom, iBaud, Parity.None, 8, StopBits.One);
                // ReadByte sets 1000 ms before every read, which overrides this value.
                spMain.ReadTimeout = 500;
            }
            catch (Exception)
            {
                bConnected = false;
            }

        }

        /// <summary>
        /// This classes destructor.  This class destructor should be called explicitly instead of through the .NET Garbage
        /// collector.  This is in part due to it's limitations on when it will execute.
        /// </summary>
        public void Dispose()
        {
            // Only an open port is closed before it is disposed. Any failure is kept for
            // GetException instead of being thrown.
            try
            {
                if (spMain != null)
                {
                    if (spMain.IsOpen)
                    {
                        spMain.Close();
                    }
                    spMain.Dispose();
                }
            }
            catch (Exception e)
            { sException = e.Message; }
        }

        /// <summary>
        /// This command returns a string array of all the com ports this computer has.  Mulitport serial interface cards
        /// (Which have all 4 or more ports on a single card) Would be listed here.  So if COM1, COM2, and COM4 existed,
        /// Those three strings would be returned in the array.
        /// </summary>
        /// <returns>Returns a string array of com ports</returns>
        public string[] ReturnAllComPorts()
        {
            // This stays null if listing the ports throws, so callers must handle null as well as
            // an empty array.
            string[] sPorts = null;
            try
            {
                sPorts = SerialPort.GetPortNames();
            }
            catch
            { }
            return sPorts;
        }

        /// <summary>
        /// Returns if the class is already connected to a serial port...
        /// </summary>
        /// <returns></returns>
        public bool Connected()
        { return bConnected; }
        /// <summary>
        /// This function sends a series of bytes to the serial device.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public string WriteBytes(byte[] buffer)
        {
            string sWrite = "";
            bool bWritten = false;
            try
            {
                // Failures are not thrown. The caller gets "Complete" on success or the full
                // exception text, so success is checked by comparing with "Complete".
                spMain.Write(buffer, 0, buffer.Length);
                bWritten = true;
                sWrite = "Complete";
            }
            catch (Exception e)
            {
                bWritten = false;
                sWrite = e.ToString();
            }
            return sWrite;
        }
        /// <summary>
        /// This function begins to open a COM port, and actually connect to the device.
        /// </summary>
        /// <returns></returns>
        public bool BeginRead()
        {
            // An already open connection is kept, so repeated calls return true without reopening.
            if (!bConnected)
            {
                try
                {
                    spMain.Open();
                    bConnected = true;
                }
                catch (Exception)
                {
                    bConnected = false;
                }
            }
            return bConnected;
        }

        /// <summary>
        /// this command closes the Com port and breaks the connection to the device.
        /// </summary>
        public void EndRead()
        {
            if (bConnected)
            {
                try
                {
                    spMain.Close();
                }
                catch (Exception)
                { }
                // This is cleared even if Close throws, so a later BeginRead will try to open
                // again.
                bConnected = false;
            }
        }
        /// <summary>
        /// This command returns an individual byte from the device.  Because the device could have a large latency period
        /// this may have it's own timeout period.
        /// </summary>
        /// <returns> If an error or no data is returned, -1 is returned.  If -2 is returned it means that there is some
        /// other process using the device.  Normally this is because another program already has it open.
        /// </returns>
        public int ReadByte()
        {
            int iRead = -1;
            try
            {
                // This waits up to 1000 ms. A timeout lands in the general catch and returns -1,
                // the same as any other error.
                spMain.ReadTimeout = 1000;
                iRead = spMain.ReadByte();
            }
            catch (UnauthorizedAccessException)
            {
                iRead = -2;
                // The port object is disposed here and cannot be reopened; Connect must create a
                // new one.
                spMain.Dispose();
            }
            catch (Exception)
            {
                iRead = -1;
            }
            return iRead;
        }

        /// <summary>
        /// Gets the last exception message if one exists.
        /// </summary>
        /// <returns>A string containing the messge if a message was ever generated.</returns>
        public string GetException()
        {
            return sException;
        }

        /// <summary>
        /// Connects to a Serial port
        /// </summary>
        /// <param name="sComPort">Com port Name (OS Specific)</param>
        /// <param name="iBaud">BAUD rate</param>
        /// <returns>returns if the connection was successful</returns>
        public bool Connect(string sComPort, int iBaud)
        {
            try
            {
                if (spMain != null)
                {
                    // Any earlier port is disposed first, which also closes it, so reconnecting to
                    // the same name does not find it still open.
                    spMain.Dispose();
                    spMain = null;
                }
                spMain = new SerialPort(sComPort, iBaud, Parity.None, 8, StopBits.One);
                spMain.Open();
                bConnected = true;
            }
            catch (Exception)
            {
                // If Open fails, spMain keeps the new unopened port and the method returns false.
                bConnected = false;
            }

            return bConnected;

        }
        /// <summary>
        /// Breaks the connection with the serial port.
        /// </summary>
        public void Disconnect()
        {
            if (spMain != null)
            {
                // Dispose also closes an open port, so no separate Close is needed.
                spMain.Dispose();
                spMain = null;
            }
            bConnected = false;
        }
    }
}
