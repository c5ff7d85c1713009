/*
 * Holds one device's recorder and display settings as thirteen unsigned values and moves them
 * between three forms: a 52-byte array built by Raw, a TCP reply payload parsed by LoadValues, and
 * named tags read by LoadSettings and written by Save. Two of the values, RECFlags and DISPFlags,
 * are bit sets, and most boolean properties read or change one bit in them. The phase bits in
 * RECFlags are changed together through the SetTo*Phase methods. InternalValues fixes a single
 * field order that Raw, LoadValues, Equals and the copy constructor all follow, so a field added
 * to one of them must go into all of them at the same position.
 */
using System;
using Communications;
using TCPCommunications = Communications.TCPCommunications;
using CommandSet = Communications.CommandSet;
using FileInterface;

namespace FrameControl.Networking.LM100Development
{
    /// <summary>
    /// Plain container with no locking; all members read and write the private fields directly.
    /// </summary>
    public class LM100RecordReg
    {
        /// <summary>
        /// Recorder bit set: bits 0 to 2 (0x1, 0x2, 0x4) select phases A, B and C, bits 3 to 6
        /// (0x08 to 0x40) are the four Log* switches, and bit 14 (0x4000) is EnableRecorder.
        /// </summary>
        private uint _RECFlags;
        /// <summary>
        /// Display bit set: bits 9 to 15 (0x0200 to 0x8000) back ShowRecords, ShowClock, ShowVAR,
        /// ShowWatts, ShowAmps, ShowVolts and EnableDisplay.
        /// </summary>
        private uint _DISPFlags;

        private uint _sag_trip_volts;
        private uint _sag_recover_volts;

        private uint _peak_trip_volts;
        private uint _peak_recover_volts;

        private uint _nominal_line_volts;

        private uint _peak_current_trip;
        private uint _peak_recover_current;

        private uint _peak_trip_watts;
        private uint _peak_recover_watts;

        /// <summary>
        /// The two percent fields are carried by Raw, LoadValues and InternalValues, but they have
        /// no public property and are not part of the tag set used by LoadSettings and Save.
        /// </summary>
        private uint _sag_volt_percent;
        private uint _peak_volt_percent;

        /// <summary>
        /// Builds a new array on each read: the thirteen values in InternalValues order, four bytes
        /// each, giving 13 × 4 = 52 bytes, with no header and no length prefix.
        /// </summary>
        public byte[] Raw
        {
            get
            {
                CommandSet.IntBytes iB = new CommandSet.IntBytes();

                int iRunPosition = 0;
                    
                // Size must stay at 4 × the number of values written below, or the writes overrun
                // the array or leave unused zero bytes at its end.
                byte [] bOut = new byte[52];

                iB.Integer = (int)this._RECFlags;

                // Each value is written Byte3 first down to Byte0, the same order LoadValues reads
                // them back in, so the two stay compatible.
                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;

                iB.Integer = (int)this._DISPFlags;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;




                // Goes through the public property, which returns the same backing field, so the
                // bytes match the other fields' handling.
                iB.Integer = (int)this.sag_trip_volts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;

                iB.Integer = (int)this.sag_recover_volts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;





                iB.Integer = (int)this._peak_trip_volts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;

                iB.Integer = (int)this._peak_recover_volts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;




                iB.Integer = (int)this._nominal_line_volts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;




                iB.Integer = (int)this._peak_current_trip;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;

                iB.Integer = (int)this._peak_recover_current;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;




                iB.Integer = (int)this._peak_trip_watts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;

                iB.Integer = (int)this._peak_recover_watts;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;




                iB.Integer = (int)this._sag_volt_percent;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;

                iB.Integer = (int)this._peak_volt_percent;

                bOut[iRunPosition++] = iB.Byte3;
                bOut[iRunPosition++] = iB.Byte2;
                bOut[iRunPosition++] = iB.Byte1;
                bOut[iRunPosition++] = iB.Byte0;


                // Example: a default instance with only DISPFlags = 0xFE01 and everything else
                // zero gives bytes 4 to 7 as IntBytes lays out 0xFE01 from Byte3 to Byte0, and
                // zeros in all other positions.
                return bOut;
            }
        }


        /// <summary>
        /// Setting this replaces every recorder bit at once, including the phase bits and
        /// EnableRecorder, so callers that change one switch should use the matching boolean
        /// property.
        /// </summary>
        public uint RECFlags
        {
            get { return _RECFlags; }
            set { _RECFlags = value; }
        }
        public uint DISPFlags
        {
            get { return _DISPFlags; }
            set { _DISPFlags = value; }
        }

