#region Using directives
using System;
using System.Collections.Generic;
#endregion

namespace FrameControl.Timing.PostProcess
{
    /// <summary>
    /// The post-processes a driver's frames go through, in the order they were added, each with
    /// its work order (the parameters of that step).
    /// </summary>
    public class PostProcessWorkOrders
    {
        public List<KeyValuePair<Type, object>> Orders { get; private set; }

        public PostProcessWorkOrders()
        {
            Orders = new List<KeyValuePair<Type, object>>();
        }

        public void AddWorkOrder(Type PostProcess, object WorkOrder)
        {
            Orders.Add(new KeyValuePair<Type, object>(PostProcess, WorkOrder));
        }
    }

    /// <summary>
    /// Crop step: the X, Y, Width x Height area of the captured frame is kept.
    /// </summary>
    public class ExtractCaptureAreaWorkOrder
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public ExtractCaptureAreaWorkOrder(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Pixel-map step: the frame is mapped onto the sign's Width x Height pixels.
    /// </summary>
    public class PixelMapWorkOrder
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public PixelMapWorkOrder(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Names the crop step in a PostProcessWorkOrders list.
    /// </summary>
    public class ExtractCaptureAreaPostProcess
    {
    }

    /// <summary>
    /// Names the pixel-map step in a PostProcessWorkOrders list.
    /// </summary>
    public class PixelMapPostProcess
    {
    }
}
