#region Using directives
#endregion

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    /// <summary>
    /// NONE is 0, so an unset role field reads as NONE.
    /// </summary>
    public enum SBCRole
    {
        NONE = 0,
        MASTER = 1, //peldero is acting as sync device to send to other devices (including sync)
        SENDER = 2, //sevcom is simply sending frame buffers.
        BACKUP=3,   //peldero is backing up another. Backup tells incoming send can be ignored or tallied for weird situations.
    }
}
