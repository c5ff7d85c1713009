using System;
using OpenCL.Net;

namespace EvlaRen
{
   /// <summary>
   /// Specifies how ComputeDeviceTypes GPU and CPU should be ordered during preferred OpenCL Device selection.
   /// If the order isn't relevant then the ComputeDeviceTypes should be set to None.
   /// </summary>
   [Flags]
   public enum OpenCLDevicePreference
   {
      None = 0,
      GPU = 0x0001,
      CPU = 0x0002,
      Fallback = 0x0004,

      /// <summary>
      /// The sum equals a bitwise OR only because the flag bits do not overlap.
      /// </summary>
      GPUFallbackCPU = GPU + Fallback,
      CPUFallbackGPU = CPU + Fallback
   }
}
