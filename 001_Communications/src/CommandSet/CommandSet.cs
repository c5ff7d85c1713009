/*
 * Gathers the numeric codes for packet families, device identifiers and each device's command set,
 * plus IntBytes for moving an int between bytes and BCD. In most command enums a request code is
 * answered by the code one above it. Many members are extra names that reuse another member's
 * value. Members sharing a value compare equal, a switch may carry only one of their names, and
 * Enum.ToString may print any of them. IntBytes overlays a 32-bit int on four bytes, so
 * ConvertToBCD rewrites the int as it fills the bytes, and GetBytes and GetBCDBytes read those
 * bytes back.
 */
using System;

namespace Communications.CommandSet
{
    /// <summary>
    /// Packet-family codes. The first nine members carry distinct values of their own and every
    /// later name reuses one of them, so a switch on PacketID can list only one name per value.
    /// </summary>
    public enum PacketID
    {
        /// <summary>
        /// Zero, so an unset PacketID field or default(PacketID) reads as UNKNOWN.
        /// </summary>
        UNKNOWN         = 0x0000,
        TUNDRA          = 0x00003535,
        PELDEROCONSOLE  = 0x00002525,
        DISCONTROLLER   = 0x00000809,
        COLOR_CAL       = 0x00001234,
        LM100           = 0x00004543,
	    CPS100 		    = 0x00004550,
        TCP_DEBUG       = 0x00004555,
        GLOBAL          = 0x0000FFFF,

        // Other names FrameControl uses for the same families. Console requests and replies both
        // travel as PELDEROCONSOLE ("9509"); the device-ID request goes out as GLOBAL and its
        // reply comes back as GLOBAL, which the endpoints take in through ErrorPacket/ACK.
        PeldeRoConsoleRequest = PELDEROCONSOLE,
        PeldeRoConsole      = PELDEROCONSOLE,
        ServreadyPacketID   = PELDEROCONSOLE,
        PeldeRoCommand      = PELDEROCONSOLE,
        PELDERO_PACKET      = PELDEROCONSOLE,
        COMPUTER_CONTROL    = PELDEROCONSOLE,
        /// <summary>
        /// Four names share GLOBAL (0xFFFF), so PacketID alone cannot tell a connect, version
        /// request, error packet or ACK apart.
        /// </summary>
        PeldeRoConnect      = GLOBAL,
        VERSION_REQUEST     = GLOBAL,
        ErrorPacket         = GLOBAL,
        ACK                 = GLOBAL,
        /// <summary>
        /// CPS100_DEVICE, SEND_TX and REPLY_RX all compare equal, so PacketID alone cannot tell a
        /// CPS100 send from a reply.
        /// </summary>
        CPS100_DEVICE       = CPS100,
        SEND_TX             = CPS100,
        REPLY_RX            = CPS100
    }

    /// <summary>
    /// The same family has a different number here than in PacketID (TUNDRA is 0x3535 as a PacketID
    /// but 0x54554E44 as a DeviceID), so casting a value of one enum to the other does not map
    /// families. UNKOWN and None are both zero, the default.
    /// </summary>
    public enum DeviceID
    {
        UNKOWN          = 0x00000000,
        TUNDRA          = 0x54554E44,
        LM100           = 0x6C6D7262,
        PELDEROCONSOLE  = 0x00112233,
        COLOR_CAL       = 0x636D7261,
        CPS100 		    = 0x63707331,
        TCP_DEBUG       = 0x74626463,

        None            = UNKOWN,
        // The sign console hardware, under the names its callers use; the console's ClientPool
        // answers a device-ID request with this value.
        CENTURION       = PELDEROCONSOLE,
        DeltaComputers  = PELDEROCONSOLE,
        LEO160          = PELDEROCONSOLE
    }

    /// <summary>
    /// Codes 1 to 5 in order; this ACK (4) is unrelated to PacketID.ACK, which equals GLOBAL.
    /// </summary>
    public enum TFTPCommands
    {
        RRQ             = 0x0001,
        WRQ             = 0x0002,
        DATA            = 0x0003,
        ACK             = 0x0004,
        ERROR           = 0x0005
    }
    
    /// <summary>
    /// Each _CMD code is answered by the _ACK code one above it (STATUS_REQ 0x10 to 0x11, SET_REG
    /// 0x49 to 0x4A, DEBUG_A 0xF0 to 0xF1). Codes 1, 2 and 0xFF are replies with no request member.
    /// </summary>
    public enum COLOR_CAL_CMD
    {
	    UNKNOWN_CMD_ACK	= 0x0001,		// Unknown Command Acknowledge	
	    INVALID_PKT_ACK	= 0x0002,      // Invalid Packet Acknowledge		

