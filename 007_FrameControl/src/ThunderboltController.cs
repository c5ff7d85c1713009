/*
 * Controller subtype that adds only a settable byte FaceID.
 */
using System.Net.Sockets;

namespace FrameControl
{
    public class ThunderboltController : Controller
    {
        public byte FaceID { get; set; }
    }
}
