/*
 * Defines the one-byte command and reply codes used by the controller packets in this namespace,
 * plus three byte-typed values, and turns a command byte back into the name of its constant as
 * readable text. Most groups share a high nibble for the memory area or table, and the low nibble
 * picks the operation: 1 read, 2 write, 3 read complete, 4 write complete.
 */
using System;

namespace Communications.UDPCommunications
{
    public static class Constants1
    {
        /// <summary>
        /// Zero has no case in CommandToString, so it comes back as the unknown-command text ending
        /// in "00". PacketFragment.CreateFragments also refuses a command of 0 and returns null
        /// fragments.
        /// </summary>
        public const int NOOP = 0x00;
        /// <summary>
        /// The complete codes are what ControllerResponse entries wait for. For example, a
        /// SYSRAM_WRITE (0x02) would be matched by SYSRAM_WRITECOMPLETE (0x04), the same way
        /// GAMTABLE_WRITE (0x82) is answered by GAMTABLE_WRITECMPLT (0x84) in the gamma table
        /// factory.
        /// </summary>
        public const int SYSRAM_READ = 0x01;
        public const int SYSRAM_WRITE = 0x02;
        public const int SYSRAM_READCOMPLETE = 0x03;
        public const int SYSRAM_WRITECOMPLETE = 0x04;

        public const int FRAMERAM_READ = 0x11;
        public const int FRAMERAM_WRITE = 0x12;
        public const int FRAMERAM_READCOMPLETE = 0x13;
        public const int FRAMERAM_WRITECOMPLETE = 0x14;

        public const int SIGNPARAM_READ = 0x21;
        public const int SIGNPARAM_WRITE = 0x22;
        public const int SIGNPARAM_READCOMPLETE = 0x23;
        public const int SIGNPARAM_WRITECOMPLETE = 0x24;
        /// <summary>
        /// Uses low nibble 5, outside the usual 1 to 4 read/write/complete pattern of its group.
        /// </summary>
        public const int SIGNPARAM_REQUEST = 0x25;

        /// <summary>
        /// This group does not follow the read/write pattern; its codes are paired by the packet
        /// factories. DRIVE_START waits for DRIVE_COMPLETE and, unless it is the first drive, also
        /// for REC_PASS or REC_FAIL. REC_START waits for REC_READY, and READ_DATA waits for
        /// READ_DATA_COMPLETE.
        /// </summary>
        public const int FBACK_DRIVE_START = 0x31;
        public const int FBACK_REC_START = 0x32;
        public const int FBACK_REC_PASS = 0x33;
        public const int FBACK_REC_FAIL = 0x34;
        public const int FBACK_READ_DATA = 0x35;
        public const int FBACK_DRIVE_COMPLETE = 0x36;
        public const int FBACK_READ_DATA_COMPLETE = 0x37;
        public const int FBACK_REC_READY = 0x38;
        /// <summary>
        /// The two CFG_ start codes have no reply codes of their own. The config factories wait on
        /// FBACK_REC_READY and FBACK_DRIVE_COMPLETE, the same replies as the LED test.
        /// </summary>
        public const int CFG_FBACK_REC_START = 0x92;
        public const int CFG_FBACK_DRIVE_START = 0x91;

        public const int CALSTEPS_READ = 0x41;
        public const int CALSTEPS_WRITE = 0x42;
        public const int CALSTEPS_READCOMPLETE = 0x43;
        public const int CALSTEPS_WRITECOMPLETE = 0x44;

        public const int PIXELTABLE_READ = 0x51;
        public const int PIXELTABLE_WRITE = 0x52;
        public const int PIXELTABLE_READCOMPLETE = 0x53;
        public const int PIXELTABLE_WRITECOMPLETE = 0x54;

        /// <summary>
        /// Only read and read complete exist here; there is no register write or write-complete
        /// code.
        /// </summary>
        public const int REGISTER_READ = 0x61;
        public const int REGISTER_READCMPLT = 0x63;