	    STATUS_REQ_CMD	= 0x0010,		// Get Status								
	    STATUS_REQ_ACK	= 0x0011,
    	
        SET_REG_CMD		= 0x0049,
        SET_REG_ACK		= 0x004A,
        SAVE_REG_CMD	= 0x004B,
        SAVE_REG_ACK	= 0x004C,
        

        DEBUG_A_CMD		= 0x00f0,
        DEBUG_A_ACK		= 0x00f1,
        DEBUG_B_CMD		= 0x00f2,
        DEBUG_B_ACK		= 0x00f3,

        DEV_ID_ACK		= 0x00FF,

        /// <summary>
        /// Equals the status reply 0x11, not the request STATUS_REQ_CMD 0x10.
        /// </summary>
        GET_COLOR_STATUS = STATUS_REQ_ACK
    }

    /// <summary>
    /// Only one command besides zero; UNKOWN is also default(TCPDebugCommands).
    /// </summary>
    public enum TCPDebugCommands
    {
	    UNKOWN          = 0x0000,				// Unkown Command
	    DEBUG_DATA_CMD	= 0x001F,
    }

    /// <summary>
    /// Every request from 1 to 0x1F is odd and its reply is the next even code, e.g.
    /// UPDATE_TIME_CMD 0x13 is answered by UPDATE_TIME_ACK 0x14. NOOP is the one unpaired code. The
    /// alias block adds names only, so the enum holds 33 distinct values, 0 to 0x20.
    /// </summary>
    public enum PeldeRoConsoleCommands
    {
        NOOP				= 0x0000,
        HEARTBEAT_CMD       = 0x0001,
        HEARTBEAT_ACK       = 0x0002,
        OUTPUT_FRAME_DATA_CMD=0x0003,
        OUTPUT_FRAME_DATA_ACK=0x0004,
        SHOW_FRAME_DATA_CMD	= 0x0005,
        SHOW_FRAME_DATA_ACK	= 0x0006,
        REQUEST_FILE_READ_CMD=0x0007,
        REQUEST_FILE_READ_ACK=0x0008,
        REQUEST_FILE_DATA_CMD=0x0009,
        REQUEST_FILE_DATA_ACK=0x000A,
        ENV_CONTROL_CMD     = 0x000B,
        ENV_CONTROL_ACK     = 0x000C,
        SEND_FILE_CMD       = 0x000D,
        SEND_FILE_ACK       = 0x000E,
        UNZIP_FILE_CMD      = 0x000F,
        UNZIP_FILE_ACK      = 0x0010,
        VERIFY_FILE_CMD     = 0x0011,
        VERIFY_FILE_ACK     = 0x0012,
        UPDATE_TIME_CMD     = 0x0013,
        UPDATE_TIME_ACK     = 0x0014,
        GET_SIGN_ERRORS_CMD = 0x0015,
        GET_SIGN_ERRORS_ACK = 0x0016,
        GET_LIVE_SIGN_STATUS_CMD=0x0017,
        GET_LIVE_SIGN_STATUS_ACK=0x0018,
        /// <summary>
        /// Pairs with GET_LIVE_CPS100_STATUS_ACK (0x19 to 0x1A); CPS100StatusReply aliases the
        /// reply, and no alias names this request.
        /// </summary>
        GET_LIVE_CPS00_STATUS_CMD=0x0019,
        GET_LIVE_CPS100_STATUS_ACK=0x001A,
        ENABLE_TEST_PATTERNS_CMD=0x001B,
        ENABLE_TEST_PATTERNS_ACK=0x001C,
        SHOW_TEST_PATTERN_CMD=0x001D,
        SHOW_TEST_PATTERN_ACK=0x001E,
        ADJUST_BOARD_CALIBRATION_CMD = 0x001F,
        ADJUST_BOARD_CALIBRATION_ACK = 0x0020,

