/*
 * Estimates how much power a bitmap would draw and turns that into a dimmer byte, where 255 means
 * no dimming. The constructor stores a gamma table, per-channel power ratios and advanced options,
 * and both methods read them. Each method takes the raw bytes four per pixel and maps every
 * channel byte through the gamma table. It sums the results per channel and divides by the full-on
 * reference for the frame. It then weights each channel by its ratio and compares the total load
 * against a headroom or target value.
 */
namespace FrameControl
{
    public class PowerConsumption
    {
        private double MaxtotalOn;
        private uint[] iGammaTable;
        private PixelPowerRatio pixelRatio;
        private double targetRatio;
        private AdvancedOptionsData aod;
        public PowerConsumption(uint[] GammaTable, PixelPowerRatio ratio, AdvancedOptionsData AdvancedOptions)
        {
            iGammaTable = GammaTable;
            pixelRatio = ratio;
            targetRatio = AdvancedOptions.dDPLTargetPercent;
            // This is the per-channel full-on reference, and every raw byte indexes the table, so
            // it needs at least 256 entries.
            MaxtotalOn = GammaTable[255];

            aod = AdvancedOptions;
        }

        public byte CalculateDimmerVP(VPBitmap bitmapIn)
        {
            byte[] RawData = bitmapIn.GetRawData();

            //get ALL totals
            double[] totals = new double[4];
            for (int i = 0; i < 4; i++)
            {
                double _totals = 0;
                // A stride of 4 starting at offset i visits one byte position of each pixel, so
                // totals[i] sums a single channel over the whole frame.
                for (int j = i; j < RawData.Length; j += 4)
                {
                    _totals += iGammaTable[RawData[j]];
                }
                totals[i] = _totals;
            }

            //find the CTC-22 totals
            //each total is between 0 and 1
            double fCriticalReference = MaxtotalOn * ((double)bitmapIn.Width * (double)bitmapIn.Height);

            double TotalRed1 = (totals[0] / fCriticalReference);
            double TotalGreen = (totals[1] / fCriticalReference);
            double TotalBlue = (totals[2] / fCriticalReference);
            double TotalRed2 = (totals[3] / fCriticalReference);

            // ErrorPercent is added to each ratio before weighting, which raises the estimated
            // load.
            TotalRed1 *= pixelRatio.Red1 + aod.ErrorPercent;
            TotalRed2 *= pixelRatio.Red2 + aod.ErrorPercent;
            TotalGreen *= pixelRatio.Green + aod.ErrorPercent;
            TotalBlue *= pixelRatio.Blue + aod.ErrorPercent;

            double TotalCTC22 = TotalRed1 + TotalRed2 + TotalGreen + TotalBlue;

            // With a headroom of 0.5 and a load of 0.8, percent is 0.625 and the result is 159. A
            // lighter load clamps to 1, which gives 255.
            double percent = aod.CurrentHeadRoomPercent / TotalCTC22;
            if (percent > 1)
            {
                percent = 1;
            }

            double iCurrentPercent = percent;

            // The cast truncates the fraction, so 159.375 becomes 159.
            byte ReturnDimmerValue = (byte)(iCurrentPercent * 255);

            return ReturnDimmerValue;
        }


        public byte CalculateDimmer1(VPBitmap bitmapIn)
        {
            byte[] RawData = bitmapIn.GetRawData();

            //get ALL totals
            double[] totals = new double[3];
            // Only the first three byte positions are summed here, and the fourth byte of each
            // pixel is ignored.
            for (int i = 0; i < 3; i++)
            {
                double _totals = 0;
                for (int j = i; j < RawData.Length; j += 4)
                {
                    _totals += iGammaTable[RawData[j]];
                }
                totals[i] = _totals;
            }

            //find the CTC-22 totals
            //each total is between 0 and 1
            double fCriticalReference = MaxtotalOn * bitmapIn.Width * bitmapIn.Height;

            double TotalRed1 = (totals[0] / fCriticalReference) * pixelRatio.Red1;
            double TotalGreen = (totals[1] / fCriticalReference) * pixelRatio.Green;
            double TotalBlue = (totals[2] / fCriticalReference) * pixelRatio.Blue;
            double TotalCTC22 = TotalRed1 + TotalGreen + TotalBlue;
            byte bDimmerReduceValue = 255;//do not reduce

            // With a target of 0.6 and a load of 0.8, the result is 255 × 0.75, which truncates to
            // 191.
            if (TotalCTC22 > targetRatio)
            {
                // Scales 255 by the ratio of target to load, so the dimmed load meets the target;
                // the ratio stays below 1 here.
                bDimmerReduceValue = (byte)(255 * (targetRatio / TotalCTC22));
            }

            return bDimmerReduceValue;
        }
    }
}