        public uint sag_trip_volts
        {
            get { return _sag_trip_volts; }
            set { _sag_trip_volts = value; }
        }
        public uint sag_recover_volts
        {
            get { return _sag_recover_volts; }
            set { _sag_recover_volts = value; }
        }
        public uint peak_trip_volts
        {
            get { return _peak_trip_volts; }
            set { _peak_trip_volts = value; }
        }
        public uint peak_recover_volts
        {
            get { return _peak_recover_volts; }
            set { _peak_recover_volts = value; }
        }
        public uint nominal_line_volts
        {
            get { return _nominal_line_volts; }
            set { _nominal_line_volts = value; }
        }
        /// <summary>
        /// Same field as Peak_Trip_Current, so a write through either name shows up through both.
        /// </summary>
        public uint PeakCurrent
        {
            get { return _peak_current_trip; }
            set { _peak_current_trip = value; }
        }
        /// <summary>
        /// Each display getter masks one bit and tests for non-zero, and each setter ORs the bit in
        /// or ANDs with the mask that has only that bit cleared, for example 0x8000 and 0x7FFF.
        /// </summary>
        public bool EnableDisplay
        {
            get { return Convert.ToBoolean(this._DISPFlags & 0x8000); }
            set
            {
                   if(value == true)   this._DISPFlags |= 0x8000;
                   else this._DISPFlags &= 0x7FFF;
            }
        }
        public bool ShowVolts
        {
            get { return Convert.ToBoolean(_DISPFlags & 0x4000); }
            set
            {
                if (value == true)  this._DISPFlags |= 0x4000;
                else this._DISPFlags &= 0xBFFF;
            }
        }
        /// <summary>
        /// Bit 3 of RECFlags. The setters in this group go through RECFlags and not the field,
        /// which has the same effect.
        /// </summary>
        public bool LogVoltSag
        {
            get
            {
                bool bOut = Convert.ToBoolean(this.RECFlags & 0x0008);
                return bOut;
            }
            set
            {
                // Example: RECFlags 0x0001 with value true gives 0x0009; setting false afterwards
                // ANDs with 0xFFF7 and returns it to 0x0001.
                if (value == true) this.RECFlags |= 0x0008;
                else this.RECFlags &= 0xFFF7;
            }
        }
        public bool LogVoltPeak
        {
            get
            {
                bool bOut = Convert.ToBoolean(this.RECFlags & 0x0010);
                return bOut;
            }
            set
            {
                if (value == true) this.RECFlags |= 0x0010;
                else this.RECFlags &= 0xFFEF;
            }
        }
        public bool LogCurrentPeak
        {
            get
            {
                bool bOut = Convert.ToBoolean(this.RECFlags & 0x0020);
                return bOut;
            }
            set
            {
                if (value == true) this.RECFlags |= 0x0020;
                else this.RECFlags &= 0xFFDF;
            }
        }
        public bool LogPowerPeak
        {
            get
            {
                bool bOut = Convert.ToBoolean(this.RECFlags & 0x0040);
                return bOut;
            }
            set
            {
                if (value == true) this.RECFlags |= 0x0040;
                else this.RECFlags &= 0xFFBF;
            }
        }

        /// <summary>
        /// Bit 14 of RECFlags. It uses the same mask value as ShowVolts, but that one is in
        /// DISPFlags, so the two never affect each other.
        /// </summary>
        public bool EnableRecorder
        {
            get
            {
                bool bOut = Convert.ToBoolean(this.RECFlags & 0x4000);
                return bOut;
            }
            set
            {
                if (value == true) this.RECFlags |= 0x4000;
                else this.RECFlags &= 0xBFFF;

                
            }
        }




