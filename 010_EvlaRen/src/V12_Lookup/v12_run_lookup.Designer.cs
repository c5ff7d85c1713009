namespace V12_Lookup
{
    using OpenCL.Net;
    using OpenCL.Net.Extensions;
    
    public class v12_run_lookup : KernelWrapperBase
    {
        public v12_run_lookup(Context context) : base(context)
        {
        }
        
        protected override string KernelPath
        {
            get
            {
                return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "OpenCL\\V12_Lookup.cl");
            }
        }
        
        protected override string OriginalKernelPath
        {
            get
            {
                return "C:\\Users\\Developer\\documents\\visual studio 2013\\Projects\\EvlaRen\\EvlaRen\\OpenCL\\V12_L" +
                    "ookup.cl";
            }
        }
        
        protected override string KernelSource
        {
            get
            {
                return @"__kernel void v12_run_lookup(__global uchar*  source,__global uchar*  result,__global  uint*  lookup)
{
	
	


	uint pos = get_global_id( 0 );
	uint index = lookup[ pos ] * 4;
	uint orig = pos * 4;

	result[   orig   ] = source[   index   ];
	result[ orig + 1 ] = source[ index + 1 ];
	result[ orig + 2 ] = source[ index + 2 ];
	result[ orig + 3 ] = source[ index + 3 ];
}
";
            }
        }
        
        protected override string KernelName {
            get {
                return "v12_run_lookup";
            }
        }
        
        private Event run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1 = 0, uint globalWorkSize2 = 0, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            Cl.SetKernelArg<byte>(this.Kernel, 0, source);
            Cl.SetKernelArg<byte>(this.Kernel, 1, result);
            Cl.SetKernelArg<uint>(this.Kernel, 2, lookup);
            Event outEvent;
            ErrorCode error = Cl.EnqueueNDRangeKernel(commandQueue, this.Kernel, this.GetWorkDimension(globalWorkSize0, globalWorkSize1, globalWorkSize2), null, this.GetWorkSizes(globalWorkSize0, globalWorkSize1, globalWorkSize2), this.GetWorkSizes(localWorkSize0, localWorkSize1, localWorkSize2), ((uint)(waitFor.Length)), ((waitFor.Length == 0) 
                            ? null 
                            : waitFor), out outEvent);
            Cl.Check(error);
            return outEvent;
        }
        
        public void Run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize, uint localWorkSize = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, lookup, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize, uint localWorkSize = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, lookup, globalWorkSize, 0, 0, localWorkSize, 0, 0, waitFor);
        }
        
        public void Run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint localWorkSize0 = 0, uint localWorkSize1 = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, lookup, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint localWorkSize0 = 0, uint localWorkSize1 = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, lookup, globalWorkSize0, globalWorkSize1, 0, localWorkSize0, localWorkSize1, 0, waitFor);
        }
        
        public void Run(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint globalWorkSize2, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            Event resultEvent = this.run(commandQueue, source, result, lookup, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
            resultEvent.Wait(true);
        }
        
        public Event EnqueueRun(CommandQueue commandQueue, IMem<byte> source, IMem<byte> result, IMem<uint> lookup, uint globalWorkSize0, uint globalWorkSize1, uint globalWorkSize2, uint localWorkSize0 = 0, uint localWorkSize1 = 0, uint localWorkSize2 = 0, params Event[] waitFor)
        {
            return this.run(commandQueue, source, result, lookup, globalWorkSize0, globalWorkSize1, globalWorkSize2, localWorkSize0, localWorkSize1, localWorkSize2, waitFor);
        }
    }
}