        // Names FrameControl's client helpers and PeldeRoEndpoint/ClientPool handlers use. Each
        // request keeps the _CMD code its handler answers and each reply the matching _ACK code.
        cmdGetGlobalID      = NOOP,     // device-ID request (packet type GLOBAL), as GetDeviceID
        /// <summary>
        /// Shares zero with cmdGetGlobalID and NOOP, so the command code alone cannot tell the
        /// device-ID request from its reply.
        /// </summary>
        GENERAL_COMMAND     = NOOP,     // device-ID reply
        Heartbeat           = HEARTBEAT_CMD,
        HEARTBEAT_INIT      = HEARTBEAT_CMD,
        RequestACK          = HEARTBEAT_ACK,
        cmdHeartbeatACK     = HEARTBEAT_ACK,
        FileReadRequest     = REQUEST_FILE_READ_CMD,
        cmdRequestHeaderInfo = REQUEST_FILE_READ_CMD,
        UpdateFileRead      = REQUEST_FILE_READ_CMD,
        FileReadReply       = REQUEST_FILE_READ_ACK,
        cmdRequestHeaderInfoResult = REQUEST_FILE_READ_ACK,
        UpdateFileReadResponse = REQUEST_FILE_READ_ACK,
        FileDataRequest     = REQUEST_FILE_DATA_CMD,
        cmdRequestData      = REQUEST_FILE_DATA_CMD,
        UpdateDataRequest   = REQUEST_FILE_DATA_CMD,
        FileDataReply       = REQUEST_FILE_DATA_ACK,
        cmdRequestDataResult = REQUEST_FILE_DATA_ACK,
        UpdateDataResponse  = REQUEST_FILE_DATA_ACK,
        ENVControlSend      = ENV_CONTROL_CMD,
        cmdEnvControl       = ENV_CONTROL_CMD,
        cmdEnvControlBufferRequest = ENV_CONTROL_CMD,
        EnvControl          = ENV_CONTROL_CMD,
        ENVControlResponse  = ENV_CONTROL_ACK,
        cmdEnvControlAck    = ENV_CONTROL_ACK,
        EnvControlResponse  = ENV_CONTROL_ACK,
        PelderoSendFile     = SEND_FILE_CMD,
        cmdSendFile         = SEND_FILE_CMD,
        SendFile            = SEND_FILE_CMD,
        FileDataSendComplete = SEND_FILE_ACK,   // sent once the sign has pulled the whole file
        cmdSendFileAck      = SEND_FILE_ACK,
        UnZipFile           = UNZIP_FILE_CMD,
        AutoUnzipFile       = UNZIP_FILE_CMD,
        UnZipFileResponse   = UNZIP_FILE_ACK,
        UpdateResponse      = UNZIP_FILE_ACK,
        ResponseToUnzip     = UNZIP_FILE_ACK,
        UpdateTime          = UPDATE_TIME_CMD,
        UpdateSBCTime       = UPDATE_TIME_CMD,
        UpdateTimeResponse  = UPDATE_TIME_ACK,
        UpdateSBCTimeResponse = UPDATE_TIME_ACK,
        ClientGetSignErrors = GET_SIGN_ERRORS_CMD,
        /// <summary>
        /// Compares equal to ClientGetSignErrors (0x15), so a switch case for one matches the
        /// other; cmdGetErrorCodes below is the reply 0x16.
        /// </summary>
        cmdGetThermistor    = GET_SIGN_ERRORS_CMD,
        ClientGetSignErrorsResponse = GET_SIGN_ERRORS_ACK,
        cmdGetErrorCodes    = GET_SIGN_ERRORS_ACK,
        ClientGetSignStatusRequest = GET_LIVE_SIGN_STATUS_CMD,
        ServerSendSignStatus = GET_LIVE_SIGN_STATUS_ACK,
        /// <summary>
        /// The live-status reply 0x18, not the request 0x17.
        /// </summary>
        cmdGetCurrentLiveStatusData = GET_LIVE_SIGN_STATUS_ACK,
        CPS100StatusReply   = GET_LIVE_CPS100_STATUS_ACK,
        EnableTestPatternsRequest = ENABLE_TEST_PATTERNS_CMD,
        cmdEnableTestPattern = ENABLE_TEST_PATTERNS_CMD,
        ResponseEnableTestPatterns = ENABLE_TEST_PATTERNS_ACK,
        cmdEnableTestPatternAck = ENABLE_TEST_PATTERNS_ACK,
        ChangeTestPattern   = SHOW_TEST_PATTERN_CMD,
        SetTestPattern      = SHOW_TEST_PATTERN_CMD,
        TEST_PATTERN_ON     = SHOW_TEST_PATTERN_CMD,
        ChangeTestPatternResponse = SHOW_TEST_PATTERN_ACK,
        SetTestPatternReply = SHOW_TEST_PATTERN_ACK,
        CalibrateFrame      = ADJUST_BOARD_CALIBRATION_CMD,
        MakeCalibrationAdjustment = ADJUST_BOARD_CALIBRATION_CMD,
        CALIBRATE_DISPLAY_BOARD = ADJUST_BOARD_CALIBRATION_CMD,
        CalibrateFrameResponse = ADJUST_BOARD_CALIBRATION_ACK,
        MakeCalibrationAdjustmentReply = ADJUST_BOARD_CALIBRATION_ACK
    }

