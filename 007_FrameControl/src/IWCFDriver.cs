/*
 * Declares a sign event delegate and a WCF service contract for sending one raw frame as bytes.
 */
#region Using directives
using System.ServiceModel;
#endregion

namespace FrameControl
{
    public delegate void SignEventHandler(object sender, SignEventArgs e);
}

namespace FrameControl.Timing
{
    [ServiceContract]
    public interface IWCFPeldeRoDriver
    {
        [OperationContract]
        void SendRawFrame(byte[] data);

    }
}
