/*
 * Stores four channel values in one array ordered Red1, Green, Blue, Red2, not the constructor's
 * Red1, Red2, Blue, Green order; each named getter reads a fixed slot.
 */
using System.Drawing.Imaging;


namespace FrameControl
{
	public class PixelPowerRatio
	{

		private double[] colors;

		public PixelPowerRatio (double Red1, double Red2, double Blue, double Green)
		{
			colors = new double[]{Red1, Green, Blue, Red2};
		}

		public double Red1 {
			get { return colors [0]; }
		}

		public double Red2 {
			get { return colors [3]; }
		}

		public double Blue {
			get { return colors [2]; }
		}

		public double Green {
			get { return colors [1]; }
		}

		public double[] Colors {
			get{ return colors; }
			set{ colors = value; }
		}
	}
}