        public const int FBTABLE_READ = 0x71;
        public const int FBTABLE_WRITE = 0x72;
        public const int FBTABLE_READCOMPLETE = 0x73;
        public const int FBTABLE_WRITECOMPLETE = 0x74;

        public const int GAMTABLE_READ = 0x81;
        public const int GAMTABLE_WRITE = 0x82;
        public const int GAMTABLE_READCMPLT = 0x83;
        public const int GAMTABLE_WRITECMPLT = 0x84;

        public const int DISP_PIXTBL_READ = 0xA1;
        public const int DISP_PIXTBL_WRITE = 0xA2;
        public const int DISP_PIXTBL_READCMPLT = 0xA3;
        public const int DISP_PIXTBL_WRITECMPLT = 0xA4;

        public const int CFGTABLE_READ = 0xB1;
        public const int CFGTABLE_WRITE = 0xB2;
        public const int CFGTABLE_READCMPLT = 0xB3;
        public const int CFGTABLE_WRITECMPLT = 0xB4;

        public const int DATA_FRAME_FULL = 0xA0;

        /// <summary>
        /// These three are bytes, not ints, and CommandToString has no case for them. Because their
        /// values coincide with other codes, passing one in returns another name: 0x11 prints
        /// FRAMERAM_READ, 0x21 prints SIGNPARAM_READ and 0x01 prints SYSRAM_READ.
        /// </summary>
        public const byte DIS14_DRIVER = 0x11;
        public const byte DIS14_FEEDBACK = 0x21;
        public const byte DIS12_DRIVER = 0x01;

