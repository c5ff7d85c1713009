/*
 * Exposes a private SignSettingsData field through the read-only Settings property; the empty
 * constructor leaves that field null, so Settings returns null.
 */
using FileInterface;



namespace FrameControl.Networking.PelderoconsoleDevelopment
{
    public class PeldeRoInstallation
    {
        private SignSettingsData ssdSettings;
        
        public SignSettingsData Settings
        {
            get
            {
                return ssdSettings;
            }
        }

        public PeldeRoInstallation()
        {
            
        }
    }
}