        /// <summary>
        /// Bits 13 down to 9 of DISPFlags follow the same set and clear pattern as EnableDisplay.
        /// </summary>
        public bool ShowAmps
        {
            get { return Convert.ToBoolean(this._DISPFlags & 0x2000); }
            set
            {
                if (value == true) this._DISPFlags |= 0x2000;
                else this._DISPFlags &= 0xDFFF;
            }
        }
        public bool ShowWatts
        {
            get { return Convert.ToBoolean(this._DISPFlags & 0x1000); }
            set
            {
                if (value == true) this._DISPFlags |= 0x1000;
                else this._DISPFlags &= 0xEFFF;
            }
        }
        public bool ShowVAR
        {
            get { return Convert.ToBoolean(this._DISPFlags & 0x0800); }
            set
            {
                if (value == true) this._DISPFlags |= 0x0800;
                else this._DISPFlags &= 0xF7FF;
            }
        }
        public bool ShowClock
        {
            get { return Convert.ToBoolean(this._DISPFlags & 0x0400); }
            set
            {
                if (value == true) this._DISPFlags |= 0x0400;
                else this._DISPFlags &= 0xFBFF;
            }
        }
        public bool ShowRecords
        {
            get { return Convert.ToBoolean(this._DISPFlags & 0x0200); }
            set
            {
                if (value == true) this._DISPFlags |= 0x0200;
                else this._DISPFlags &= 0xFDFF;
            }
        }

        public uint Peak_Trip_Watts
        {
            get { return _peak_trip_watts; }
            set { _peak_trip_watts = value; }
        }
        public uint Peak_Recover_Watts
        {
            get { return _peak_recover_watts; }
            set { _peak_recover_watts = value; }
        }
        /// <summary>
        /// Duplicate accessor for the field behind PeakCurrent.
        /// </summary>
        public uint Peak_Trip_Current
        {
            get { return _peak_current_trip; }
            set { _peak_current_trip = value; }
        }
        public uint Peak_Recover_Current
        {
            get { return _peak_recover_current; }
            set { _peak_recover_current = value; }
        }
        
        /// <summary>
        /// Read-only ratio of peak trip volts to nominal line volts, as a percent. Example: 132
        /// trip over 120 nominal gives 132 / 120 × 100 = 110.0, returned as 110.
        /// </summary>
        public int VoltagePeakPercent
        {
            get
            {
                int iOut = 0;
                double dPercent = (double)this._peak_trip_volts / (double)this._nominal_line_volts * 100.00D;

                // The int cast drops any fraction rather than rounding, so 126 / 120 × 100 = 105.0
                // gives 105 and 131 / 120 × 100 ≈ 109.17 gives 109.
                iOut = (int) dPercent;

                return iOut;
            }
        }

        /// <summary>
        /// Single-bit readers used by Save so that each phase is stored as its own boolean tag.
        /// </summary>
        private bool bPhaseA { get { return Convert.ToBoolean(this.RECFlags & 0x0001); } }
        private bool bPhaseB { get { return Convert.ToBoolean(this.RECFlags & 0x0002); } }
        private bool bPhaseC { get { return Convert.ToBoolean(this.RECFlags & 0x0004); } }


        /// <summary>
        /// True only for the exact pattern A on, B off, C off. B alone, or no phase at all, makes
        /// all three phase properties false.
        /// </summary>
        public bool SinglePhase
        {
            get
            {
                bool bOut = false;
                bool bA = Convert.ToBoolean(this.RECFlags & 0x0001);
                bool bB = Convert.ToBoolean(this.RECFlags & 0x0002);
                bool bC = Convert.ToBoolean(this.RECFlags & 0x0004);

                

                if (bA == true && bB == false && bC == false) bOut = true;

                return bOut;
            }
        }
        /// <summary>
        /// True only for A and B on with C off; a pattern such as A and C without B matches none of
        /// the three.
        /// </summary>
        public bool TwoPhase
        {
            get
            {
                bool bOut = false;
                bool bA = Convert.ToBoolean(this.RECFlags & 0x0001);
                bool bB = Convert.ToBoolean(this.RECFlags & 0x0002);
                bool bC = Convert.ToBoolean(this.RECFlags & 0x0004);


                if (bA == true && bB == true && bC == false) bOut = true;

                return bOut;
            }
        }
        /// <summary>
        /// True only when all three phase bits are set.
        /// </summary>
        public bool ThreePhase
        {
            get
            {
                bool bOut = false;
                bool bA = Convert.ToBoolean(this.RECFlags & 0x0001);
                bool bB = Convert.ToBoolean(this.RECFlags & 0x0002);
                bool bC = Convert.ToBoolean(this.RECFlags & 0x0004);


                if (bA == true && bB == true && bC == true) bOut = true;

                return bOut;
            }
        }


