namespace DataEnum
{
    /// <summary>
    /// Clock settings of the display board controllers. The nearest-clock searches of DIS12Controller
    /// and DIS14Controller compare the integer values, so each controller's list ascends in list order.
    /// DIS14 speeds are their MHz value; DIS12 speeds are minus their MHz value (that list runs from
    /// fastest to slowest), so no two listed clocks share a value and ToString, which the sign
    /// settings save, gives each its own name. Unknown, Calculate and Length27 are one value (27):
    /// the clock still to be worked out from the board's default. _5MHz, the sign settings' fallback,
    /// is FiveMHz.
    /// </summary>
    public enum ClockSpeed
    {
        Clock80 = -80,
        Clock40 = -40,
        Clock20 = -20,
        Clock10 = -10,
        Clock7 = -7,
        Clock5 = -5,
        Clock4 = -4,

        Length4 = 4,
        Length8 = 8,
        Length27 = 27,
        Unknown = Length27,
        Calculate = Length27,

        _5MHz = FiveMHz,
        FiveMHz = 5,
        TenMHz = 10,
        TwentyMHz = 20,
        FourtyMHz = 40,
        SixtyMHz = 60,
        EightyMHz = 80,
        HundredMHz = 100
    }

    /// <summary>
    /// LED board module types; the sign settings store them by name.
    /// </summary>
    public enum DisplayBoardType
    {
        Junk,
        P20DPD_BLU,
        P20DPD_RGB,
        P20LXY,
        P20R4,
        P34S24,
        P4LXY,
        P6LM,
        P6LXY,
        FTILE_SVC,
        SDP256,
        MasterYellow,
        DIS360x320,
        MBI5024GS_U5V5_24x16,
        MBI5025A2_U5V5C_32x16,
        MBI5025A2_U5V5C_32x32,
        MBI5025A2_U5V5C_32x32_Ispeed40,
        MBI5025A4_U5V5C_32x32_New,
        MBI5053A8_U5V5C_64x64,
        MBL5150_U5V5C_64x32,
        SC84020MLH_U5V5C_40x20
    }

    /// <summary>
    /// Driver electronics of a display board; stored by name.
    /// </summary>
    public enum DisplayBoardDriver
    {
        None,
        GLC,
        CPLD,
        DIS340,
        DIS4100,
        FPGA,
        MBI_5024GS,
        MBI_5025
    }
}

namespace DataEnum.Common.Commands
{
    /// <summary>
    /// CPS100 power controller command codes, the same codes as Communications.CommandSet.CPS100.
    /// </summary>
    public enum CPS100
    {
        /// <summary>The status reply (50 bytes of status) to the status request.</summary>
        GET_CURRENT_STATUS = (int)Communications.CommandSet.CPS100.STATUS_REQ_ACK
    }
}