        /// <summary>
        /// The int constants can be case labels of a byte switch because every listed value is a
        /// constant that fits in a byte. Each case returns the constant's own name. Any other byte,
        /// including 0xD1 sent by EnterFeedbackMode, gets a fixed prefix followed by two uppercase
        /// hex digits.
        /// </summary>
        public static String CommandToString(byte Command)
        {
            String sCommand = "";

            switch (Command)
            {
                //Memory access
                case SYSRAM_READ:
                    sCommand = "SYSRAM_READ";
                    break;
                case SYSRAM_WRITE:
                    sCommand = "SYSRAM_WRITE";
                    break;
                case SYSRAM_READCOMPLETE:
                    sCommand = "SYSRAM_READCOMPLETE";
                    break;
                case SYSRAM_WRITECOMPLETE:
                    sCommand = "SYSRAM_WRITECOMPLETE";
                    break;
                case FRAMERAM_READ:
                    sCommand = "FRAMERAM_READ";
                    break;
                case FRAMERAM_WRITE:
                    sCommand = "FRAMERAM_WRITE";
                    break;
                case FRAMERAM_READCOMPLETE:
                    sCommand = "FRAMERAM_READCOMPLETE";
                    break;
                case FRAMERAM_WRITECOMPLETE:
                    sCommand = "FRAMERAM_WRITECOMPLETE";
                    break;
                case SIGNPARAM_READ:
                    sCommand = "SIGNPARAM_READ";
                    break;
                case SIGNPARAM_WRITE:
                    sCommand = "SIGNPARAM_WRITE";
                    break;
                case SIGNPARAM_READCOMPLETE:
                    sCommand = "SIGNPARAM_READCOMPLETE";
                    break;
                case SIGNPARAM_WRITECOMPLETE:
                    sCommand = "SIGNPARAM_WRITECOMPLETE";
                    break;
                case SIGNPARAM_REQUEST:
                    sCommand = "SIGNPARAM_REQUEST";
                    break;

                //Feedback
                case FBACK_DRIVE_START:
                    sCommand = "FBACK_DRIVE_START";
                    break;
                case FBACK_REC_START:
                    sCommand = "FBACK_REC_START";
                    break;
                case FBACK_REC_PASS:
                    sCommand = "FBACK_REC_PASS";
                    break;
                case FBACK_REC_FAIL:
                    sCommand = "FBACK_REC_FAIL";
                    break;
                case FBACK_READ_DATA:
                    sCommand = "FBACK_READ_DATA";
                    break;
                case FBACK_DRIVE_COMPLETE:
                    sCommand = "FBACK_DRIVE_COMPLETE";
                    break;
                case FBACK_READ_DATA_COMPLETE:
                    sCommand = "FBACK_READ_DATA_COMPLETE";
                    break;
                case FBACK_REC_READY:
                    sCommand = "FBACK_REC_READY";
                    break;
                case CFG_FBACK_REC_START:
                    sCommand = "CFG_FBACK_REC_START";
                    break;
                case CFG_FBACK_DRIVE_START:
                    sCommand = "CFG_FBACK_DRIVE_START";
                    break;
                //Cal Steps
                case CALSTEPS_READ:
                    sCommand = "CALSTEPS_READ";
                    break;
                case CALSTEPS_WRITE:
                    sCommand = "CALSTEPS_WRITE";
                    break;
                case CALSTEPS_READCOMPLETE:
                    sCommand = "CALSTEPS_READCOMPLETE";
                    break;
                case CALSTEPS_WRITECOMPLETE:
                    sCommand = "CALSTEPS_WRITECOMPLETE";
                    break;

                //pixel table
                case PIXELTABLE_READ:
                    sCommand = "PIXELTABLE_READ";
                    break;
                case PIXELTABLE_WRITE:
                    sCommand = "PIXELTABLE_WRITE";
                    break;
                case PIXELTABLE_READCOMPLETE:
                    sCommand = "PIXELTABLE_READCOMPLETE";
                    break;
                case PIXELTABLE_WRITECOMPLETE:
                    sCommand = "PIXELTABLE_WRITECOMPLETE";
                    break;

                case REGISTER_READ:
                    sCommand = "REGISTER_READ";
                    break;
                case REGISTER_READCMPLT:
                    sCommand = "REGISTER_READCMPLT";
                    break;
                case FBTABLE_READ:
                    sCommand = "FBTABLE_READ";
                    break;
                case FBTABLE_WRITE:
                    sCommand = "FBTABLE_WRITE";
                    break;
                case FBTABLE_READCOMPLETE:
                    sCommand = "FBTABLE_READCOMPLETE";
                    break;
                case FBTABLE_WRITECOMPLETE:
                    sCommand = "FBTABLE_WRITECOMPLETE";
                    break;
                case GAMTABLE_READ:
                    sCommand = "GAMTABLE_READ";
                    break;
                case GAMTABLE_WRITE:
                    sCommand = "GAMTABLE_WRITE";
                    break;
                case GAMTABLE_READCMPLT:
                    sCommand = "GAMTABLE_READCMPLT";
                    break;
                case GAMTABLE_WRITECMPLT:
                    sCommand = "GAMTABLE_WRITECMPLT";
                    break;
                case DISP_PIXTBL_READ:
                    sCommand = "DISP_PIXTBL_READ";
                    break;
                case DISP_PIXTBL_WRITE:
                    sCommand = "DISP_PIXTBL_WRITE";
                    break;
                case DISP_PIXTBL_READCMPLT:
                    sCommand = "DISP_PIXTBL_READCMPLT";
                    break;
                case DISP_PIXTBL_WRITECMPLT:
                    sCommand = "DISP_PIXTBL_WRITECMPLT";
                    break;
                case CFGTABLE_READ:
                    sCommand = "CFGTABLE_READ";
                    break;
                case CFGTABLE_WRITE:
                    sCommand = "CFGTABLE_WRITE";
                    break;
                case CFGTABLE_READCMPLT:
                    sCommand = "CFGTABLE_READCMPLT";
                    break;
                case CFGTABLE_WRITECMPLT:
                    sCommand = "CFGTABLE_WRITECMPLT";
                    break;

                case DATA_FRAME_FULL:
                    sCommand = "DATA_FRAME_FULL";
                    break;
                default:
                    // The "X2" format always gives two digits, so 0x0A prints as "0A", not "A".
                    sCommand = "Ukown Command: " + Command.ToString("X2");
                    break;
            }

            return sCommand;
        }
    }
}
