/*
 * Slides a bitmap leftward one pixel per GetNextStep call, from just past the sign's right edge
 * until it has fully left the left edge.
 */
using System.Drawing;

namespace FrameControl
{
    public class LayerEffectTravel : LayerEffects
    {
        private int iTravelX;
        private int iTravelY;
        public LayerEffectTravel(int iDirection, Bitmap bmNewSource, int iNewX, int iNewY, int iSignWidth, int iSignHeight)
        {
            bmSource = bmNewSource;
            iTravelX = iSignWidth + 1;
            iTravelY = iNewY;
            iSourceX = iNewX;
            iSourceY = iNewY;
            iCanvasWidth = iSignWidth;
            iCanvasHeight = iSignHeight;
            oReturn = new object[5];
        }

        public override object[] GetNextStep()
        {
            oReturn[0] = "Travel";
            oReturn[1] = new Bitmap(bmSource);
            // After StartAnimation sets width + 1, this pre-decrement puts the first frame at x =
            // width.
            oReturn[2] = --iTravelX;
            oReturn[3] = iTravelY;

            // E.g. 10-wide canvas, 3-wide bitmap: x runs 10 down to -3; reaching -4 ends the pass
            // and returns the source position.
            if (iTravelX < -bmSource.Width)
            {
                // Looping
                bMoreFrames = false;
                iTravelX = iCanvasWidth + 1;
                oReturn[2] = iSourceX;
                iTravelY = iSourceY;
            }
            oReturn[4] = bMoreFrames;

            return oReturn;
        }

        public override void StartAnimation()
        {
            bAnimationDone = false;
            bMoreFrames = true;
            iTravelX = iCanvasWidth + 1;
            iTravelY = iSourceY;
        }
    }
}
