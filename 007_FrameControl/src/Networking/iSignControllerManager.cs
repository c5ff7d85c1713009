/*
 * Contract for loading a frame bitmap into chosen faces, sending those buffers and sending sync.
 */
#region Using directives
#endregion

namespace FrameControl.Networking
{
    public interface iSignControllerManager
    {
        void LoadFrameBuffer(VPBitmap vpFrame, FaceNumber fnFaces);
        void SendFrameBuffer(FaceNumber fnFaces);
        void SendSync(FaceNumber fnFaces);
    }
}
