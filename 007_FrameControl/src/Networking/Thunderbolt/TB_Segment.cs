/*
 * Collects packets as ArraySegments, each wrapping a whole caller array without copying it, so
 * later changes to that array show up in the list.
 */
using System;
using System.Collections.Generic;

namespace FrameControl.Networking.Thunderbolt
{
    public class TB_Segment
    {
        private Communication.TBEndpoint endpoint;
        public List<ArraySegment<byte>> Packets;
        public TB_Segment()
        {
            this.Packets = new List<ArraySegment<byte>>();
        }

        public void AddPacket(byte[] data)
        {
            ArraySegment<byte> a = new ArraySegment<byte>(data);
            this.Packets.Add(a);
        }

 

    }
}
