/*
 * Holds a private list of PeldeRoInstallation objects, which the constructor creates empty so the
 * list is never null.
 */
using System.Collections.Generic;

namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class PeldeRoMultiSystemSetup
    {
        private List<PeldeRoInstallation> lServers;

        public PeldeRoMultiSystemSetup()
        {
            lServers = new List<PeldeRoInstallation>();
        }

        
    }
}
