/*
 * Keeps four one-byte flags for CPS100 heartbeat administration and exposes them as the payload
 * array: two global disables and two cycle-count resets, for outlets A and B. The constructor
 * copies the disable states from StatusVars and clears both reset flags, so a reset must be
 * requested explicitly after construction.
 */
using System;

namespace FrameControl.Networking.CPS100Development
{
    class CPS100HeartBeatAdmin
    {
        /// <summary>
        /// Byte 0 is disable A, byte 1 disable B, byte 2 reset A and byte 3 reset B. Setters write
        /// 1 or 0, and getters treat any non-zero byte as true.
        /// </summary>
        private byte[] Data;

        public bool GlobalDisableA
        {
            get
            {
                bool ret = false;
                if (Data[0] != 0)
                {
                    ret = true;
                }
                return ret;
            }
            set
            {
                if (value)
                {
                    Data[0] = 1;
                }
                else
                {
                    Data[0] = 0;
                }
            }
        }

        public bool GlobalDisableB
        {
            get
            {
                bool ret = false;
                if (Data[1] != 0)
                {
                    ret = true;
                }
                return ret;
            }
            set
            {
                if (value)
                {
                    Data[1] = 1;
                }
                else
                {
                    Data[1] = 0;
                }
            }
        }

        public bool ResetCycleCountA
        {
            get
            {
                bool ret = false;
                if (Data[2] != 0)
                {
                    ret = true;
                }
                return ret;
            }
            set
            {
                if (value)
                {
                    Data[2] = 1;
                }
                else
                {
                    Data[2] = 0;
                }
            }
        }

        public bool ResetCycleCountB
        {
            get
            {
                bool ret = false;
                if (Data[3] != 0)
                {
                    ret = true;
                }
                return ret;
            }
            set
            {
                if (value)
                {
                    Data[3] = 1;
                }
                else
                {
                    Data[3] = 0;
                }
            }
        }

        /// <summary>
        /// Returns the live array, not a copy, so flags set after reading Payload still change the
        /// bytes already handed out.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                return Data;
            }
        }

        /// <summary>
        /// A null StatusVars throws before any flag is set.
        /// </summary>
        public CPS100HeartBeatAdmin(StatusVars sv)
        {
            Data = new byte[4];
            if (sv != null)
            {
                GlobalDisableA = sv.HeartbeatADisabled;
                GlobalDisableB = sv.HeartbeatBDisabled;
                ResetCycleCountA = false;
                ResetCycleCountB = false;
            }
            else
            {
                throw new Exception("Status Vars cannot be null");
            }
        }
    }
}
