/*
 * Numbers SBC events, errors, warnings and feedback from 0 to 37; every value is set explicitly,
 * so each event keeps its number even if members are reordered, which matters wherever these
 * numbers are stored or sent.
 */
#region Using directives
#endregion


namespace FrameControl
{
    public enum SBCEventIDs
     {
         /// <summary>
         /// Zero is the default for an unset value.
         /// </summary>
         UNKNOWN = 0,
         ERROR_CONTROLLER_UNRESPONSIVE = 1,
         ERROR_CONTROLLER_FAILED_CALIBRATION_TABLE_LOAD = 2,
         ERROR_CONTROLLER_FAILED_REGISTER_LOAD = 3,
         ERROR_CONTROLLER_OUTPUT_CONFLICT_DETECTED = 4,
         ERROR_NETWORK_CONNECTION_LOST = 5,
         ERROR_NETWORK_NO_INTERNET = 6,
         FEEDBACK_CONFIGTEST_FAILED = 7,
         FEEDBACK_CONFIGTEST_TIMEDOUT = 8,
         FEEDBACK_LEDTEST_FAILED = 9,
         FEEDBACK_LEDTEST_TIMEDOUT = 10,
         FEEDBACK_CABLETEST_FAILED = 11,
         FEEDBACK_POWERSUPPLY_FAILED = 12,
         TCPDEVICE_CONNECTION_FAILURE = 13,
         TCPDEVICE_PELDERO_UNRESPONSIVE = 14,
         ERROR_DBCAPP_FREEZE_NOTIFICATION = 15,
         EMAIL_SEND_SUCCESS = 16,
         EMAIL_SEND_FAIL = 17,
         NETWORK_EXTERNAL_NET_DOWN = 18,
         /// <summary>
         /// NOOP1, NOOP2 and NOOP3 fill the odd numbers 19, 21 and 23 between the network events at
         /// 18, 20, 22 and 24.
         /// </summary>
         NOOP1 = 19,
         NETWORK_SIGN_NET_DOWN = 20,
         NOOP2 = 21,
         NETWORK_INTERNET_DOWN = 22,
         NOOP3 = 23,
         NETWORK_POWER_CYCLE_INTERNET = 24,
         EXTERNAL_TEMP_UPDATED = 25,
         ERROR_NO_PHOTOCELL = 26,
         ERROR_BAD_RJ45_CABLE = 27,
         ERROR_BAD_FIRMWARE_LOADED = 28,
         ERROR_CHAIN_LENGTH_MISMATCH = 29,
         ERROR_CONTROLLER_OVERTEMP = 30,
         ALERT_CONTROLLER_RESET = 31,
         ERROR_CHAIN_ENDPOINT_UNREACHABLE = 32,
         WARNING_ETHERNET_PORT_REINIT = 33,
         WARNING_ETHERNET_PORT_JABBER = 34,
         WARNING_ETHERNET_PORT_IDLE_ERROR = 35,
         WARNING_ETHERNET_PORT_RX_ERROR = 36,
         ERROR_NO_SYSTEM_RESOURCES = 37,
     }
}