    /// <summary>
    /// Request/reply pairs 1/2 and 3/4; the last two are written in decimal but continue the same
    /// run.
    /// </summary>
    public enum TundraCommands
    {
        NOOP				= 0x00,
        WELCOME_CMD 		= 0x01,
        WELCOME_ACK 		= 0x02,
        SEND_EMAIL_CMD	    = 3,
        SEND_EMAIL_ACK	    = 4
    }

    /// <summary>
    /// From 0x12 to 0x1D and from 0x2A to 0x2D each even request is answered by the odd code one
    /// above, e.g. SRAM_READ_REQ 0x2C to SRAM_READ_ACK 0x2D. FRAME_DATA, FRAME_CHANGE,
    /// REGISTER_LOAD_REQ and NULL_COMMAND have no reply member.
    /// </summary>
    public enum TBCommand
    {
        UNKOWN                  = 0x00,
        STATUS_REQUEST_REQ      = 0x12,
        STATUS_REQUEST_ACK      = 0x13,
        SET_ID_REQ              = 0x14,
        SET_ID_ACK              = 0x15,
        RELOAD_ERASE_FLASH_REQ  = 0x16,
        RELOAD_ERASE_FLASH_ACK  = 0x17,
        RELOAD_FLASH_WRITE_REQ  = 0x18,
        RELOAD_FLASH_WRITE_ACK  = 0x19,
        RELOAD_FLASH_READ_REQ   = 0x1A,
        RELOAD_FLASH_READ_ACK   = 0x1B,
        RELOAD_RESTART_REQ      = 0x1C,
        RELOAD_RESTART_ACK      = 0x1D,
        FRAME_DATA              = 0x22,
        FRAME_CHANGE            = 0x24,
        REGISTER_LOAD_REQ       = 0x28,
        UNUSED_COMMAND1         = 0x29,
        SRAM_WRITE_REQ          = 0x2A,
        SRAM_WRITE_ACK          = 0x2B,
        SRAM_READ_REQ           = 0x2C,
        SRAM_READ_ACK           = 0x2D,
        NULL_COMMAND            = 0xF2
    }

    /// <summary>
    /// Each _CMD is answered by the _ACK one above it. Requests are even up to 0x2C;
    /// REC_GET_RECORD_NAK takes 0x2E, and from RESET_REC_COUNT_CMD (0x2F) to REC_REGS_SAVE_CMD
    /// (0x45) requests are odd, then the DEBUG codes are even again, so parity cannot identify a
    /// request. Codes 1, 2, 0x2E and 0x44 have no request member.
    /// </summary>
    public enum LM100
    {
        UNKNOWN_CMD_ACK		= 0x0001,
        INVALID_PKT_ACK		= 0x0002,

        STATUS_REQ_CMD		= 0x0010,
        STATUS_REQ_ACK		= 0x0011,

        TIME_READ_CMD		= 0x0012,
        TIME_READ_ACK		= 0x0013,

        TIME_SET_CMD		= 0x0014,
        TIME_SET_ACK		= 0x0015,

        GET_CUR_MEAS_CMD    = 0x0018,
        GET_CUR_MEAS_ACK    = 0x0019,

        CAL_REGA_READ_CMD	= 0x001A,
        CAL_REGA_READ_ACK	= 0x001B,

        CAL_REGA_WRITE_CMD	= 0x001C,
        CAL_REGA_WRITE_ACK	= 0x001D,

        CAL_REGB_READ_CMD	= 0x001E,
        CAL_REGB_READ_ACK	= 0x001F,

        CAL_REGB_WRITE_CMD	= 0x0020,
        CAL_REGB_WRITE_ACK	= 0x0021,

        EMON_CTL_READ_CMD	= 0x0022,
        EMON_CTL_READ_ACK	= 0x0023,

        EMON_CTL_WRITE_CMD	= 0x0024,
        EMON_CTL_WRITE_ACK	= 0x0025,

        EMON_REGS_SAVE_CMD  = 0x0026,
        EMON_REGS_SAVE_ACK  = 0x0027,

        REC_REG_READ_CMD	= 0x0028,
        REC_REG_READ_ACK	= 0x0029,

        REC_REG_SET_CMD		= 0x002A,
        REC_REG_SET_ACK		= 0x002B,

