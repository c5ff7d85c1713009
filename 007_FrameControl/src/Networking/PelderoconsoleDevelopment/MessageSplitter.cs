/*
 * Public class with no state or behavior beyond an empty constructor.
 */
namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class MessageSplitter
    {
        public MessageSplitter()
        {
        }
    }
}
