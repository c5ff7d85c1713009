using System.Drawing;
using FileInterface;

namespace FrameControl
{
    /// <summary>
    /// Base Class which stores the connector info from Application Layer to custom payload builder
    /// </summary>
    public class DISConnector
    {
        #region Class Variables

        /// <summary>
        /// The local Pixel Width of the COnnector
        /// </summary>
        private int iPixelWidth;

        /// <summary>
        /// The local pixel height of the connector
        /// </summary>
        private int iPixelHeight;

        /// <summary>
        /// X Offset of the Particular Connector
        /// </summary>
        public int iXOffset;

        /// <summary>
        /// Y offset of the Particular Connector
        /// </summary>
        public int iYOffset;

        /// <summary>
        /// True if this particular COnnector Is Enabled, else false
        /// </summary>
        private bool bEnabled;

        /// <summary>
        /// Scan Direction FALSE = Bottom 2 Top, TRUE = Top 2 Bottom
        /// </summary>
        private bool bDataDirection_Top2Bottom;

        /// <summary>
        /// The color to display for this particular color. Used for GUI purposes only
        /// </summary>
        private Color cColor;

        /// <summary>
        /// Reference pointer to the SignSettingsData class containing the display board and other info
        /// </summary>
        private SignSettingsData  ssdParent;
        #endregion

        #region Properties

        /// <summary>
        /// Return true if the cable test was successful, else false
        /// </summary>
        public bool CableTest
        {
            get { return bCableTest; }
        }

            
        /// <summary>
        /// Result of the last cable test for this particular COnnector
        /// </summary>
        private bool bCableTest;

        /// <summary>
        /// Color of the COnnector for GUI purposes
        /// </summary>
        public Color ConnectorColor
        {
            get
            {
                return cColor;
            }
        }
        /// <summary>
        /// Scan Direction in terms of 1 = Top 2 Bottom, 0 = Bottom 2 Top
        /// </summary>
        public int TopToBottom
        {
            get 
            {
                int iVal = 0;

                if(Top2Bottom)
                    iVal = 1;

                return iVal;
            }
        }

        /// <summary>
        /// True if this connector is enabled, else false
        /// </summary>
        public bool Enabled
        {
            get
            {
                return bEnabled;
            }
            set
            {
                bEnabled = value;
            }
        }

        /// <summary>
        /// Scan Direction in terms of Top 2 Bottom
        /// </summary>
        public bool Top2Bottom
        {
            get
            {
                return bDataDirection_Top2Bottom;
            }
            set
            {
                bDataDirection_Top2Bottom = value;
            }
        }

        /// <summary>
        /// Scan Direction in terms of Bottom 2 Top
        /// </summary>
        public bool Bottom2Top
        {
            get
            {
                return !bDataDirection_Top2Bottom;
            }
            set
            {
                bDataDirection_Top2Bottom = !value;
            }
        }

        /// <summary>
        /// Pixel Width of the Connector
        /// </summary>
        public int PixelWidth
        {
            get
            {
                return iPixelWidth;
            }
            set
            {
                iPixelWidth = value;
            }
        }

        /// <summary>
        /// Pixel Height of the Connector
        /// </summary>
        public int PixelHeight
        {
            get
            {
                return iPixelHeight;
            }
            set
            {
                iPixelHeight = value;
            }
        }

        /// <summary>
        /// Board Width of the connected display board in number of LEDs
        /// </summary>
        public int BoardWidth
        {
            get
            {
                return ssdParent.DisplayBoard.Width;
            }
        }

        /// <summary>
        /// Board Height of the connected display board in number of LEDs
        /// </summary>
        public int BoardHeight
        {
            get
            {
                return ssdParent.DisplayBoard.Height;
            }
        }

        /// <summary>
        /// Set or Get the Board Stack Width of the Connector in terms calculated from the LEds on the display board
        /// </summary>
        public int BoardStackWidth
        {
            get
            {
                // Integer division rounds down and the result is never below 1. For example, 40
                // pixels on 16-wide boards gives 2, and 10 pixels gives 1.
                int rVal = iPixelWidth / ssdParent.DisplayBoard.Width;

                if (rVal < 1)
                    rVal = 1;

                return rVal;
            }
            set
            {
                // Setting the stack snaps the pixel width to a whole number of boards, which drops
                // any partial board.
                iPixelWidth = value * ssdParent.DisplayBoard.Width;
            }
        }

        /// <summary>
        /// Set or Get the Board Stack Height in terms of the Board Height calculated from local Height
        /// </summary>
        public int BoardStackHeight
        {
            get
            {
                int rVal = iPixelHeight / ssdParent.DisplayBoard.Height;

                if (rVal < 1)
                    rVal = 1;

                return rVal;
            }
            set
            {
                iPixelHeight = value * ssdParent.DisplayBoard.Height;
            }
        }

    #endregion 

        #region Constructor
        /// <summary>
        /// DISConnector Constructor - Create a Connector according to a Default Color and the reference to the SignSettingData class
        /// </summary>
        /// <param name="c">Color to represent the new connector in the GUI Interface</param>
        /// <param name="ssd">SignSettingData class containing the Display BOard dimension information and other settings</param>
        public DISConnector(Color c, SignSettingsData  ssd)
        {
            cColor = c;
            ssdParent = ssd;
        }

        /// <summary>
        /// DISConnector Copy Constructor
        /// </summary>
        /// <param name="dcCopy">The Connector to replicate</param>
        public DISConnector(DISConnector dcCopy)
        {
            // The cable test result is not copied, so a copy starts with bCableTest false.
            this.bDataDirection_Top2Bottom = dcCopy.bDataDirection_Top2Bottom;
            this.bEnabled = dcCopy.bEnabled;
            this.ssdParent = dcCopy.ssdParent;
            this.iPixelHeight = dcCopy.iPixelHeight;
            this.iPixelWidth = dcCopy.iPixelWidth;
            this.iXOffset = dcCopy.iXOffset;
            this.iYOffset = dcCopy.iYOffset;
            this.cColor = dcCopy.cColor;
        }

        /// <summary>
        /// Cable Test Method used to determine the status of a connector. If the connector is disabled, the test is treated as passed
        /// </summary>
        /// <param name="bCableStatus">The Byte source from the controller containing one status bit per connector, the rightmost bit being the first connector</param>
        /// <param name="ConnectorIndex">The Index of the particular COnnector we want to check the cable test on</param>
        public void AssignCableTestStatus(byte bCableStatus, int ConnectorIndex)
        {
            // A disabled connector always reports a passed test, so only enabled connectors can
            // show a failure.
            if (bEnabled)
            {
                //iterator to get the mask
                uint iMask = 0x00000001;
                int i = 0;

                //shift bits until mask = index
                while (i < ConnectorIndex)
                {
                    iMask <<= 1;
                    i++;
                }

                //copy the byte to the status
                uint iCableStatus = (uint)bCableStatus;

                //perform the mask on the cable status
                iCableStatus &= iMask;
                //set the bool value based on binary result
                if (iCableStatus >= 1)
                    bCableTest = true;
                else
                    bCableTest = false;
            }
            else
            {
                //default for a disabled connector
                bCableTest = true;
            }
        }


        #endregion
    }
}