        REC_GET_RECORD_CMD	= 0x002C,
        REC_GET_RECORD_ACK	= 0x002D,

        REC_GET_RECORD_NAK	= 0x002E,

        RESET_REC_COUNT_CMD	= 0x002F,
        RESET_REC_COUNT_ACK	= 0x0030,

        GET_CAL_DATE_CMD	= 0x0031,
        GET_CAL_DATE_ACK	= 0x0032,

        GET_SCALES_CMD		= 0x0033,
        GET_SCALES_ACK		= 0x0034,

        SET_SCALES_CMD		= 0x0035,
        SET_SCALES_ACK		= 0x0036,

        INIT_ALL_CMD		= 0x0037,
        INIT_ALL_ACK		= 0x0038,

        GET_WATT_CMD        = 0x0039,
        GET_WATT_ACK        = 0x003A,




        /// <summary>
        /// 0x3B to 0x42 hold the same network, bootloader and serial codes as the CPS100 enum.
        /// </summary>
        GET_NET_CMD		    = 0x003b,		// Get Network
        GET_NET_ACK		    = 0x003c,
        SET_NET_CMD		    = 0x003d,		// Set Network
        SET_NET_ACK		    = 0x003e,

        EN_BOOTLDR_CMD	    = 0x003f,		// Enter Bootloader
        EN_BOOTLDR_ACK	    = 0x0040,

        SET_SERIAL_CMD    	= 0x0041,
        SET_SERIAL_ACK      = 0x0042,

        /// <summary>
        /// No request member pairs with it, and 0x43 has no member in this enum.
        /// </summary>
        POWER_FAIL_ACK		= 0x0044,

        REC_REGS_SAVE_CMD   = 0x45,
        REC_REGS_SAVE_ACK   = 0x46,

        // Names FrameControl's meter devices use.
        SignGetRecordFlag   = REC_REG_READ_ACK,
        /// <summary>
        /// By value, WRITE_RECORD_REG is 0x2A, its answer READ_RECORD_REG is 0x2B, and
        /// SignGetRecordFlag is the record-register read reply 0x29; match these aliases by value,
        /// not by the read or write in their names.
        /// </summary>
        WRITE_RECORD_REG    = REC_REG_SET_CMD,
        READ_RECORD_REG     = REC_REG_SET_ACK,     // the device's answer to WRITE_RECORD_REG
        GET_NEXT_EVENT      = REC_GET_RECORD_CMD,
        EVENT_VALUE_RX      = REC_GET_RECORD_ACK,
        SAVE_RECORD_REG     = REC_REGS_SAVE_CMD,

        DEBUG_A_CMD		    = 0x00f0,
        DEBUG_A_ACK		    = 0x00f1,
        DEBUG_B_CMD		    = 0x00f2,
        DEBUG_B_ACK		    = 0x00f3
    }

    /// <summary>
    /// Codes group by high nibble; in most groups low nibble 1 reads, 2 writes, 3 completes a read
    /// and 4 completes a write, e.g. GAMTABLE_READ 0x81 is finished by GAMTABLE_READCMPLT 0x83. The
    /// feedback codes 0x31 to 0x38, the CFG_ codes, DATA_FRAME_FULL, DATA_FRAME_ACK and the 0xD1 to
    /// 0xD4 driver codes stand outside that scheme. All values are distinct, so every member can
    /// have its own switch case.
    /// </summary>
    public enum DISControllerCommands
    {
        NOOP								= 0x00,			// No Command Response

        SYSRAM_READ							= 0x01,			// Read SYSRAM
        SYSRAM_WRITE						= 0x02,			// Write SYSRAM
        SYSRAM_READCOMPLETE					= 0x03,			// Read SYSRAM Complete
        SYSRAM_WRITECOMPLETE				= 0x04,			// Write SYSRAM Complete

        FRAMERAM_READ						= 0x11,			// Read Frame RAM
        FRAMERAM_WRITE						= 0x12,			// Write Frame RAM
        FRAMERAM_READCOMPLETE				= 0x13,			// Read Frame RAM Complete
        FRAMERAM_WRITECOMPLETE				= 0x14,			// Write Frame RAM Complete

        SIGNPARAM_READ						= 0x21,			// Read Signature Params
        SIGNPARAM_WRITE						= 0x22,			// Write Signature Params
        SIGNPARAM_READCOMPLETE				= 0x23,			// Read Signature Params Complete
        SIGNPARAM_WRITECOMPLETE				= 0x24,			// Write Signature Params Complete
        SIGNPARAM_REQUEST					= 0x25,			// Request tracking dot scan

