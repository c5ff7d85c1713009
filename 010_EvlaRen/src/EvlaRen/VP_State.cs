/*
 * Holds one job's source bytes, device buffer, kernel event and result.
 */
using OpenCL.Net;
namespace EvlaRen
{
   public struct VP_State
   {
      public byte[] source;
      public IMem<byte> data;
      public OpenCL.Net.Event kernelRun;
      public byte[] result;
         
   }
}
