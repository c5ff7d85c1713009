using System;

namespace FrameControl.Timing
{
    /// <summary>
    /// Offsets holds only PixelOffset0 to PixelOffset2, and later changes to the public fields do
    /// not update it.
    /// </summary>
    public class FrameEventArgs : System.EventArgs
    {
        // Offsets into the pattern data are in INT (32-bits) sizes
        // i.e. all the color component offsets in the pixel are either scaled by a log2, or need to be
        // multiplied by 4 to determine their byte offset
        public int PixelOffset0;
        public int PixelOffset1;
        public int PixelOffset2;
        public int PixelOffset3;

        public int[] Offsets { get; private set; }

        private static FrameEventArgs _DefaultArgs;
        /// <summary>
        /// Lazily created without locking, so concurrent first calls may create separate instances.
        /// The shared instance's public fields are writable, so changes are seen by every user.
        /// </summary>
        public static FrameEventArgs DefaultArgs
        {
            get
            {
                // a singleton
                if (_DefaultArgs == null)
                {
                    _DefaultArgs = new FrameEventArgs();
                }
                return (_DefaultArgs);
            }
        }

        public FrameEventArgs()
        {
            this.PixelOffset0 = 0;
            this.PixelOffset1 = 1;
            this.PixelOffset2 = 2;
            this.PixelOffset3 = 3;

            Offsets = new int[3];
            Offsets[0] = PixelOffset0;
            Offsets[1] = PixelOffset1;
            Offsets[2] = PixelOffset2;
        }

        public FrameEventArgs(int offset0, int offset1, int offset2, int offset3)
        {
            this.PixelOffset0 = offset0;
            this.PixelOffset1 = offset1;
            this.PixelOffset2 = offset2;
            this.PixelOffset3 = offset3;

            Offsets = new int[3];
            Offsets[0] = PixelOffset0;
            Offsets[1] = PixelOffset1;
            Offsets[2] = PixelOffset2;
        }

        /// <summary>
        /// Compares all four offsets, including PixelOffset3, which Offsets does not hold. A null
        /// argument throws.
        /// </summary>
        public bool equals(FrameEventArgs e)
        {
            bool retVal=false;
            if (e.PixelOffset0 == this.PixelOffset0 &&
                e.PixelOffset1 == this.PixelOffset1 &&
                e.PixelOffset2 == this.PixelOffset2 &&
                e.PixelOffset3 == this.PixelOffset3)
            {
                retVal=true;
            }
            return(retVal);
        }
    }
}
