namespace VPTest
{
    using OpenCL.Net;
    using OpenCL.Net.Extensions;
    
    public class VPCalc : KernelWrapperBase
    {
        public VPCalc(Context context) : base(context)
        {
        }
        
        protected override string KernelPath
        {
            get
            {
                return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "OpenCL\\VPTest.cl");
            }
        }
        
        protected override string OriginalKernelPath
        {
            get
            {
                return "C:\\Users\\Developer\\documents\\visual studio 2013\\Projects\\EvlaRen\\EvlaRen\\OpenCL\\VPTest" +
                    ".cl";
            }
        }
        
        protected override string KernelSource
        {
            get
            {
                return @"uint4 getPixel(__global  uchar*    source,
                          int       index,
                __global  ushort*   g8to16 )
{
	return (uint4)( (uint)g8to16[ source[   index   ] ],
	                (uint)g8to16[ source[ index + 1 ] ],
	                (uint)g8to16[ source[ index + 2 ] ],
	                (uint)g8to16[ source[ index + 3 ] ]
	              );

}

__kernel void VPCalc(__global  uchar*    source,__global  uchar*    result,__global  ushort*   g8to16,__global  uchar*    g16to8)
{
    int2 coorResult = (int2)( get_global_id( 0 ), get_global_id( 1 ) );
	int2 coorSource = coorResult * 2;
	int width = get_global_size( 0 );
	int height = get_global_size( 1 );
	
	int index = 4 * ( coorSource.x + ( coorSource.y * width * 2 ) );
	int stride = width * 8;

	
	
	
	int index_TL = index - stride - 4;
	int index_T  = index - stride;
	int index_TR = index - stride + 4;
	
	int index_L  = index - 4;
	int index_C  = index;
	int index_R  = index + 4;
	
	int index_BL = index + stride - 4;
	int index_B  = index + stride;
	int index_BR = index + stride + 4;
	
	
	
	if ( coorSource.x == 0 ) {
		index_TL += 4;
		index_L  += 4;
		index_BL += 4;
	}
	if ( coorSource.y == 0 ) {
		index_TL += stride;
		index_T  += stride;
		index_TR += stride;
	}

	
	uint4 pixel_TL = getPixel( source, index_TL, g8to16 );
	uint4 pixel_T  = getPixel( source, index_T,  g8to16 );
	uint4 pixel_TR = getPixel( source, index_TR, g8to16 );
	uint4 pixel_L  = getPixel( source, index_L,  g8to16 );
	uint4 pixel_C  = getPixel( source, index_C,  g8to16 );
	uint4 pixel_R  = getPixel( source, index_R,  g8to16 );
	uint4 pixel_BL = getPixel( source, index_BL, g8to16 );
	uint4 pixel_B  = getPixel( source, index_B,  g8to16 );
	uint4 pixel_BR = getPixel( source, index_BR, g8to16 );
	
	
	ushort red1 = (ushort)( ( pixel_C.z + pixel_T.z + pixel_TL.z + pixel_L.z ) >> 2 );
	ushort blue = (ushort)( ( pixel_C.x + pixel_T.x + pixel_TR.x + pixel_R.x ) >> 2 );
	ushort gren = (ushort)( ( pixel_C.y + pixel_B.y + pixel_BL.y + pixel_L.y ) >> 2 );
	ushort red2 = (ushort)( ( pixel_C.z + pixel_B.z + pixel_BR.z + pixel_R.z ) >> 2 );
	
	
	int indexResult = 4 * ( coorResult.x + ( coorResult.y * width ) );
	
	result[   indexResult   ] = g16to8[ red1 ];
	result[ indexResult + 1 ] = g16to8[ gren ];
	result[ indexResult + 2 ] = g16to8[ blue ];
	result[ indexResult + 3 ] = g16to8[ red2 ];
}













";
            }
        }
        
        protected override string KernelName {
            get {
                return "VPCalc";
            }
        }
        
        private Event run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize0, uint globalWorkSize1 = 0, uint globalWorkSize2 = 0, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            Cl.SetKernelArg<byte>(this.Kernel, 0, source);
            Cl.SetKernelArg<byte>(this.Kernel, 1, result);
            Cl.SetKernelArg<ushort>(this.Kernel, 2, g8to16);
            Cl.SetKernelArg<byte>(this.Kernel, 3, g16to8);
            Event outEvent;
            ErrorCode error = Cl.EnqueueNDRangeKernel(commandQueue, this.Kernel, this.GetWorkDimension(globalWorkSize0, globalWorkSize1, globalWorkSize2), null, this.GetWorkSizes(globalWorkSize0, globalWorkSize1, globalWorkSize2), this.GetWorkSizes(localWorkSize0, localWorkSize1, localWorkSize2), ((uint)(waitFor.Length)), ((waitFor.Length == 0) 
                            ? null 
                            : waitFor), out outEvent);
            Cl.Check(error);
            return outEvent;
        }
        
        public void Run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize, uint localWorkSize = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, g8to16, g16to8, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize, uint localWorkSize = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, g8to16, g16to8, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
        }
        
        public void Run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize0, uint globalWorkSize1, uint localWorkSize0 = 0, uint localWorkSize1 = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, g8to16, g16to8, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize0, uint globalWorkSize1, uint localWorkSize0 = 0, uint localWorkSize1 = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, g8to16, g16to8, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
        }
        
        public void Run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize0, uint globalWorkSize1, uint globalWorkSize2, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, g8to16, g16to8, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, uint globalWorkSize0, uint globalWorkSize1, uint globalWorkSize2, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, g8to16, g16to8, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
        }
    }
}
