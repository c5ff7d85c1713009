/*
 * Wraps an OpenCL kernel that shrinks a source image of 4-byte pixels to half its width and
 * height. Each output pixel is built from the 3x3 neighbourhood around the top-left pixel of its
 * 2x2 source block. Source bytes pass through the g8to16 table before averaging, and the averages
 * pass through g16to8 before they are stored. Every public Run and EnqueueRun overload forwards to
 * the private run, which binds the four buffers and enqueues the kernel. Run then waits for the
 * kernel, while EnqueueRun returns the event so the caller can chain it.
 */
using OpenCL.Net.Extensions;
using System;
using OpenCL.Net;
using System.IO;

namespace V12_CalcVP
{
   public class v12_run_calcVP : KernelWrapperBase
   {
      public v12_run_calcVP( Context context ) : base( context )
      {
      }

      /* Path to kernel latest version kernel source file */
      protected override string KernelPath {
         // Resolved against the running application's base directory, so the .cl file is expected
         // in an OpenCL subfolder there.
         get { return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "OpenCL\\V12_CalcVP.cl" ); }
      }
      protected override string OriginalKernelPath {
         get { return "C:\\Users\\devuser\\documents\\visual studio 2013\\Projects\\EvlaRen\\EvlaRen\\OpenCL\\V12_CalcVP.cl"; }
      }
      /// <summary>
      /// Each work item reads nine pixels and writes four bytes in this order: z of C,T,TL,L
      /// averaged, y of C,B,BL,L, x of C,T,TR,R, then z of C,B,BR,R, each through g16to8. g8to16 is
      /// indexed by a byte, so it needs 256 entries. Each average fits a ushort, so g16to8 must
      /// cover every value up to the largest g8to16 entry.
      /// </summary>
      protected override string KernelSource {
         // Source rows hold 2*width pixels, so a 100x50 global size gives a stride of 800 bytes.
         // Item (3,2) centres on pixel (6,4) at byte 4*800+6*4 = 3224 and writes at (3+2*100)*4 =
         // 812. On column 0 or row 0 the left or top neighbours are moved onto the centre; at
         // (0,0), TL becomes -804+4+800 = 0. Right and bottom neighbours need no guard, because
         // the centre is always at an even coordinate inside a 2*width by 2*height source.
         get { return "\r\nuint4 getPixel( __global  uchar*    source,\r\n                          int       index,\r\n                __global  ushort*   g8to16 )\r\n{\r\n\treturn (uint4)( (uint)g8to16[ source[   index   ] ],\r\n\t                (uint)g8to16[ source[ index + 1 ] ],\r\n\t                (uint)g8to16[ source[ index + 2 ] ],\r\n\t                (uint)g8to16[ source[ index + 3 ] ]\r\n\t              );\r\n\r\n}\r\n\r\n__kernel void v12_run_calcVP(__global  uchar*  source,__global  uchar*  result,__global ushort*  g8to16,__global  uchar*  g16to8)\r\n{\r\n    int2  coor = (int2)( get_global_id( 0 ), get_global_id( 1 ) );\t\t\r\n\tint2  size = (int2)( get_global_size( 0 ), get_global_size( 1 ) );\t\r\n\t\r\n\t\r\n\t\r\n\t\r\n\t\r\n\r\n\tint2 vpCoor = coor * 2;\r\n\tint stride = ( size.x * 2 ) * 4;\r\n\r\n\tint index = vpCoor.y * stride + vpCoor.x * 4;\r\n\r\n\r\n\t\r\n\t\r\n\t\r\n\tint index_TL = index - stride - 4;\r\n\tint index_T  = index - stride;\r\n\tint index_TR = index - stride + 4;\r\n\t\r\n\tint index_L  = index - 4;\r\n\tint index_C  = index;\r\n\tint index_R  = index + 4;\r\n\t\r\n\tint index_BL = index + stride - 4;\r\n\tint index_B  = index + stride;\r\n\tint index_BR = index + stride + 4;\r\n\t\r\n\t\r\n\t\r\n\tif ( coor.x == 0 ) {\r\n\t\tindex_TL += 4;\r\n\t\tindex_L  += 4;\r\n\t\tindex_BL += 4;\r\n\t}\r\n\tif ( coor.y == 0 ) {\r\n\t\tindex_TL += stride;\r\n\t\tindex_T  += stride;\r\n\t\tindex_TR += stride;\r\n\t}\r\n\r\n\t\r\n\tuint4 pixel_TL = getPixel( source, index_TL, g8to16 );\r\n\tuint4 pixel_T  = getPixel( source, index_T,  g8to16 );\r\n\tuint4 pixel_TR = getPixel( source, index_TR, g8to16 );\r\n\tuint4 pixel_L  = getPixel( source, index_L,  g8to16 );\r\n\tuint4 pixel_C  = getPixel( source, index_C,  g8to16 );\r\n\tuint4 pixel_R  = getPixel( source, index_R,  g8to16 );\r\n\tuint4 pixel_BL = getPixel( source, index_BL, g8to16 );\r\n\tuint4 pixel_B  = getPixel( source, index_B,  g8to16 );\r\n\tuint4 pixel_BR = getPixel( source, index_BR, g8to16 );\r\n\t\r\n\t\r\n\tushort red1 = (ushort)( ( pixel_C.z + pixel_T.z + pixel_TL.z + pixel_L.z ) / 4 );\r\n\tushort blue = (ushort)( ( pixel_C.x + pixel_T.x + pixel_TR.x + pixel_R.x ) / 4 );\r\n\tushort gren = (ushort)( ( pixel_C.y + pixel_B.y + pixel_BL.y + pixel_L.y ) / 4 );\r\n\tushort red2 = (ushort)( ( pixel_C.z + pixel_B.z + pixel_BR.z + pixel_R.z ) / 4 );\r\n\t\r\n\t\r\n\tint indexResult = ( coor.x + coor.y * size.x ) * 4;\r\n\t\r\n\tresult[   indexResult   ] = g16to8[ red1 ];\r\n\tresult[ indexResult + 1 ] = g16to8[ gren ];\r\n\tresult[ indexResult + 2 ] = g16to8[ blue ];\r\n\tresult[ indexResult + 3 ] = g16to8[ red2 ];\r\n}\r\n"; }
      }
      protected override string KernelName {
         get { return "v12_run_calcVP"; }
      }


