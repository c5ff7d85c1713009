/*
 * Holds the freeze-check options: an enabled flag that defaults to off, a notification timeout
 * that defaults to 2 hours, and a check timeout that defaults to 5 minutes. Saving writes three
 * tags without a root and stores the timespans as total milliseconds, so 5 minutes is written as
 * 300000.
 */
using System;
using FileInterface;

namespace FrameControl
{
    public class GARRAVEXAppSettings
    {
        public bool GARRAVEXAppFreezeCheck_Enabled;
        public TimeSpan GARRAVEXAppFreezeCheck_EmailTimeout;
        public TimeSpan GARRAVEXAppFreezeCheck_Timeout;

        /// <summary>
        /// This will establish default settings for the GARRAVEXApp Settings.
        /// </summary>
        public GARRAVEXAppSettings()
        {
            GARRAVEXAppFreezeCheck_EmailTimeout = TimeSpan.FromHours(2);
            GARRAVEXAppFreezeCheck_Timeout = TimeSpan.FromMinutes(5);

        }
        
        public void SaveSettingsToFile(TagReader tgLocal)
        {
            tgLocal.SaveTag("dbcappfreezecheck", GARRAVEXAppFreezeCheck_Enabled.ToString());
            tgLocal.SaveTag("dbcappfreezecheck_notification_timeout", this.GARRAVEXAppFreezeCheck_EmailTimeout.TotalMilliseconds.ToString());
            tgLocal.SaveTag("dbcappfreezecheck_timeout", GARRAVEXAppFreezeCheck_Timeout.TotalMilliseconds.ToString());
        }
    }
}