        FBACK_DRIVE_START					= 0x31,			// Start Driving Feedback Params
        FBACK_REC_START						= 0x32,			// Start Receiving Feedback Params
        FBACK_REC_PASS						= 0x33,			// Pass frame that was received
        FBACK_REC_FAIL						= 0x34,			// Fail frame that was received
        FBACK_READ_DATA						= 0x35,			// Read Feedback Data
        FBACK_DRIVE_COMPLETE				= 0x36,			// Drive Feedback Params Complete
        FBACK_READ_DATA_COMPLETE			= 0x37,			// Read Feedback Params Complete
        FBACK_REC_READY						= 0x38,			// Pattern Generator Ready

        CFG_FBACK_REC_START 				= 0x92,         // configured receive
        CFG_FBACK_DRIVE_START               = 0x91,      

        CALSTEPS_READ						= 0x41,			// Read Calibration Steps 					
        CALSTEPS_WRITE						= 0x42,			// Write Calibration Steps
        CALSTEPS_READCOMPLETE				= 0x43,			// Read Calibration Steps Complete
        CALSTEPS_WRITECOMPLETE				= 0x44,			// Write Calibration Steps Complete	

        PIXELTABLE_READ						= 0x51,			// Read Pixel Ignore Table
        PIXELTABLE_WRITE					= 0x52,			// Write Pixel Ignore Table
        PIXELTABLE_READCOMPLETE				= 0x53,			// Read Pixel Ignore Table Complete
        PIXELTABLE_WRITECOMPLETE			= 0x54,			// Write Pixel Ignore Table Complete

        /// <summary>
        /// This group has only read (0x61) and read-complete (0x63); 0x62 and 0x64 have no member.
        /// </summary>
        REGISTER_READ						= 0x61,			// Read
        REGISTER_READCMPLT					= 0x63,			// Read Complete

        FBTABLE_READ						= 0x71,			// Read Feedback Table
        FBTABLE_WRITE						= 0x72,			// Write Feedback Table
        FBTABLE_READCOMPLETE				= 0x73,			// Read Feedback Table Compelte
        FBTABLE_WRITECOMPLETE				= 0x74,			// Write Feedback Table Complete

        GAMTABLE_READ						= 0x81,			// Read Gamme Table
        GAMTABLE_WRITE						= 0x82,			// Write Gamma Table
        GAMTABLE_READCMPLT					= 0x83,			// Read Gamma Table Complete
        GAMTABLE_WRITECMPLT					= 0x84,			// Write Gamma Table Complete

        DISP_PIXTBL_READ					= 0xA1,			// Read Display Pixel Table
        DISP_PIXTBL_WRITE					= 0xA2,			// Write Display Pixel Table
        DISP_PIXTBL_READCMPLT				= 0xA3,			// Read Display Pixel Table Complete
        DISP_PIXTBL_WRITECMPLT				= 0xA4,			// Write Display Pixel Table Complete

        CFGTABLE_READ						= 0xB1,			// Read Config Table
        CFGTABLE_WRITE						= 0xB2,			// Write Config Table
        CFGTABLE_READCMPLT					= 0xB3,			// Read Config Table Complete
        CFGTABLE_WRITECMPLT					= 0xB4,			// Write Config Table Complete

        DATA_FRAME_FULL						= 0xA0,
        DRIVER_ENTER_FB_MODE_CMD			= 0xd1,			// enter feedback mode
        DRIVER_FB_READY_CMD					= 0xd2,			// feedback is ready
        DRIVER_EXIT_FB_MODE_CMD				= 0xd3,			// leave feedback mode
        DRIVER_FRAME_READY_CMD				= 0xd4,			// frame is ready

        DATA_FRAME_ACK                      = 0xCA
    }

    /// <summary>
    /// Holds only the two generic replies, with the same values as in CPS100; ErrorPacketAck is
    /// another name for 2.
    /// </summary>
    public enum CPS100Commands
    {
        UNKOWN_CMD_ACK				        = 0x0001,		// Unknown Command Acknowledge	
        INVALID_PCK_ACK			        	= 0x0002,      // Invalid Packet Acknowledge		

        ErrorPacketAck                      = INVALID_PCK_ACK
    }

    /// <summary>
    /// Every _CMD is answered by the _ACK one above it, e.g. SWITCH_OUTLET_CMD 0x4A by 0x4B.
    /// Requests are even up to 0x28, odd from 0x3B to 0x41 and even again from 0x44, so only the
    /// plus-one rule holds. The aliases below add names, never new values.
    /// </summary>
    public enum CPS100
    {
	    UNKNOWN_CMD_ACK			= 0x0001,		// Unknown Command Acknowledge	
	    INVALID_PKT_ACK			= 0x0002,      // Invalid Packet Acknowledge		

