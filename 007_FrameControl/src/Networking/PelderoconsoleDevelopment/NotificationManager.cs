/*
 * Declares an EmailServer field that its empty constructor leaves at null.
 */
using Emailer;
 
namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class NotificationManager
    {
        EmailServer eServer;

        public NotificationManager()
            : base()
        {
           
        }

    }
}