        /// <summary>
        /// Fixed order snapshot shared by Raw, LoadValues, Equals and the copy constructor: flags
        /// first, then sag, peak volts, nominal, current, watts and the two percents.
        /// </summary>
        private uint[] InternalValues
        {
            get
            {
                uint[] iValues = new uint[13];

                iValues[0] = this._RECFlags;
                iValues[1] = this._DISPFlags;
                iValues[2] = this._sag_trip_volts;
                iValues[3] = this._sag_recover_volts;
                iValues[4] = this._peak_trip_volts;
                iValues[5] = this._peak_recover_volts;
                iValues[6] = this._nominal_line_volts;
                iValues[7] = this._peak_current_trip;
                iValues[8] = this._peak_recover_current;
                iValues[9] = this._peak_trip_watts;
                iValues[10] = this._peak_recover_watts;
                iValues[11] = this._sag_volt_percent;
                iValues[12] = this._peak_volt_percent;

                return iValues;
            }
            set
            {
                // Assigns the fields from consecutive array indexes, in the same order the getter
                // fills them.
                if (value != null || value.Length != 13)
                {
                    int iRunPosition = 0;

                    this._RECFlags = value[iRunPosition++];
                    this._DISPFlags = value[iRunPosition++];
                    this._sag_trip_volts = value[iRunPosition++];
                    this._sag_recover_volts = value[iRunPosition++];
                    this._peak_trip_volts = value[iRunPosition++];
                    this._peak_recover_volts = value[iRunPosition++];
                    this._nominal_line_volts = value[iRunPosition++];
                    this._peak_current_trip = value[iRunPosition++];
                    this._peak_recover_current = value[iRunPosition++];
                    this._peak_trip_watts = value[iRunPosition++];
                    this._peak_recover_watts = value[iRunPosition++];
                    this._sag_volt_percent = value[iRunPosition++];
                    this._peak_volt_percent = value[iRunPosition++];
                }
                else
                {
                    this._RECFlags = 0;
                    this._DISPFlags = 0;
                    this._sag_trip_volts = 0;
                    this._sag_recover_volts = 0;
                    this._peak_trip_volts = 0;
                    this._peak_recover_volts = 0;
                    this._nominal_line_volts = 0;
                    this._peak_current_trip = 0;
                    this._peak_recover_current = 0;
                    this._peak_trip_watts = 0;
                    this._peak_recover_watts = 0;
                    this._sag_volt_percent = 0;
                    this._peak_volt_percent = 0;
                    
                }
            }
        }
        /// <summary>
        /// 0xFE01 sets DISPFlags bits 15 down to 9, so every display property starts true. Bit 0 is
        /// also set, and no property here reads it. RECFlags starts at zero, so no phase, log or
        /// recorder bit is set.
        /// </summary>
        public LM100RecordReg()
        {
            this._DISPFlags = 0xFE01;
            
        }
        /// <summary>
        /// Copies by value through the InternalValues array, so the new instance shares no state
        /// with lmCopy.
        /// </summary>
        public LM100RecordReg(LM100RecordReg lmCopy)
        {
            this.InternalValues = lmCopy.InternalValues;
        }

        /// <summary>
        /// Clears only the three phase bits and then sets the wanted pattern, leaving all other
        /// recorder bits intact. Example: 0x4007 AND 0xFFFFFFF8 gives 0x4000, and OR 0x0001 gives
        /// 0x4001.
        /// </summary>
        public void SetToSinglePhase()
        {
            this.RECFlags &= (0xFFFFFFF8);
            this.RECFlags |= 0x0001;
        }
        public void SetToTwoPhase()
        {
            this.RECFlags &= (0xFFFFFFF8);
            this.RECFlags |= 0x0003;
        }
        public void SetToThreePhase()
        {
            this.RECFlags &= (0xFFFFFFF8);
            this.RECFlags |= 0x0007;
        }