      /// <summary>
      /// OpenCL captures kernel arguments at enqueue time. The Kernel object is shared by every
      /// overload, so all four arguments are bound again on each call just before enqueueing.
      /// </summary>
      Event run( CommandQueue commandQueue,
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
         uint globalWorkSize0,
         uint globalWorkSize1 = 0,
         uint globalWorkSize2 = 0,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         uint localWorkSize2 = 0,
         params Event[] waitFor )
      {
         Cl.SetKernelArg<byte>( Kernel, 0, source );
         Cl.SetKernelArg<byte>( Kernel, 1, result );
         Cl.SetKernelArg<ushort>( Kernel, 2, g8to16 );
         Cl.SetKernelArg<byte>( Kernel, 3, g16to8 );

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
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
         uint globalWorkSize,
         uint localWorkSize = 0,
         params Event[] waitFor )
      {
         Event evt = run( commandQueue,
                          source,
                          result,
                          g8to16,
                          g16to8, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor );
         evt.Wait( true );
      }

      /// <summary>
      /// Same launch as the matching Run but without waiting. Pass the event in a later waitFor, or
      /// wait on it, before reading result.
      /// </summary>
      public Event EnqueueRun( CommandQueue commandQueue,
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
         uint globalWorkSize,
         uint localWorkSize = 0,
         params Event[] waitFor )
      {
         return run( commandQueue,
                     source,
                     result,
                     g8to16,
                     g16to8, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor );

      }


      /// <summary>
      /// The kernel's coordinate math is written for this two-dimensional shape: globalWorkSize0
      /// and globalWorkSize1 are the output width and height.
      /// </summary>
      public void Run( CommandQueue commandQueue,
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
         uint globalWorkSize0,
         uint globalWorkSize1,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         params Event[] waitFor )
      {
         Event evt = run( commandQueue,
                          source,
                          result,
                          g8to16,
                          g16to8, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor );
         evt.Wait( true );
      }

      public Event EnqueueRun( CommandQueue commandQueue,
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
         uint globalWorkSize0,
         uint globalWorkSize1,
         uint localWorkSize0 = 0,
         uint localWorkSize1 = 0,
         params Event[] waitFor )
      {
         return run( commandQueue,
                     source,
                     result,
                     g8to16,
                     g16to8, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor );

      }


      /// <summary>
      /// The kernel never reads dimension 2, so a depth above 1 only repeats identical writes.
      /// </summary>
      public void Run( CommandQueue commandQueue,
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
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
                          result,
                          g8to16,
                          g16to8, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor );
         evt.Wait( true );
      }

      public Event EnqueueRun( CommandQueue commandQueue,
         IMem<byte> source,
         IMem<byte> result,
         IMem<ushort> g8to16,
         IMem<byte> g16to8,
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
                     result,
                     g8to16,
                     g16to8, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor );

      }


   }
}
