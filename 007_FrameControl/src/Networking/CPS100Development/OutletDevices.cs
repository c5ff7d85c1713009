/*
 * Lists the kinds of device an outlet can power, numbered 0 to 12, with NONE as zero, the default
 * value.
 */
#region Using directives
#endregion 


namespace FrameControl.Networking.CPS100Development
{ 
    public enum OutletDevices
    {
         NONE=0,
         SBC_A = 1,
         SBC_B=2,
         CABLE_MODEM=3,
        ROUTER=4,
        SWITCH_INTERNAL=5,
        SWITCH_INTERNET=6,
        WEB_CAMERA=7,
        LM100=8,
        HEATER=9,
        FAN=10,
        CPS100=11,
        SIGN_POWER_RELAY=12,
    }
}
