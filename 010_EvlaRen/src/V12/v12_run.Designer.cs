namespace V12
{
    using OpenCL.Net;
    using OpenCL.Net.Extensions;
    
    public class v12_run : KernelWrapperBase
    {
        public v12_run(Context context) : base(context)
        {
        }
        
        protected override string KernelPath
        {
            get
            {
                return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "OpenCL\\V12.cl");
            }
        }
        
        protected override string OriginalKernelPath
        {
            get
            {
                return "C:\\Users\\Developer\\documents\\visual studio 2013\\Projects\\EvlaRen\\EvlaRen\\OpenCL\\V12.c" +
                    "l";
            }
        }
        
        protected override string KernelSource
        {
            get
            {
                return @"
const sampler_t SMPL_PREF = CLK_NORMALIZED_COORDS_TRUE |
                            CLK_FILTER_LINEAR |
                            CLK_ADDRESS_NONE ;

void setPixel( uchar* source,
                 int  index,
              float4  value )
{
	source[   index   ] = (uchar)( 255.0f * value.x ); 
	source[ index + 1 ] = (uchar)( 255.0f * value.y ); 
	source[ index + 2 ] = (uchar)( 255.0f * value.z ); 
	source[ index + 3 ] = (uchar)( 255.0f * value.w ); 
}

uint4 getPixel( __global  uchar*    source,
                          int       index,
                __global  ushort*   g8to16 )
{
	return (uint4)( (uint)g8to16[ source[   index   ] ],
	                (uint)g8to16[ source[ index + 1 ] ],
	                (uint)g8to16[ source[ index + 2 ] ],
	                (uint)g8to16[ source[ index + 3 ] ]
	              );

}


__kernel void v12_run(__read_only  image2d_t  source,__global      uchar*  result,__global     ushort*  g8to16,__global      uchar*  g16to8,__global       uint*  lookup)
{
	int2  coor = (int2)( get_global_id( 0 ), get_global_id( 1 ) );		
	int2  size = (int2)( get_global_size( 0 ), get_global_size( 1 ) );	
	int  index = ( coor.x + coor.y * size.x << 1 ) << 2;				
	int stride = size.x << 3;

	
	
	__local uchar* resized[ size.x * size.y << 2 ];

	
	float4    color = read_imagef( source, SMPL_PREF, convert_float2( coor ) / convert_float2( size ) );
	setPixel( resized, index, color );

	
	barrier( CLK_LOCAL_MEM_FENCE );
	

	
	
	
	
	int index_TL = index - stride - 4;
	int index_T  = index - stride;
	int index_TR = index - stride + 4;
	int index_L  = index - 4;
	int index_C  = index;
	int index_R  = index + 4;
	int index_BL = index + stride - 4;
	int index_B  = index + stride;
	int index_BR = index + stride + 4;
	
	
	if ( coor.x == 0 ) {
		index_TL += 4;
		index_L  += 4;
		index_BL += 4;
	}
	if ( coor.y == 0 ) {
		index_TL += stride;
		index_T  += stride;
		index_TR += stride;
	}

	
	uint4 pixel_TL = getPixel( resized, index_TL, g8to16 );
	uint4 pixel_T  = getPixel( resized, index_T,  g8to16 );
	uint4 pixel_TR = getPixel( resized, index_TR, g8to16 );
	uint4 pixel_L  = getPixel( resized, index_L,  g8to16 );
	uint4 pixel_C  = getPixel( resized, index_C,  g8to16 );
	uint4 pixel_R  = getPixel( resized, index_R,  g8to16 );
	uint4 pixel_BL = getPixel( resized, index_BL, g8to16 );
	uint4 pixel_B  = getPixel( resized, index_B,  g8to16 );
	uint4 pixel_BR = getPixel( resized, index_BR, g8to16 );

	
	ushort red1 = (ushort)( ( pixel_C.z + pixel_T.z + pixel_TL.z + pixel_L.z ) >> 2 );
	ushort blue = (ushort)( ( pixel_C.x + pixel_T.x + pixel_TR.x + pixel_R.x ) >> 2 );
	ushort gren = (ushort)( ( pixel_C.y + pixel_B.y + pixel_BL.y + pixel_L.y ) >> 2 );
	ushort red2 = (ushort)( ( pixel_C.z + pixel_B.z + pixel_BR.z + pixel_R.z ) >> 2 );
	
	

	
	int indexResult = lookup[ ( coor.x + coor.y * size.x ) << 4 ];
	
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
                return "v12_run";
            }
        }
        
        private Event run(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1 = 0, uint globalWorkSize2 = 0, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            Cl.SetKernelArg(this.Kernel, 0, source);
            Cl.SetKernelArg<byte>(this.Kernel, 1, result);
            Cl.SetKernelArg<ushort>(this.Kernel, 2, g8to16);
            Cl.SetKernelArg<byte>(this.Kernel, 3, g16to8);
            Cl.SetKernelArg<uint>(this.Kernel, 4, lookup);
            Event outEvent;
            ErrorCode error = Cl.EnqueueNDRangeKernel(commandQueue, this.Kernel, this.GetWorkDimension(globalWorkSize0, globalWorkSize1, globalWorkSize2), null, this.GetWorkSizes(globalWorkSize0, globalWorkSize1, globalWorkSize2), this.GetWorkSizes(localWorkSize0, localWorkSize1, localWorkSize2), ((uint)(waitFor.Length)), ((waitFor.Length == 0) 
                            ? null 
                            : waitFor), out outEvent);
            Cl.Check(error);
            return outEvent;
        }
        
        public void Run(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize, uint localWorkSize = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, g8to16, g16to8, lookup, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize, uint localWorkSize = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, g8to16, g16to8, lookup, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
        }
        
        public void Run(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint localWorkSize0 = 0, uint localWorkSize1 = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, g8to16, g16to8, lookup, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint localWorkSize0 = 0, uint localWorkSize1 = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, g8to16, g16to8, lookup, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
        }
        
        public void Run(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint globalWorkSize2, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, g8to16, g16to8, lookup, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem source, IMem<byte> result, IMem<ushort> g8to16, IMem<byte> g16to8, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint globalWorkSize2, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, g8to16, g16to8, lookup, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
        }
    }
}
