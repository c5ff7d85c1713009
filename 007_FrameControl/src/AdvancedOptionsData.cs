/*
 * Holds a sign's advanced options as public fields that callers read and write directly, with
 * defaults set partly by field initializers and partly by the constructor. Fields that neither
 * sets keep the C# defaults (false, 0 or null); for example FeedbackEmailHost and
 * bCalibrationTable start as null. BitColor12 presents the integer i12BitColor as a bool. The
 * remaining read-only properties derive ratios from the d-prefixed measurements, each expressed
 * against dDPLWhite or against the span from dDPLBlack to dDPLWhite.
 */
using System;
using System.Collections.Generic;

using DataEnum;
using Microsoft.Win32;

namespace FrameControl
{
	public class AdvancedOptionsData
	{
		public bool UseOpenCL = false;
		public bool		Feedback;
		public int		FeedbackTimespan = 0;
		public List<string> FeedbackToEmailAddress;
		public bool		bFeedbackEmail;
		public int		iFeedbackEmailPort;
		public string	FeedbackEmailHost;
		public string	FeedbackEmailUsername;
		public string	FeedbackEmailPassword;
		public string	FeedbackEmailFrom;
        public TimeSpan EmailReportFrequency;
        public bool bFeedbackSSL;
        public bool bAccurateFrameSync = false;
        public bool BroadcastFrameSync;

        public Calibration.CalibrationTable bCalibrationTable;
		
		public bool		RenderToScreen = false;
		public int		RenderToScreenX = 0;
		public int		RenderToScreenY = 0;
		public int      ScreenNumberToRake;
		public bool     ScreenRakeWholeScreen;
        public int      ByteNanosecondDelay;
        public bool     ThrottleEnabled;

		public bool		ParallelOutput = false;

        public int CableStatusThreshold;
        public TimeSpan ResetInternetPowerTimeout = TimeSpan.FromMinutes(3);

		/// <summary>
		/// Field initializers such as FeedbackTimespan = 0 and ResetInternetPowerTimeout of three
		/// minutes run before this body, so both sets of defaults are in place once construction
		/// ends.
		/// </summary>
		public AdvancedOptionsData()
		{
			// Only this list is created up front, so callers can add recipients without a null
			// check, while the other feedback strings stay null until set.
			FeedbackToEmailAddress = new List<string>();
			EmailReportFrequency = TimeSpan.FromDays(1);
            ScreenRakeWholeScreen = false;
            BroadcastFrameSync = true;
            ByteNanosecondDelay = 100;
            ThrottleEnabled = true;
            CableStatusThreshold = 10;
            WebCamURI = @"http://192.168.0.51:81/SnapshotJPEG?Resolution=320x240&Quality=1";
            WebCamPictureEnabled = false;
            AutoConfigRefresh = false;
            ConfigRefreshTimeout = TimeSpan.FromHours(2);
            // The reported dimmer range defaults to 0 through 255, separate from iDimmerMinimum
            // and iDimmerMax, which keep 0.
            DimmerReportedMin = 0;
            DimmerReportedMax = 255;
            ControllerDataACKEnabled = false;
            GClockDoublerEnabled = true;
		}
        /// <summary>
        /// These fields are declared after the constructor but are still assigned by it, because
        /// declaration order does not limit assignment inside a constructor.
        /// </summary>
        public string WebCamURI;
        public bool WebCamPictureEnabled;

        public bool AutoConfigRefresh;
        public TimeSpan ConfigRefreshTimeout;

        public bool RegisterLoading;

        public int iRedValue;
        public int iGreenValue;
        public int iBlueValue;

        public int iYellowValue;
        public int i12BitColor;

        public bool bDynamicPowerLimit;
        public double dDPLRed;
        public double dDPLGreen;
        public double dDPLBlue;
        public double dDPLBlack;
        public double dDPLWhite;
        public double dDPLTargetCurrent;
        public double dDPLYellow;
        public int iCalBypass;

        public bool ControllerDataACKEnabled;

        public bool GClockDoublerEnabled;

        public int PCReset;

        public bool GlobalDimmer;
        public int iDimmerMinimum;
        public int iDimmerMax;
        public int DimmerReportedMax;
        public int DimmerReportedMin;

        /// <summary>
        /// Any positive i12BitColor reads as true and zero or negative reads as false; the setter
        /// normalizes to 1 or 0, so storing 5 reads true and assigning true stores 1.
        /// </summary>
        public bool BitColor12
        {
            get
            {
                bool Result = false;

                if (i12BitColor > 0)
                {
                    Result = true;
                }

                return Result;
            }
            set
            {
                if (value == true)
                {
                    i12BitColor = 1;
                }
                else
                {
                    i12BitColor = 0;    
                }
            }
        }

        public double dDPLRedPercent
        {
            get
            {
                return (dDPLRed - dDPLBlack) / dDPLWhite /2;
            }
        }

        /// <summary>
        /// Worked example: green 30, black 10, white 200 gives (30 - 10) / 200 = 0.1; with
        /// dDPLWhite at zero, double division yields infinity or NaN rather than throwing.
        /// </summary>
        public double dDPLGreenPercent
        {
            get
            {
                return (dDPLGreen - dDPLBlack) / dDPLWhite;
            }
        }
        
        public double dDPLBluePercent
        {
            get
            {
                return (dDPLBlue - dDPLBlack) / dDPLWhite;
            }
        }

        public double dDPLTargetPercent
        {
            get
            {
                return dDPLTargetCurrent/ dDPLWhite;
            }
        }

        public double dDPLBlackPercent
        {
            get
            {
                return dDPLBlack / dDPLWhite;
            }
        }

        /// <summary>
        /// Private; CurrentHeadRoomPercent uses it as the numerator.
        /// </summary>
        double CurrentHeadRoom
        {
            get
            {
                return dDPLTargetCurrent - dDPLBlack ;
            }
        }

        /// <summary>
        /// Example: target 150, black 10, white 210 gives (150 - 10) / (210 - 10) = 0.7; if white
        /// equals black the denominator is zero and the result is infinity or NaN.
        /// </summary>
        public double CurrentHeadRoomPercent
        {
            get
            {
                return CurrentHeadRoom / MaxPossibleCurrentFromImage;
            }
        }

        double MaxPossibleCurrentFromImage
        {
            get
            {
                return dDPLWhite - dDPLBlack;
            }
        }

        /// <summary>
        /// Black is subtracted three times because it is included once in each of the three channel
        /// readings. Example: red 70, green 80, blue 50, black 10, white 200 gives 1 - 170 / 190 ≈
        /// 0.105, and the result is 0 only when the channels sum exactly to white plus two blacks.
        /// </summary>
        public double ErrorPercent
        {
            get
            {
                double dError = 1 - (dDPLRed + dDPLGreen + dDPLBlue - dDPLBlack * 3) / (dDPLWhite - dDPLBlack);
                return dError;
            }
        }
	}
}
