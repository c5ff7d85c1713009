/*
 * Holds command codes 0 to 17, whose explicit values fix each command's number, and progress or
 * failure states for an unzip operation.
 */
#region Using directives
using System.Linq;
#endregion


namespace FrameControl.Networking.PelderoconsoleDevelopment.SBCCommands
{
    public enum EnvControl
    {
        NOOP = 0,
        ENABLE_FRAME_OUTPUT_ON = 1,
        ENABLE_FRAME_OUTPUT_OFF = 2,
        RESTART_PELDERO = 3,
        REINIT_PELDERO = 4,
        SEND_CONTROLLER_REGISTERS = 5,
        SEND_TEST_EMAIL = 6,
        TURN_FRAME_RAKE_ON = 7,
        TURN_FRAME_RAKE_OFF = 8,
        FORCE_FRAME_OUTPUT_ON = 9,
        FORCE_FRAME_OUTPUT_OFF = 10,
        CLEAR_CLIENT_FILE_HANDLE = 11,
        DELETE_UNUSED_MESSAGES = 12,
        ENABLE_ERROR_STATUS_REPORTING = 13,
        CONTROLLER_FORCE_REGISTER_LOAD = 14,
        PING = 15, //Status requested from the console - send back a print from the controller
        SAVE_CALIBRATION_TABLES = 16,
        DISCARD_CALIBRATION_CHANGES = 17,
    }

    /// <summary>
    /// Members take implicit values from 0, so UNKOWN is the default and each later state counts up
    /// by one; inserting a member shifts every value after it.
    /// </summary>
    public enum UnZipFileFlag
    {
        UNKOWN,
        IN_PROGRESS,
        COMPLETED,
        FAILURE_CORRUPT_ZIP_FILE,
        FAILURE_CANNOT_WRITE_FILE,
        FAILURE_ZIP_NOT_FOUND,
        GENERAL_ERROR,
    }
}
