/*
 * Keeps one multicast SignEventHandler delegate per SBCEventIDs value. Callers add or remove
 * handlers for an ID, and InvokeEvent calls every handler registered for that ID with the given
 * sender and arguments.
 */
using System;

namespace FrameControl
{
    public class SignSettingsEvents
    {
        private SignEventHandler[] lEvents;

        public SignSettingsEvents()
        {
            // Each slot is reached by casting an ID to int, and the array length is the number of
            // enum values.
            Array arrEvents = Enum.GetValues(typeof(SBCEventIDs));
            int iEvents = arrEvents.GetLength(0);
            lEvents = new SignEventHandler[iEvents];
        }
        public void Register_Handler(SBCEventIDs ID, SignEventHandler eh)
        {
            // A slot starts as null, and += on it creates the delegate. -= removes one matching
            // handler.
            lEvents[(int)ID] += eh;
        }
        public void Unregister_Handler(SBCEventIDs ID, SignEventHandler eh)
        {
            lEvents[(int)ID] -= eh;
        }
        public void InvokeEvent(SBCEventIDs ID, Object sender, SignEventArgs e)
        {
            if (lEvents.Length >= (int)ID)
            {
                if (lEvents[(int)ID] != null)
                {
                    lEvents[(int)ID](sender, e);
                }
            }
        }
    }

}
