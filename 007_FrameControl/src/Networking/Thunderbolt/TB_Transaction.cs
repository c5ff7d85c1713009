/*
 * Groups TB_Segment objects into one transaction, starting with an empty list.
 */
using System.Collections.Generic;

namespace FrameControl.Networking.Thunderbolt
{
    public class TB_Transaction
    {
        public List<TB_Segment> Segments;

        public TB_Transaction()
        {

            this.Segments = new List<TB_Segment>();
        }
    }
}
