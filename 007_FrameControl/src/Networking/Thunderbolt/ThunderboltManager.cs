/*
 * Implements iSignControllerManager for Thunderbolt with three entry points: loading a VPBitmap
 * frame, sending the frame buffer and sending a sync, each addressed by a FaceNumber selection.
 */
using System;

using FrameControl.Networking.Thunderbolt.Settings;

namespace FrameControl.Networking.Thunderbolt
{
    public class ThunderboltManager : iSignControllerManager
    {
        public void LoadFrameBuffer(VPBitmap vpFrame, FaceNumber fnFaces)
        {
            throw (new NotImplementedException());
        }

        public void SendFrameBuffer(FaceNumber fnFaces)
        {
            throw (new NotImplementedException());
        }

        public void SendSync(FaceNumber fnFaces)
        {
            throw (new NotImplementedException());
        }



    }
}
