/*
 * Value type grouping one device's IP address, port, name, description and class text.
 */
using System.Net;

namespace Communications
{
    public struct BeaconDevice
    {
        public IPAddress address;
        public string sDescription;
        public string sName;
        public string Class;
        public int Port;
    }
}
