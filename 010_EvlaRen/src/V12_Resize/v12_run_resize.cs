/*
 * Wraps an OpenCL kernel that rescales an image by sampling it with linear filtering at each
 * output pixel's centre. Each sample is stored as four bytes in a plain byte buffer. Every public
 * Run and EnqueueRun overload forwards to the private run, which binds the source image and result
 * buffer and enqueues the kernel. Run waits on the resulting event, while EnqueueRun returns it so
 * the caller can chain further work.
 */
using OpenCL.Net.Extensions;
using System;
using OpenCL.Net;
using System.IO;

namespace V12_Resize
{
   public class v12_run_resize : KernelWrapperBase
   {
      public v12_run_resize( Context context ) : base( context )
      {
      }

      /* Path to kernel latest version kernel source file */
      protected override string KernelPath {
         // Resolved against the running application's base directory, so the .cl file is expected
         // in an OpenCL subfolder there.
         get { return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "OpenCL\\V12_Resize.cl" ); }
      }
      protected override string OriginalKernelPath {
         get { return "C:\\Users\\devuser\\documents\\visual studio 2013\\Projects\\EvlaRen\\EvlaRen\\OpenCL\\V12_Resize.cl"; }
      }
      /// <summary>
      /// Item (x,y) writes at (x + y*width)*4, so result needs width*height*4 bytes; for a 200x100
      /// output, item (10,5) writes at (10+5*200)*4 = 4040. Each float sample is multiplied by 255
      /// and truncated, so 0.999 is stored as 254, not 255.
      /// </summary>
      protected override string KernelSource {
         // The sampler uses normalized coordinates, so the output size comes only from the global
         // work size. For example, a 200x100 global size samples the source at the pixel centres
         // (x+0.5)/200 and (y+0.5)/100 whatever its real size is.
         get { return "const sampler_t SMPL_PREF = CLK_NORMALIZED_COORDS_TRUE |\r\n                            CLK_FILTER_LINEAR |\r\n                            CLK_ADDRESS_NONE ;\r\n\r\n__kernel void v12_run_resize (__read_only  image2d_t   source,__global      uchar*  result)\r\n{\r\n\tint2    coor = (int2)( get_global_id( 0 ), get_global_id( 1 ) );\r\n\tint2    size = (int2)( get_global_size( 0 ), get_global_size( 1 ) );\r\n\tint    index = ( coor.x + coor.y * size.x ) * 4;\r\n\r\n    float2  norm = ( convert_float2( coor ) + 0.5f ) / convert_float2( size );\r\n    float4 color = read_imagef( source, SMPL_PREF, norm );\r\n    \r\n\tresult[   index   ] = (uchar)( color.x * 255.0f );\r\n\tresult[ index + 1 ] = (uchar)( color.y * 255.0f );\r\n\tresult[ index + 2 ] = (uchar)( color.z * 255.0f );\r\n\tresult[ index + 3 ] = (uchar)( color.w * 255.0f );\r\n}\r\n"; }
      }
      protected override string KernelName {
         get { return "v12_run_resize"; }
      }


      /// <summary>
      /// The image is bound through the non-generic SetKernelArg overload and the byte buffer
      /// through the generic one. Both are rebound on every call because OpenCL captures arguments
      /// at enqueue time and the Kernel object is shared by every overload.
      /// </summary>
      Event run( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize0,
         uint globalWorkSize1 = 0,
         uint globalWorkSize2 = 0,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         uint localWorkSize2 = 0,
         params Event[] waitFor )
      {
         Cl.SetKernelArg( Kernel, 0, source );
         Cl.SetKernelArg<byte>( Kernel, 1, result );

         Event ret;
         // OpenCL requires a null wait list when the event count is zero, so an empty waitFor is
         // passed as null.
         ErrorCode err = Cl.EnqueueNDRangeKernel( commandQueue,
                                      Kernel,
                                      (uint)GetWorkDimension( globalWorkSize0, globalWorkSize1, globalWorkSize2 ),
                                      null,
                                      GetWorkSizes( globalWorkSize0, globalWorkSize1, globalWorkSize2 ),
                                      GetWorkSizes( localWorkSize0, localWorkSize1, localWorkSize2 ),
                                      (uint)waitFor.Length,
                                      waitFor.Length == 0 ? null : waitFor,
                                      out ret );
         // The error code is checked before the event is handed back.
         Cl.Check( err );
         return ret;

      }
      /// <summary>
      /// One-dimensional launch that waits for the kernel to finish, so result can be read as soon
      /// as this returns.
      /// </summary>
      public void Run( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize,
         uint localWorkSize = 0,
         params Event[] waitFor )
      {
         Event evt = run( commandQueue,
                          source,
                          result, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor );
         evt.Wait( true );
      }

      /// <summary>
      /// Same launch as the matching Run but without waiting. Pass the event in a later waitFor, or
      /// wait on it, before reading result.
      /// </summary>
      public Event EnqueueRun( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize,
         uint localWorkSize = 0,
         params Event[] waitFor )
      {
         return run( commandQueue,
                     source,
                     result, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor );

      }


      /// <summary>
      /// The natural form for this kernel: globalWorkSize0 and globalWorkSize1 are the output width
      /// and height, and they alone set the scale factor.
      /// </summary>
      public void Run( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize0,
         uint globalWorkSize1,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         params Event[] waitFor )
      {
         Event evt = run( commandQueue,
                          source,
                          result, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor );
         evt.Wait( true );
      }

      /// <summary>
      /// Non-waiting two-dimensional form; the returned event marks when result is complete.
      /// </summary>
      public Event EnqueueRun( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize0,
         uint globalWorkSize1,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         params Event[] waitFor )
      {
         return run( commandQueue,
                     source,
                     result, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor );

      }


      /// <summary>
      /// The kernel never reads dimension 2, so a depth above 1 only repeats identical writes.
      /// </summary>
      public void Run( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize0,
         uint globalWorkSize1,
         uint globalWorkSize2,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         uint localWorkSize2 = 0,
         params Event[] waitFor )
      {
         Event evt = run( commandQueue,
                          source,
                          result, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor );
         evt.Wait( true );
      }

      /// <summary>
      /// Non-waiting three-dimensional form; chain the returned event before reading result.
      /// </summary>
      public Event EnqueueRun( CommandQueue commandQueue,
         IMem source,
         IMem<byte> result,
         uint globalWorkSize0,
         uint globalWorkSize1,
         uint globalWorkSize2,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         uint localWorkSize2 = 0,
         params Event[] waitFor )
      {
         return run( commandQueue,
                     source,
                     result, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor );

      }


   }
}
