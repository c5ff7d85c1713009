/*
 * Folder choices: Default is 0, PVFolder1 through PVFolder5 are 1 to 5.
 */
#region Using Statements
#endregion

namespace FrameControl.Timing
{
    public enum PVFolderOption
    {
        Default,
        PVFolder1,
        PVFolder2,
        PVFolder3,
        PVFolder4,
        PVFolder5,
    }
}