	    STATUS_REQ_CMD			= 0x0010,		// Get Status								
	    STATUS_REQ_ACK			= 0x0011,

        GET_REGS_CMD            = 0x0020,
        GET_REGS_ACK            = 0x0021,

        SET_REGS_CMD            = 0x0022,
        SET_REGS_ACK            = 0x0023,

        GET_NAMES_CMD           = 0x0026,
        GET_NAMES_ACK           = 0x0027,

        SET_NAMES_CMD           = 0x0028,
        SET_NAMES_ACK           = 0x0029,

        GET_NET_CMD				= 0x003b,		// Get Network
        GET_NET_ACK				= 0x003c,
        SET_NET_CMD				= 0x003d,		// Set Network
        SET_NET_ACK				= 0x003e,

        EN_BOOTLDR_CMD			= 0x003f,		// Enter Bootloader
        EN_BOOTLDR_ACK			= 0x0040,

        SET_SERIAL_CMD			= 0x41,
        SET_SERIAL_ACK			= 0x42,

        RST_HEARTBEAT_A_CMD		= 0x44,
        RST_HEARTBEAT_A_ACK		= 0x45,

        RST_HEARTBEAT_B_CMD		= 0x46,
        RST_HEARTBEAT_B_ACK		= 0x47,

        REBOOT_OUTLET_CMD		= 0x48,
        REBOOT_OUTLET_ACK		= 0x49,

        SWITCH_OUTLET_CMD		= 0x4a,
        SWITCH_OUTLET_ACK		= 0x4b,

        HEARTBEAT_ADMIN_CMD		= 0x4c,
        HEARTBEAT_ADMIN_ACK		= 0x4d,

        OVERRIDE_VARS_CMD		= 0x4e,
        OVERRIDE_VARS_ACK		= 0x4f,

        // Names FrameControl's CPS100 code uses.
        ReadCurrentStateValsAck = STATUS_REQ_ACK,
        ReadCurrentOutletStateAck = GET_REGS_ACK,
        GetOutletNames          = GET_NAMES_CMD,
        GETTER_OUTLET_NAMES     = GET_NAMES_CMD,
        GetOutletNamesAck       = GET_NAMES_ACK,
        GETTER_OUTLET_NAMES_RESPONSE = GET_NAMES_ACK,
        SETTER_OUTLET_NAMES     = SET_NAMES_CMD,
        SETTER_OUTLET_NAMES_RESPONSE = SET_NAMES_ACK,
        GETTER_NETWORK_SETTINGS = GET_NET_CMD,
        GETTER_NETWORK_SETTINGS_RESPONSE = GET_NET_ACK,
        SETTER_SERIAL_NUMBER    = SET_SERIAL_CMD,
        SETTER_SERIAL_NUMBER_RESPONSE = SET_SERIAL_ACK,
        HeartBeatOnA            = RST_HEARTBEAT_A_CMD,
        HeartBeatOnAAck         = RST_HEARTBEAT_A_ACK,
        HeartBeatOnB            = RST_HEARTBEAT_B_CMD,
        HeartBeatOnBAck         = RST_HEARTBEAT_B_ACK,
        PowerCycleOutletsByType = REBOOT_OUTLET_CMD,
        SETTER_SWITCH_OUTLET    = SWITCH_OUTLET_CMD,
        SETTER_SWITCH_OUTLET_RESPONSE = SWITCH_OUTLET_ACK,
        SET_OUTPUT_OVERRIDE     = OVERRIDE_VARS_CMD
    }

    /// <summary>
    /// Explicit layout places Integer and the four bytes on the same memory, so writing one view
    /// changes the other. On a little-endian machine Byte0 is the least significant byte: Integer
    /// 0x12345678 gives Byte0 0x78 and Byte3 0x12.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct IntBytes
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public int Integer;                 // 32bit integer

        [System.Runtime.InteropServices.FieldOffset(0)]
        public byte Byte0;

        [System.Runtime.InteropServices.FieldOffset(1)]
        public byte Byte1;

        [System.Runtime.InteropServices.FieldOffset(2)]
        public byte Byte2;

        [System.Runtime.InteropServices.FieldOffset(3)]
        public byte Byte3;

        public IntBytes(int value)
        {
            // A struct constructor must assign every field; the bytes are zeroed first and Integer
            // written last, so the overlapped bytes end up holding value rather than zero.
            this.Byte0 = this.Byte1 = this.Byte2 = this.Byte3 = 0x00;
            this.Integer = value;
        }