        /// <summary>
        /// Fills the fields from a reply whose command is SignGetRecordFlag. It throws for a null
        /// packet, for any other command, or for a payload too short for the first six values.
        /// </summary>
        public void LoadValues(TCPCommunications.TCPPacket tcp)
        {
            if (tcp != null)
            {
                CommandSet.LM100 lmCommand = (CommandSet.LM100)tcp.Command;

                if (lmCommand == CommandSet.LM100.SignGetRecordFlag)
                {
                    CommandSet.IntBytes iB = new CommandSet.IntBytes();
                    // The values start 14 bytes (0xE) into the payload; the bytes before that
                    // offset are not read here.
                    int iRunPosition = 0xE;
                    byte[] bArray = tcp.Payload;

                    // 24 bytes covers the six required values, RECFlags through
                    // peak_recover_volts, so the payload must be at least 14 + 24 = 38 bytes.
                    if (bArray == null || bArray.Length < iRunPosition + 24) throw new Exception("Invalid packet length: " + lmCommand.ToString());

                    iB.Byte3 = bArray[iRunPosition++];
                    iB.Byte2 = bArray[iRunPosition++];
                    iB.Byte1 = bArray[iRunPosition++];
                    iB.Byte0 = bArray[iRunPosition++];

                    this._RECFlags = (uint)iB.Integer;

                    iB.Byte3 = bArray[iRunPosition++];
                    iB.Byte2 = bArray[iRunPosition++];
                    iB.Byte1 = bArray[iRunPosition++];
                    iB.Byte0 = bArray[iRunPosition++];

                    this._DISPFlags = (uint)iB.Integer;

                    iB.Byte3 = bArray[iRunPosition++];
                    iB.Byte2 = bArray[iRunPosition++];
                    iB.Byte1 = bArray[iRunPosition++];
                    iB.Byte0 = bArray[iRunPosition++];

                    this._sag_trip_volts = (uint)iB.Integer;

                    iB.Byte3 = bArray[iRunPosition++];
                    iB.Byte2 = bArray[iRunPosition++];
                    iB.Byte1 = bArray[iRunPosition++];
                    iB.Byte0 = bArray[iRunPosition++];

                    this._sag_recover_volts = (uint)iB.Integer;

                    iB.Byte3 = bArray[iRunPosition++];
                    iB.Byte2 = bArray[iRunPosition++];
                    iB.Byte1 = bArray[iRunPosition++];
                    iB.Byte0 = bArray[iRunPosition++];

                    this._peak_trip_volts = (uint)iB.Integer;

                    iB.Byte3 = bArray[iRunPosition++];
                    iB.Byte2 = bArray[iRunPosition++];
                    iB.Byte1 = bArray[iRunPosition++];
                    iB.Byte0 = bArray[iRunPosition++];

                    this._peak_recover_volts = (uint)iB.Integer;

                    // Each later value is read only if four more bytes remain. A shorter payload
                    // stops the reads at that point, and the remaining fields keep their previous
                    // values.
                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._nominal_line_volts = (uint)iB.Integer;
                    }
                    // A payload that ends before the current value sets peak_current_trip to 99
                    // instead. Example: a 42-byte payload reads nominal_line_volts from bytes 38
                    // to 41, then gets 99 here and leaves the remaining five fields unchanged.
                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._peak_current_trip = (uint)iB.Integer;
                    }
                    else this._peak_current_trip = 99;
                    

                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._peak_recover_current = (uint)iB.Integer;
                    }




                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._peak_trip_watts = (uint)iB.Integer;
                    }

                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._peak_recover_watts = (uint)iB.Integer;
                    }




                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._sag_volt_percent = (uint)iB.Integer;
                    }

                    if (bArray.Length >= iRunPosition + 4)
                    {
                        iB.Byte3 = bArray[iRunPosition++];
                        iB.Byte2 = bArray[iRunPosition++];
                        iB.Byte1 = bArray[iRunPosition++];
                        iB.Byte0 = bArray[iRunPosition++];

                        this._peak_volt_percent = (uint)iB.Integer;
                    }
                    

                }
                else throw new Exception("Invalid packet: " + lmCommand.ToString());
            }
            else throw new Exception("Cannot load null packet");
        }

        /// <summary>
        /// Returns true only when all thirteen values in InternalValues match. A null argument
        /// gives false. The loop exits at the first mismatch.
        /// </summary>
        public bool Equals(LM100RecordReg b)
        {
            LM100RecordReg a = this;
            bool bOut = false;

            if (b != null)
            {
                int iCurrentEntry = 0;
                bool bDone = false;

                uint[] iA = a.InternalValues;
                uint[] iB = b.InternalValues;

                while (iCurrentEntry < iA.Length && bDone == false)
                {
                    if (iA[iCurrentEntry] != iB[iCurrentEntry]) bDone = true;

                    iCurrentEntry++;
                }

                bOut = !bDone;
            }

            return bOut;
        }
        /// <summary>
        /// Reads tags until the closing "/lm100_rec_reg" tag or until the reader runs out. Fields
        /// whose tags are missing keep their current values. Tags it does not recognise are
        /// ignored.
        /// </summary>
        public void LoadSettings(TagReaderDataTypes Reader)
        {
            bool bDone = false;
            bool bPA = false;
            bool bPB = false;
            bool bPC = false;

            while (bDone == false)
            {
                // When ReadNextTag reports no more tags, the current result is still checked once
                // before the loop ends.
                bDone = !Reader.ReadNextTag();

                TagResults tgResult = Reader.Results;

                if (tgResult.ResultValid == true)
                {
                    // Phase tags only set locals here, because the three bits have to be applied
                    // together after the loop.
                    if (tgResult.Tag.Equals(@"/lm100_rec_reg")) bDone = true;

                    else if (tgResult.Tag.Equals(@"_phase_a")) bPA = tgResult.BoolResult;
                    else if (tgResult.Tag.Equals(@"_phase_b")) bPB = tgResult.BoolResult;
                    else if (tgResult.Tag.Equals(@"_phase_c")) bPC = tgResult.BoolResult;

                    else if (tgResult.Tag.Equals(@"_dispflags")) _DISPFlags = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_sag_trip_volts")) _sag_trip_volts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_sag_recover_volts")) _sag_recover_volts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_peak_trip_volts")) _peak_trip_volts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_peak_recover_volts")) _peak_recover_volts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_nominal_line_volts")) _nominal_line_volts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_peak_current_trip")) _peak_current_trip = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_peak_recover_current")) _peak_recover_current = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_peak_trip_watts")) _peak_trip_watts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_peak_recover_watts")) _peak_recover_watts = (uint)tgResult.IntResult;
                    else if (tgResult.Tag.Equals(@"_volt_sag")) this.LogVoltSag = tgResult.BoolResult;
                    else if (tgResult.Tag.Equals(@"_volt_peak")) this.LogVoltPeak = tgResult.BoolResult;
                    else if (tgResult.Tag.Equals(@"_current_peak")) this.LogCurrentPeak = tgResult.BoolResult;
                    else if (tgResult.Tag.Equals(@"_power_peak")) this.LogPowerPeak = tgResult.BoolResult;
                    else if (tgResult.Tag.Equals(@"_recorder_enabled")) this.EnableRecorder = tgResult.BoolResult;
                }
            }

            // Any pattern other than A alone or A with B, including no phase tags at all, becomes
            // three phase.
            if (bPA == true && bPB == false && bPC == false) SetToSinglePhase();
            else if (bPA == true && bPB == true && bPC == false) SetToTwoPhase();
            else SetToThreePhase();

        }
        /// <summary>
        /// Writes an opening root tag, one tag per setting, and a closing root tag, in the form
        /// LoadSettings reads back. RECFlags is written as separate booleans, so only the phase,
        /// log and recorder bits are kept.
        /// </summary>
        public void Save(TagReader tgLocal)
        {
            tgLocal.SaveTagRoot(@"lm100_rec_reg", true);

            tgLocal.SaveTag(@"_phase_a", bPhaseA.ToString());
            tgLocal.SaveTag(@"_phase_b", bPhaseB.ToString());
            tgLocal.SaveTag(@"_phase_c", bPhaseC.ToString());

            // DISPFlags is stored as one number, so all of its bits are restored together.
            tgLocal.SaveTag(@"_dispflags", _DISPFlags.ToString());

            tgLocal.SaveTag(@"_sag_trip_volts", _sag_trip_volts.ToString());
            tgLocal.SaveTag(@"_sag_recover_volts", sag_recover_volts.ToString());
            tgLocal.SaveTag(@"_peak_trip_volts", _peak_trip_volts.ToString());
            tgLocal.SaveTag(@"_peak_recover_volts", _peak_recover_volts.ToString());
            tgLocal.SaveTag(@"_nominal_line_volts", _nominal_line_volts.ToString());
            tgLocal.SaveTag(@"_peak_current_trip", _peak_current_trip.ToString());
            tgLocal.SaveTag(@"_peak_recover_current", _peak_recover_current.ToString());
            tgLocal.SaveTag(@"_peak_trip_watts", _peak_trip_watts.ToString());
            tgLocal.SaveTag(@"_peak_recover_watts", _peak_recover_watts.ToString());
            tgLocal.SaveTag(@"_volt_sag", LogVoltSag.ToString());
            tgLocal.SaveTag(@"_volt_peak", LogVoltPeak.ToString());
            tgLocal.SaveTag(@"_current_peak", LogCurrentPeak.ToString());
            tgLocal.SaveTag(@"_power_peak", LogPowerPeak.ToString());
            tgLocal.SaveTag(@"_recorder_enabled", EnableRecorder.ToString());
            tgLocal.SaveTagRoot(@"lm100_rec_reg", false);
        }
    }
}
