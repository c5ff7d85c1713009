#region Using directives
using System;
#endregion


namespace FrameControl.Networking.CPS100Development
{
    /// <summary>
    /// Each outlet is one bit, so a set is their OR; e.g. OutletA|OutletC is 5, and ALL is every
    /// bit.
    /// </summary>
    public enum OutletID
    {
        //These are the master outlets 1-4. Range is out of [1..8] because there is controller commands 
        //for power off and power cycle of a single outlet (i.e. 2) on electrially connected outlets (6)
        OutletA=1,  //SBC_A 
        OutletB=2,  //SBC_B 
        OutletC=4,  //Router
        OutletD=8,  //Switch Internal
        OutletE=16,  //Cable Modem
        OutletF=32, //LM100 Bluetooth Module
        OutletG=64, //Weather Camera
        OutletH=128,
        None=0,
        ALL=255,  //Be careful with this one, used by controller to mean apply to all
    }
}