        /// <summary>
        /// Returns Byte3 first, so on a little-endian machine the result runs most significant byte
        /// first: 0x12345678 gives {0x12, 0x34, 0x56, 0x78}.
        /// </summary>
        public byte[] GetBytes()
        {
            return new byte[4] {
                                this.Byte3,
                                this.Byte2,
                                this.Byte1,
                                this.Byte0
                               };
        }

        /// <summary>
        /// Reads each byte as two BCD digits, high nibble tens and low nibble units, in Byte0 to
        /// Byte3 order, the reverse of GetBytes. Byte0 0x59 gives 59. Nibbles above 9 are not
        /// rejected, so 0xAB gives 10*10+11 = 111.
        /// </summary>
        public byte[] GetBCDBytes()
        {
            byte[] bytes = new byte[4];
            int byteConv = 0;

            byteConv = Byte0 & 0x0F;
            byteConv += ((Byte0 >> 4) & 0x0F) * 10;
            bytes[0] = (byte)byteConv;

            byteConv = 0;
            byteConv = Byte1 & 0x0F;
            byteConv += ((Byte1 >> 4) & 0x0F) * 10;
            bytes[1] = (byte)byteConv;

            byteConv = 0;
            byteConv = Byte2 & 0x0F;
            byteConv += ((Byte2 >> 4) & 0x0F) * 10;
            bytes[2] = (byte)byteConv;

            byteConv = 0;
            byteConv = Byte3 & 0x0F;
            byteConv += ((Byte3 >> 4) & 0x0F) * 10;
            bytes[3] = (byte)byteConv;

            return bytes;
        }

        /// <summary>
        /// Packs the decimal digits of Integer two per byte, the most significant pair into Byte0.
        /// 1234 pads to "00001234" and gives Byte0 0x00, Byte1 0x00, Byte2 0x12, Byte3 0x34.
        /// Because the bytes overlay Integer, Integer no longer holds 1234 afterwards, and
        /// GetBCDBytes then returns {0, 0, 12, 34}.
        /// </summary>
        public void ConvertToBCD()
        {
            // Expects 0 to 99,999,999; a negative value starts with '-', which Convert.ToByte
            // cannot parse, so it throws FormatException.
            string s = this.Integer.ToString();
 
            int IntLen = s.Length;
            // Padding to eight digits fills all four bytes. A value with more than eight digits is
            // left as is and only its first eight digits are packed, e.g. 123456789 packs
            // 12345678.
            while (s.Length < 8)
            {
                s = '0' + s;
            }

            int i = 0;
            const string sZero = "";
            byte bTemp = 0x00;

            bTemp = Convert.ToByte(sZero + s[i]);
            bTemp = (byte)(bTemp << 4);
            bTemp = (byte)(bTemp + Convert.ToByte(sZero + s[++i]));
            Byte0 = bTemp;

            bTemp = Convert.ToByte(sZero + s[++i]);
            bTemp = (byte)(bTemp << 4);
            bTemp = (byte)(bTemp + Convert.ToByte(sZero + s[++i]));
            Byte1 = bTemp;

            bTemp = Convert.ToByte(sZero + s[++i]);
            bTemp = (byte)(bTemp << 4);
            bTemp = (byte)(bTemp + Convert.ToByte(sZero + s[++i]));
            Byte2 = bTemp;

            bTemp = Convert.ToByte(sZero + s[++i]);
            bTemp = (byte)(bTemp << 4);
            bTemp = (byte)(bTemp + Convert.ToByte(sZero + s[++i]));
            Byte3 = bTemp;
        }

        /// <summary>
        /// Sign-extends a value held in the low iBit bits: when bit iBit-1 is set, every bit from
        /// there upward is set. With iBit 12, Integer 0xFFF becomes 0xFFFFFFFF (-1) while 0x7FF
        /// stays 2047. Meaningful for iBit 1 to 32; iBit is cast to byte first, so larger values
        /// wrap.
        /// </summary>
        public void SetSignBit(int iBit)
        {
            byte uBit = (byte)iBit;

            uint uSignBitLoc = (1U << (uBit - 1));      // 0x00000800 (test for sign bit)
            uint uMask = (UInt32.MaxValue << (uBit-1)); // 0xFFFFF800 (create our mask)

            UInt32 uTemp = uSignBitLoc & (UInt32)Integer;
            if (uTemp != 0) Integer |= (int)uMask;
        }
    }
}
