/*
 * Formats the current local time as the culture's short date and short time, separated by a space.
 */
using System;

namespace FrameControl
{
    public static class Timestamp
    {
        public static string GetTimeStamp()
        {
            string sReturn = "";

            DateTime dtNow = System.DateTime.Now;
            sReturn = dtNow.ToShortDateString() + " " + dtNow.ToShortTimeString();

            return sReturn;
        }
    }
}
