/*
 * Holds one process-wide temperature value, starting at 0, that any caller can set and read.
 */
namespace FrameControl
{
    public static class TempControl
    {        
        static int iCurrentTemp = 0;

        public static void SetTemp(int iNewTemp)
        {
            iCurrentTemp = iNewTemp;
        }

        public static int GetTemp()
        {
            return iCurrentTemp;
        }
    }
}
