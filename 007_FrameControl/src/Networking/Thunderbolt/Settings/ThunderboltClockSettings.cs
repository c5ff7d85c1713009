namespace FrameControl.Networking.Thunderbolt.Settings
{
	/// <summary>
	/// Thunderbolt has settable clocks to reduce noise or change image update properities.
	/// 
	/// Normal ones are: 8Mhz and 8Mhz.
	/// </summary>
	public class ThunderboltClockSettings
	{
		/// <summary>
		/// Stays 0 only until the constructors call SetDefaults.
		/// </summary>
		private int _GCLockMHz = 0;
		/// <summary>
		/// LED/TLC video acceleration noise control, range: 2,4,8,10,16,21
		/// </summary>
		public int GClockMHz
		{
			get { return _GCLockMHz; }
			set
			{
				// Snaps the value down to the nearest supported frequency at or below it, with
				// anything below 4 becoming 2. The exact values 4, 8, 10, 16 and 21 are kept as
				// they are. Examples: 9 becomes 8, 20 becomes 16, 3 or -5 becomes 2, and 50
				// becomes 21.
				var intTemp = value;
				if (intTemp > 21)
				{
					intTemp = 21;
				}
				else if ((intTemp > 16) && (intTemp < 21))
				{
					intTemp = 16;
				}
				else if ((intTemp > 10) && (intTemp < 16))
				{
					intTemp = 10;
				}
				else if ((intTemp > 8) && (intTemp < 10))
				{
					intTemp = 8;
				}
				else if ((intTemp > 4) && (intTemp < 8))
				{
					intTemp = 4;
				}
				else if (intTemp < 4)
				{
					intTemp = 2;
				}
				_GCLockMHz = intTemp;
			}
		}

		/// <summary>
		/// Stays 0 only until the constructors call SetDefaults.
		/// </summary>
		private int _DClockMHz = 0;
		/// <summary>
		/// Data ouput source clock frequency, range: 1,2,4,8,12,18,21
		/// </summary>
		public int DClockMHz
		{
			get { return _DClockMHz; }
			set
			{
				// Snaps the value down to the nearest supported frequency at or below it, with
				// anything below 2 becoming 1. The exact values 2, 4, 8, 12, 18 and 21 are kept as
				// they are. Examples: 13 becomes 12, 3 becomes 2, 0 becomes 1, and 30 becomes 21.
				var intTemp = value;
				if (intTemp > 21)
				{
					intTemp = 21;
				}
				else if ((intTemp > 18) && (intTemp < 21))
				{
					intTemp = 18;
				}
				else if ((intTemp > 12) && (intTemp < 18))
				{
					intTemp = 12;
				}
				else if ((intTemp > 8) && (intTemp < 12))
				{
					intTemp = 8;
				}
				else if ((intTemp > 4) && (intTemp < 8))
				{
					intTemp = 4;
				}
				else if ((intTemp > 2) && (intTemp < 4))
				{
					intTemp = 2;
				}
				else if (intTemp < 2)
				{
					intTemp = 1;
				}
				_DClockMHz = intTemp;
			}
		}

		/// <summary>
		/// Translation of Gclock frequency to register value.
		/// </summary>
		public int GClockRegisterValue
		{
			get
			{
				//  G_CLOCK:      2MHz  4MHz  8MHz  10MHz  16MHz   21MHz
				//  CSR =			28	  14	7	  5		  3		  2

				var intOut = 7;
				// The setter keeps GClockMHz within 2, 4, 8, 10, 16 and 21, so each stored value
				// hits a case. The fallback of 7 is the 8 MHz value.
				switch (GClockMHz)
				{
					case 2:
						intOut = 28;
						break;

					case 4:
						intOut = 14;
						break;

					case 8:
						intOut = 7;
						break;

					case 10:
						intOut = 5;
						break;

					case 16:
						intOut = 3;
						break;

					case 21:
						intOut = 2;
						break;

					default:
						intOut = 7;
						break;
				}

				return intOut;
			}
		}

		/// <summary>
		/// Translation of data clock frequency to timing register 1.
		/// </summary>
		public int DClockTSU
		{
			get
			{
				//   DCLK_SEL:   1MHz 2MHz 4MHz 8MHz 12MHz 18MHz 21MHz
				//   TSU   =     32   16   8    4    2     2     2

				var intOut = 2;
				// The setter keeps DClockMHz within the listed frequencies, so each stored value
				// hits a case. Every value from 12 MHz up shares a TSU of 2.
				switch (DClockMHz)
				{
					case 1:
						intOut = 32;
						break;

					case 2:
						intOut = 16;
						break;

					case 4:
						intOut = 8;
						break;

					case 8:
						intOut = 4;
						break;

					case 12:
						intOut = 2;
						break;

					case 18:
						intOut = 2;
						break;

					case 21:
						intOut = 2;
						break;

					default:
						intOut = 2;
						break;
				}

				return intOut;
			}
		}

		/// <summary>
		/// Translation of data clock frequency to timing register 2.
		/// </summary>
		public int DClockTPH
		{
			get
			{
				//   DCLK_SEL:   1MHz 2MHz 4MHz 8MHz 12MHz 18MHz 21MHz
				//   TPH       = 64   32   16   7    4     2     2   

				var intOut = 4;
				// The fallback of 4 is the 12 MHz value.
				switch (DClockMHz)
				{
					case 1:
						intOut = 64;
						break;

					case 2:
						intOut = 32;
						break;

					case 4:
						intOut = 16;
						break;

					case 8:
						intOut = 7;
						break;

					case 12:
						intOut = 4;
						break;

					case 18:
						intOut = 2;
						break;

					case 21:
						intOut = 2;
						break;

					default:
						intOut = 4;
						break;
				}

				return intOut;
			}
		}

		/// <summary>
		/// Translation of data clock frequency to timing register 3.
		/// </summary>
		public int DClockTPL
		{
			get
			{
				//   DCLK_SEL:   1MHz 2MHz 4MHz 8MHz 12MHz 18MHz 21MHz
				//   TPL       = 32   16   8    4    2     1     0   

				var intOut = 2;
				// TPL halves with each step up in frequency and reaches 0 at 21 MHz.
				switch (DClockMHz)
				{
					case 1:
						intOut = 32;
						break;

					case 2:
						intOut = 16;
						break;

					case 4:
						intOut = 8;
						break;

					case 8:
						intOut = 4;
						break;

					case 12:
						intOut = 2;
						break;

					case 18:
						intOut = 1;
						break;

					case 21:
						intOut = 0;
						break;

					default:
						intOut = 2;
						break;
				}

				return intOut;
			}
		}

		/// <summary>
		/// Reduce flicker on video and save power, number of tack times to hold off on the clock pulse.
		/// </summary>
		public int PreScan { get; set; }

		/// <summary>
		/// Holdoff counted after the scan, paired with PreScan. It defaults to 200.
		/// </summary>
		public int PostScan { get; set; }

		/// <summary>
		/// This allows the cards to turn on their clocks a few cycles ahead of time.  This results in a calmer power profile.
		/// </summary>
		public byte VSync_Holdoff { get; set; }

		/// <summary>
		/// Sets affiliated default values.
		/// </summary>
		public ThunderboltClockSettings()
		{
			SetDefaults();
		}

		/// <summary>
		/// Sets affiliated default values.
		/// </summary>
		private void SetDefaults()
		{
			//Sane defaults if we have some weird settings issue.
			GClockMHz = 8;
			// Setting the clocks through their setters keeps even the defaults within the
			// supported ranges.
			DClockMHz = 8;
			PreScan = 20;
			PostScan = 200;
			VSync_Holdoff = 40;
		}

		/// <summary>
		/// Read in settings from xml.
		/// </summary>
		/// <param name="Reader"></param>
		public ThunderboltClockSettings(FileInterface.TagReaderDataTypes Reader)
		{
			// Defaults go first so that any tag missing from the file keeps a usable value.
			SetDefaults();

			//Create temporary boolean.
			var booDone = false;

			//We have to loop through this file!
			while (!booDone)
			{
				//Is the next tag valid?
				booDone = !Reader.ReadNextTag();

				//Capture results...
				var trResults = Reader.Results;

				// Unrecognised tags are skipped without warning. An invalid result or the end of
				// the stream ends reading, just as "/clock_settings" does.
				if (trResults.ResultValid)
				{
					//Convert...
					if (trResults.Tag.Equals("/clock_settings"))
					{
						booDone = true;
					}
					else if (trResults.Tag.Equals("g_clock_mhz"))
					{
						// Values read from the file pass through the setter, so an unsupported
						// frequency is snapped rather than rejected.
						GClockMHz = trResults.IntResult;
					}
					else if (trResults.Tag.Equals("d_clock_mhz"))
					{
						DClockMHz = trResults.IntResult;
					}
					else if (trResults.Tag.Equals("prescan"))
					{
						PreScan = trResults.IntResult;
					}
					else if (trResults.Tag.Equals("postscan"))
					{
						PostScan = trResults.IntResult;
					}
					else if (trResults.Tag.Equals("vsync_holdoff"))
					{
						// The cast keeps only the low byte. For example, 300 is stored as 44.
						VSync_Holdoff = (byte)trResults.IntResult;
					}
				}
				else
				{
					booDone = true;
				}
			}
		}

		/// <summary>
		/// Save XML and/or image settings to disk.
		/// </summary>
		/// <param name="trReader"></param>
		public void Save(FileInterface.TagReader trReader)
		{
			//Open spec...
			trReader.SaveTagRoot("clock_settings", true);

			// Tags can come in any order because the reader matches each one by name.
			trReader.SaveTag("g_clock_mhz", GClockMHz.ToString());
			trReader.SaveTag("d_clock_mhz", DClockMHz.ToString());
			trReader.SaveTag("prescan", PreScan.ToString());
			trReader.SaveTag("postscan", PostScan.ToString());
			trReader.SaveTag("vsync_holdoff", VSync_Holdoff.ToString());

			//Close spec...
			trReader.SaveTagRoot("clock_settings", false);
		}
	}
}
