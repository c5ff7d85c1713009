/*
 * Describes one LED display board model, chosen by the DataEnum.DisplayBoardType given to the
 * constructor and fixed for the object's whole life. The constructor fills in the size, chip
 * count, default and actual clock lengths, driver and a blue/green swap flag from that type. The
 * split, scan-direction, colour and virtual-pixel flags are worked out again from the stored type
 * on every read. PixelBoardTable and FeedbackPixelBoardTable build a per-type ordering of pixel
 * positions on first read and cache it, while FeedbackConfigBoardTable builds a fresh small table
 * on each call. Every table entry packs two coordinates as low + high * 256, so a reader splits it
 * with value % 256 and value / 256.
 */
namespace FrameControl
{
    /// <summary>
    /// The only way to get an instance is the single constructor, and the board type has no setter,
    /// so every flag and cached table stays matched to the type it was built for. After
    /// construction a caller can change only Driver, ChipsPerBoard, ActualGClock and
    /// AcutalDataClock; everything else is fixed by the type.
    /// </summary>
    public class DisplayBoardDef
    {
        /// <summary>
        /// Set only in the constructor's size chain. For a board type that chain does not name,
        /// both stay at the int default of 0, and Width and Height then report 0.
        /// </summary>
        private int iWidth;
        private int iHeight;

        /// <summary>
        /// Set only by the constructor: true for FTILE_SVC, false for every other type. No setter
        /// exists, so ReverseBlueGreen is fixed once the object is built.
        /// </summary>
        private bool _ReverseBlueGreen = false;
        public bool ReverseBlueGreen { get { return _ReverseBlueGreen; } }

        /// <summary>
        /// Starts as GLC for every board type in the constructor. The Driver setter is the only
        /// other writer, so the value may differ from that start value later on.
        /// </summary>
        private DataEnum.DisplayBoardDriver dbDriver;
        /// <summary>
        /// Assigned once near the end of the constructor and never changed. Every flag property,
        /// ToString and each table generator choice branches on this value.
        /// </summary>
        private DataEnum.DisplayBoardType dbType;

        /// <summary>
        /// Both defaults start as Length4 (G) and Length8 (data). They are then overridden to
        /// Length4/Length4 for P20R4 and to Length8/Length8 for FTILE_SVC. They are read-only from
        /// outside through DefaultGClock and DefaultDataClock.
        /// </summary>
        private DataEnum.ClockSpeed cDefaultGClock;
        private DataEnum.ClockSpeed cDefaultDataClock;
        /// <summary>
        /// Public writable fields, set to Length27 by the constructor for every board type. They
        /// are not derived from the defaults above, so a caller that wants them to match must copy
        /// DefaultGClock and DefaultDataClock into them itself.
        /// </summary>
        public DataEnum.ClockSpeed ActualGClock;
        public DataEnum.ClockSpeed AcutalDataClock;

        /// <summary>
        /// Returns 1 for P4LXY, P34S24, P20DPD_RGB, P20DPD_BLU and P6LM, and 0 for every other
        /// type. FTILE_SVC therefore gives 0 here even though it counts as right-to-left and colour
        /// below, so these lists are not interchangeable.
        /// </summary>
        public int BoardSplit
        {
            get
            {
                int iReturn = 0;
                if (dbType == DataEnum.DisplayBoardType.P4LXY
                    || dbType == DataEnum.DisplayBoardType.P34S24
                    || dbType == DataEnum.DisplayBoardType.P20DPD_RGB
                    || dbType == DataEnum.DisplayBoardType.P20DPD_BLU
                    || dbType == DataEnum.DisplayBoardType.P6LM)
                {
                    iReturn = 1;
                }
                return iReturn;
            }
        }

        /// <summary>
        /// Filled by the constructor (8, 16 or 4 depending on type) and replaceable through the
        /// ChipsPerBoard setter. Nothing in this class reads it except that property.
        /// </summary>
        private int iChipsPerBoard;
        /// <summary>
        /// True for the five BoardSplit types plus FTILE_SVC. bColor tests exactly the same six
        /// types, so Color and DataRight2Left always give the same answer for any board.
        /// </summary>
        private bool bDataRight2Left
        {
            get
            {
                bool bReturn = false;
                if (dbType == DataEnum.DisplayBoardType.P4LXY
                    || dbType == DataEnum.DisplayBoardType.P34S24
                    || dbType == DataEnum.DisplayBoardType.P20DPD_RGB
                    || dbType == DataEnum.DisplayBoardType.P20DPD_BLU
                    || dbType == DataEnum.DisplayBoardType.P6LM
                    || dbType == DataEnum.DisplayBoardType.FTILE_SVC)
                {
                    bReturn = true;
                }
                return bReturn;
            }
        }
        /// <summary>
        /// Read/write wrapper over dbDriver. The constructor seeds GLC, and this setter is the only
        /// way to change it afterwards.
        /// </summary>
        public DataEnum.DisplayBoardDriver Driver
        {
            get { return dbDriver; }
            set { dbDriver = value; }
        }

        /// <summary>
        /// Read-only view of the constructor's default G clock, e.g. Length4 for P20R4, Length8 for
        /// FTILE_SVC, Length4 for the rest.
        /// </summary>
        public DataEnum.ClockSpeed DefaultGClock
        {
            get
            {
                return cDefaultGClock;
            }
        }

        /// <summary>
        /// Read-only view of the constructor's default data clock, e.g. Length4 for P20R4, Length8
        /// for FTILE_SVC, Length8 for every other type.
        /// </summary>
        public DataEnum.ClockSpeed DefaultDataClock
        {
            get
            {
                return cDefaultDataClock;
            }
        }

        /// <summary>
        /// The switch has only a default arm, so every board type returns 4. The starting -1 is
        /// overwritten before it can be returned. Giving one type a different count means adding a
        /// case for it above the default arm.
        /// </summary>
        public int ColorChannelsPerPixel
        {
            get
            {
                int iReturn = -1;


                switch (dbType)
                {
                    default:
                        {
                            iReturn = 4;
                        }
                        break;

                }

                return iReturn;
            }


        }

        /// <summary>
        /// Returns the type passed to the constructor. The table properties read it through
        /// this.DisplayBoard rather than the field, which gives the same value.
        /// </summary>
        public DataEnum.DisplayBoardType DisplayBoard
        {
            get { return dbType; }
        }

        /// <summary>
        /// Tests the same six types as bDataRight2Left: P4LXY, P34S24, P20DPD_RGB, P20DPD_BLU, P6LM
        /// and FTILE_SVC. Every other type, including P20R4 and the MBI and SC sizes, reports
        /// false.
        /// </summary>
        private bool bColor
        {
            get
            {
                bool bReturn = false;
                if (dbType == DataEnum.DisplayBoardType.P4LXY
                    || dbType == DataEnum.DisplayBoardType.P34S24
                    || dbType == DataEnum.DisplayBoardType.P20DPD_RGB
                    || dbType == DataEnum.DisplayBoardType.P20DPD_BLU
                    || dbType == DataEnum.DisplayBoardType.P6LM
                    || dbType == DataEnum.DisplayBoardType.FTILE_SVC)
                {
                    bReturn = true;
                }
                return bReturn;
            }
        }

        /// <summary>
        /// True for P4LXY, P34S24, P20DPD_RGB, P20DPD_BLU and FTILE_SVC. P6LM is left out, although
        /// it is in the right-to-left and colour sets, so a P6LM board is Color but not
        /// VirualPixel.
        /// </summary>
        public bool VirualPixel
        {
            get
            {
                bool bReturn = false;
                if (dbType == DataEnum.DisplayBoardType.P4LXY
                    || dbType == DataEnum.DisplayBoardType.P34S24
                    || dbType == DataEnum.DisplayBoardType.P20DPD_RGB
                    || dbType == DataEnum.DisplayBoardType.P20DPD_BLU
                    || dbType == DataEnum.DisplayBoardType.FTILE_SVC)
                {
                    bReturn = true;
                }
                return bReturn;
            }
        }

        /// <summary>
        /// Public face of bColor, recomputed from the stored type on every read.
        /// </summary>
        public bool Color
        {
            get { return bColor; }
        }

        /// <summary>
        /// Public face of bDataRight2Left. LeftToRight and DataLeft2Right are both derived from the
        /// same private flag, so the three always agree.
        /// </summary>
        public bool DataRight2Left
        {
            get { return bDataRight2Left; }
        }

        /// <summary>
        /// Integer form of the scan direction. It is 1 when data runs left to right and 0 when it
        /// runs right to left. For example, P6LM is in the right-to-left set and gives 0, while
        /// P20R4 is not and gives 1.
        /// </summary>
        public int LeftToRight
        {
            get
            {
                int iReturn = 1;

                if (DataRight2Left == true)
                {
                    iReturn = 0;
                }

                return iReturn;
            }
        }

        /// <summary>
        /// Plain negation of bDataRight2Left, so exactly one of DataLeft2Right and DataRight2Left
        /// is true for any board.
        /// </summary>
        public bool DataLeft2Right
        {
            get { return !bDataRight2Left; }
        }

        /// <summary>
        /// Value from the constructor's size chain, e.g. 16 for FTILE_SVC, 64 for
        /// MBI5053A8_U5V5C_64x64, and 0 for a type the chain does not list.
        /// </summary>
        public int Width
        {
            get
            {
                return iWidth;
            }
        }

        /// <summary>
        /// Companion to Width from the same chain, e.g. 8 for P20R4, 20 for SC84020MLH_U5V5C_40x20,
        /// and 0 for an unlisted type.
        /// </summary>
        public int Height
        {
            get
            {
                return iHeight;
            }
        }

        /// <summary>
        /// Returns the constructor's chip count unless a caller has set a different one. The setter
        /// accepts any int without checking it.
        /// </summary>
        public int ChipsPerBoard
        {
            get { return iChipsPerBoard; }
            set { iChipsPerBoard = value; }
        }

        /// <summary>
        /// Cache for PixelBoardTable. It is null until the first read and then holds the generated
        /// array for the rest of the object's life.
        /// </summary>
        private int[] iPixelBoardTable;
        /// <summary>
        /// Returns the order in which packed pixel positions are visited for this board type. Each
        /// generator lists every pair of its coordinate grid exactly once, so the table length is
        /// the grid size: 64 for an 8x8 grid, 128 for 8x16, 256 for 16x16.
        /// </summary>
        public int[] PixelBoardTable
        {
            get
            {
                // The table is built only on first access. Because dbType never changes, the
                // cached array cannot go stale.
                if (iPixelBoardTable == null)
                {
                    if (this.DisplayBoard == DataEnum.DisplayBoardType.P20R4)
                    {
                        // P20R4 uses an ascending order over low 0..7 and high 0..15, giving 128
                        // entries.
                        iPixelBoardTable = GeneratePixelTable_LM_P20R4_002();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P20LXY)
                    {
                        // P20LXY uses a descending order over the same 8 by 16 grid, high half
                        // first.
                        iPixelBoardTable = GeneratePixelTableP20LXY_4R();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P6LXY)
                    {
                        // P6LXY gets the 64-entry fully descending 8 by 8 order.
                        iPixelBoardTable = GeneratePixelTableP34LXY_6R();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P4LXY)
                    {
                        // P4LXY gets the 64-entry banded order, which runs high values in bands of
                        // four.
                        iPixelBoardTable = GeneratePixelTableP34LXY_DL();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P20DPD_BLU)
                    {
                        // P20DPD_BLU gets the 128-entry banded order. This is the same generator
                        // the final else uses.
                        iPixelBoardTable = GeneratePixelTable_P20DPD_X();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P6LM)
                    {
                        // P6LM shares the P4LXY generator, so both get identical 64-entry tables,
                        // although they are separate arrays in separate objects.
                        iPixelBoardTable = GeneratePixelTableP34LXY_DL();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.FTILE_SVC)
                    {
                        // FTILE_SVC is the only type with a 256-entry table, covering low and high
                        // 0..15.
                        iPixelBoardTable = GeneratePixelTable_FTILE_XP_P20_V();
                    }
                    else
                    {
                        // Every type not named above, including P34S24, P20DPD_RGB and all MBI and
                        // SC sizes, falls back to the 128-entry banded table. This does not depend
                        // on the Width and Height the constructor gave them; for example, a 64x64
                        // type still gets 128 entries.
                        iPixelBoardTable = GeneratePixelTable_P20DPD_X();
                    }
                }
                // The same array instance is returned on every read. A caller that writes into it
                // changes what later readers of this object see.
                return iPixelBoardTable;
            }
        }

        /// <summary>
        /// Unlike the two pixel tables, this one is not cached, so each read allocates and fills a
        /// new array. FTILE_SVC gets 16 entries and every other type gets 8.
        /// </summary>
        public int[] FeedbackConfigBoardTable
        {
            get
            {
                // The null start is always replaced, because the if/else below covers every type.
                int[] configTable = null;

                if (this.DisplayBoard == DataEnum.DisplayBoardType.FTILE_SVC)
                {
                    configTable = GenerateFeedbackConfigTable_FTILE_XP_P20_V();
                }
                else
                {
                    configTable = GenerateFeedbackConfigTableP20DPD_X();
                }

                return configTable;
            }
        }

        /// <summary>
        /// Eight packed entries with low 0..1 inside and high 0..3 outside. Entries come in pairs
        /// at the same high value, e.g. index 3 = 1 + 1 * 256 = 257, which splits to low 1, high 1.
        /// </summary>
        private int[] GenerateFeedbackConfigTableP20DPD_X()
        {
            // The size 8 must match the number of assignments below. One more assignment would
            // throw IndexOutOfRangeException, and one fewer would leave a trailing 0, which
            // decodes as (0, 0).
            int[] table = new int[8];
            int count = 0;

            table[count++] = (0) + (0 * 256);
            table[count++] = (1) + (0 * 256);
            table[count++] = (0) + (1 * 256);
            table[count++] = (1) + (1 * 256);
            table[count++] = (0) + (2 * 256);
            table[count++] = (1) + (2 * 256);
            table[count++] = (0) + (3 * 256);
            table[count++] = (1) + (3 * 256);
            return table;
        }

        /// <summary>
        /// Sixteen packed entries covering low 0..3 and high 0..3. Low is the outer loop here, the
        /// reverse of the eight-entry table. For example, index 5 = 1 + 1 * 256 = 257 and index 12
        /// = 3 + 0 * 256 = 3.
        /// </summary>
        private int[] GenerateFeedbackConfigTable_FTILE_XP_P20_V()
        {
            int[] table = new int[16];
            int count = 0;

            // The first four entries keep low at 0 and step high 0..3; the next three groups of
            // four repeat this for low 1, 2 and 3.
            table[count++] = (0) + (0 * 256);
            table[count++] = (0) + (1 * 256);
            table[count++] = (0) + (2 * 256);
            table[count++] = (0) + (3 * 256);
            table[count++] = (1) + (0 * 256);
            table[count++] = (1) + (1 * 256);
            table[count++] = (1) + (2 * 256);
            table[count++] = (1) + (3 * 256);
            table[count++] = (2) + (0 * 256);
            table[count++] = (2) + (1 * 256);
            table[count++] = (2) + (2 * 256);
            table[count++] = (2) + (3 * 256);
            table[count++] = (3) + (0 * 256);
            table[count++] = (3) + (1 * 256);
            table[count++] = (3) + (2 * 256);
            table[count++] = (3) + (3 * 256);
            return table;
        }

        /// <summary>
        /// Cache for FeedbackPixelBoardTable, null until the property is first read.
        /// </summary>
        private int[] iFeedbackPixelBoardTable;
        /// <summary>
        /// Every branch below calls the same generator, so every board type, FTILE_SVC included,
        /// gets the same 128-entry interleaved table. The branches only decide which call fills the
        /// cache.
        /// </summary>
        public int[] FeedbackPixelBoardTable
        {
            get
            {
                // The table is built once per object and then returned as the same instance, so
                // writes into it by a caller persist.
                if (iFeedbackPixelBoardTable == null)
                {
                    // P20R4 through P6LM each have their own branch, but all of them produce the
                    // same table as the else arm.
                    if (this.DisplayBoard == DataEnum.DisplayBoardType.P20R4)
                    {
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P20LXY)
                    {
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P6LXY)
                    {
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P4LXY)
                    {
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P20DPD_BLU)
                    {
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                    else if (this.DisplayBoard == DataEnum.DisplayBoardType.P6LM)
                    {
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                    else
                    {
                        // Covers FTILE_SVC and every other unlisted type with that same
                        // interleaved table.
                        iFeedbackPixelBoardTable = GenerateFeedbackPixelTableP20DPD_X();
                    }
                }
                return iFeedbackPixelBoardTable;
            }
        }

        /// <summary>
        /// Builds the board description for one type. The fields are filled in a fixed order:
        /// driver, blue/green swap, size, chip count, stored type, default clocks and then actual
        /// clocks. Nothing in that order reads a property, so the order is not load-bearing, but
        /// every later property depends on dbType being set here.
        /// </summary>
        public DisplayBoardDef(DataEnum.DisplayBoardType DisplayType)
        {
            // Every board starts on the GLC driver, whatever its type.
            dbDriver = DataEnum.DisplayBoardDriver.GLC;

            // Only FTILE_SVC swaps blue and green. The else arm repeats the field initializer's
            // false value.
            if (DisplayType == DataEnum.DisplayBoardType.FTILE_SVC)
            {
                _ReverseBlueGreen = true;
            }
            else
            {
                _ReverseBlueGreen = false;
            }



            // Size chain: each named type sets both dimensions. A type that matches no branch
            // keeps Width and Height at 0, and no exception is raised.
            if (DisplayType == DataEnum.DisplayBoardType.P20R4)
            {
                // P20R4, P34S24, P20DPD_RGB, P20LXY and P20DPD_BLU all give 16 wide by 8 high.
                iWidth = 16;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P34S24)
            {
                iWidth = 16;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P20DPD_RGB)
            {
                iWidth = 16;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P20LXY)
            {
                iWidth = 16;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P6LXY)
            {
                // P6LXY, P4LXY and P6LM give 8 by 8, which matches the 64-entry tables their
                // PixelBoardTable branches build.
                iWidth = 8;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P4LXY)
            {
                iWidth = 8;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P20DPD_BLU)
            {
                iWidth = 16;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.P6LM)
            {
                iWidth = 8;
                iHeight = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.FTILE_SVC)
            {
                // FTILE_SVC is 16 by 16, matching its 256-entry pixel table and its 16 chips.
                iWidth = 16;
                iHeight = 16;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.MBI5024GS_U5V5_24x16)
            {
                iWidth = 24;
                iHeight = 16;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.MBI5025A2_U5V5C_32x16)
            {
                iWidth = 32;
                iHeight = 16;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.MBI5025A2_U5V5C_32x32 || DisplayType == DataEnum.DisplayBoardType.MBI5025A2_U5V5C_32x32_Ispeed40 || DisplayType == DataEnum.DisplayBoardType.MBI5025A4_U5V5C_32x32_New)
            {
                // The three 32 by 32 variants share one branch, so they differ in type name only,
                // not in size.
                iWidth = 32;
                iHeight = 32;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.MBI5053A8_U5V5C_64x64)
            {
                // MBI5053A8_U5V5C_64x64 gives 64 by 64, while MBL5150_U5V5C_64x32 and
                // SC84020MLH_U5V5C_40x20 below give 64 by 32 and 40 by 20.
                iWidth = 64;
                iHeight = 64;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.MBL5150_U5V5C_64x32)
            {
                iWidth = 64;
                iHeight = 32;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.SC84020MLH_U5V5C_40x20)
            {
                iWidth = 40;
                iHeight = 20;
            }

            // Chip count chain. The five types here, all 16 by 8 boards, get 8 chips.
            if (DisplayType == DataEnum.DisplayBoardType.P20R4 || DisplayType == DataEnum.DisplayBoardType.P20LXY || DisplayType == DataEnum.DisplayBoardType.P34S24 || DisplayType == DataEnum.DisplayBoardType.P20DPD_RGB || DisplayType == DataEnum.DisplayBoardType.P20DPD_BLU)
            {
                iChipsPerBoard = 8;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.FTILE_SVC)
            {
                // FTILE_SVC gets 16 chips.
                iChipsPerBoard = 16;
            }
            else
            {
                // Every other type, including all the MBI and SC sizes, gets 4 chips here; a
                // caller can change this later through ChipsPerBoard.
                iChipsPerBoard = 4;
            }

            // dbType is stored only here. The size and chip logic above works from the parameter,
            // and everything after construction works from this field.
            dbType = DisplayType;
            // These general defaults hold for every type unless one of the two cases below
            // replaces them.
            cDefaultGClock = DataEnum.ClockSpeed.Length4;
            cDefaultDataClock = DataEnum.ClockSpeed.Length8;

            // P20R4 runs both clocks at Length4, and FTILE_SVC below runs both at Length8. All
            // other types keep Length4 for the G clock and Length8 for the data clock.
            if (DisplayType == DataEnum.DisplayBoardType.P20R4)
            {
                cDefaultGClock = DataEnum.ClockSpeed.Length4;
                cDefaultDataClock = DataEnum.ClockSpeed.Length4;
            }
            else if (DisplayType == DataEnum.DisplayBoardType.FTILE_SVC)
            {
                cDefaultGClock = DataEnum.ClockSpeed.Length8;
                cDefaultDataClock = DataEnum.ClockSpeed.Length8;
            }

            // Both actual clocks start at Length27 for every type, regardless of the defaults just
            // set.
            ActualGClock = DataEnum.ClockSpeed.Length27;
            AcutalDataClock = DataEnum.ClockSpeed.Length27;
        }

        /// <summary>
        /// Returns the enum member name of the board type, e.g. "FTILE_SVC", so a list of boards
        /// shows the type names.
        /// </summary>
        public override string ToString()
        {
            string sReturn = dbType.ToString();

            return sReturn;
        }

        /// <summary>
        /// Fully descending order over an 8 by 8 grid. Low steps 7 down to 0 in the outer loop, and
        /// high steps 7 down to 0 inside. Index 0 = 7 + 7 * 256 = 1799, which decodes to low 7,
        /// high 7; index 63 = 0, which decodes to low 0, high 0.
        /// </summary>
        private int[] GeneratePixelTableP34LXY_6R()
        {
            // Size 64 matches the eight groups of eight assignments below. A mismatch between the
            // two either throws on the last write or leaves zero entries.
            int[] table = new int[64];
            int count = 0;
            table[count++] = 7 + (7 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 7 + (4 * 256);
            table[count++] = 7 + (3 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 7 + (0 * 256);

            // Each group of eight keeps one low value and walks high downward; this group is low
            // 6.
            table[count++] = 6 + (7 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 6 + (4 * 256);
            table[count++] = 6 + (3 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 6 + (0 * 256);

            table[count++] = 5 + (7 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 5 + (4 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 5 + (0 * 256);

            table[count++] = 4 + (7 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 4 + (4 * 256);
            table[count++] = 4 + (3 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 4 + (0 * 256);

            table[count++] = 3 + (7 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 3 + (4 * 256);
            table[count++] = 3 + (3 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 3 + (0 * 256);

            table[count++] = 2 + (7 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 2 + (3 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 2 + (0 * 256);

            table[count++] = 1 + (7 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 1 + (4 * 256);
            table[count++] = 1 + (3 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 1 + (0 * 256);

            // The last group, low 0, ends at entry 63 with 0 + 0 * 256 = 0.
            table[count++] = 0 + (7 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 0 + (4 * 256);
            table[count++] = 0 + (3 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 0 + (0 * 256);
            return table;
        }

        /// <summary>
        /// Descending order over low 0..7 and high 0..15, split into two halves of 64. The first
        /// half covers high 15..8 and the second covers high 7..0. In each half, low steps 7 down
        /// to 0 in the outer loop. Index 0 = 7 + 15 * 256 = 3847 (low 7, high 15); index 64 = 7 + 7
        /// * 256 = 1799.
        /// </summary>
        private int[] GeneratePixelTableP20LXY_4R()
        {
            // 128 entries, one for each of the 8 low by 16 high positions, filled strictly in
            // sequence through count.
            int[] table = new int[128];
            int count = 0;

            table[count++] = 7 + (15 * 256);
            table[count++] = 7 + (14 * 256);
            table[count++] = 7 + (13 * 256);
            table[count++] = 7 + (12 * 256);
            table[count++] = 7 + (11 * 256);
            table[count++] = 7 + (10 * 256);
            table[count++] = 7 + (9 * 256);
            table[count++] = 7 + (8 * 256);

            table[count++] = 6 + (15 * 256);
            table[count++] = 6 + (14 * 256);
            table[count++] = 6 + (13 * 256);
            table[count++] = 6 + (12 * 256);
            table[count++] = 6 + (11 * 256);
            table[count++] = 6 + (10 * 256);
            table[count++] = 6 + (9 * 256);
            table[count++] = 6 + (8 * 256);

            table[count++] = 5 + (15 * 256);
            table[count++] = 5 + (14 * 256);
            table[count++] = 5 + (13 * 256);
            table[count++] = 5 + (12 * 256);
            table[count++] = 5 + (11 * 256);
            table[count++] = 5 + (10 * 256);
            table[count++] = 5 + (9 * 256);
            table[count++] = 5 + (8 * 256);

            table[count++] = 4 + (15 * 256);
            table[count++] = 4 + (14 * 256);
            table[count++] = 4 + (13 * 256);
            table[count++] = 4 + (12 * 256);
            table[count++] = 4 + (11 * 256);
            table[count++] = 4 + (10 * 256);
            table[count++] = 4 + (9 * 256);
            table[count++] = 4 + (8 * 256);

            table[count++] = 3 + (15 * 256);
            table[count++] = 3 + (14 * 256);
            table[count++] = 3 + (13 * 256);
            table[count++] = 3 + (12 * 256);
            table[count++] = 3 + (11 * 256);
            table[count++] = 3 + (10 * 256);
            table[count++] = 3 + (9 * 256);
            table[count++] = 3 + (8 * 256);

            table[count++] = 2 + (15 * 256);
            table[count++] = 2 + (14 * 256);
            table[count++] = 2 + (13 * 256);
            table[count++] = 2 + (12 * 256);
            table[count++] = 2 + (11 * 256);
            table[count++] = 2 + (10 * 256);
            table[count++] = 2 + (9 * 256);
            table[count++] = 2 + (8 * 256);

            table[count++] = 1 + (15 * 256);
            table[count++] = 1 + (14 * 256);
            table[count++] = 1 + (13 * 256);
            table[count++] = 1 + (12 * 256);
            table[count++] = 1 + (11 * 256);
            table[count++] = 1 + (10 * 256);
            table[count++] = 1 + (9 * 256);
            table[count++] = 1 + (8 * 256);

            // The last group of the upper half ends at index 63 with 0 + 8 * 256 = 2048, just
            // before the lower half starts.
            table[count++] = 0 + (15 * 256);
            table[count++] = 0 + (14 * 256);
            table[count++] = 0 + (13 * 256);
            table[count++] = 0 + (12 * 256);
            table[count++] = 0 + (11 * 256);
            table[count++] = 0 + (10 * 256);
            table[count++] = 0 + (9 * 256);
            table[count++] = 0 + (8 * 256);

            // The second half starts here at index 64 and repeats the same low 7..0 pattern for
            // high 7..0.
            table[count++] = 7 + (7 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 7 + (4 * 256);
            table[count++] = 7 + (3 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 7 + (0 * 256);

            table[count++] = 6 + (7 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 6 + (4 * 256);
            table[count++] = 6 + (3 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 6 + (0 * 256);

            table[count++] = 5 + (7 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 5 + (4 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 5 + (0 * 256);

            table[count++] = 4 + (7 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 4 + (4 * 256);
            table[count++] = 4 + (3 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 4 + (0 * 256);

            table[count++] = 3 + (7 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 3 + (4 * 256);
            table[count++] = 3 + (3 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 3 + (0 * 256);

            table[count++] = 2 + (7 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 2 + (3 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 2 + (0 * 256);

            table[count++] = 1 + (7 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 1 + (4 * 256);
            table[count++] = 1 + (3 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 1 + (0 * 256);

            table[count++] = 0 + (7 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 0 + (4 * 256);
            table[count++] = 0 + (3 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 0 + (0 * 256);
            return table;
        }

        /// <summary>
        /// Ascending order over low 0..7 and high 0..15, in two halves. The first 64 entries cover
        /// high 0..7 and the last 64 cover high 8..15. In each half, low goes 0..7 in the outer
        /// loop and high rises inside. Index 8 = 1 + 0 * 256 = 1 (low 1, high 0); index 64 = 0 + 8
        /// * 256 = 2048.
        /// </summary>
        private int[] GeneratePixelTable_LM_P20R4_002()
        {
            int[] table = new int[128];
            int count = 0;

            // The first group holds low 0 with high 0 through 7, and each following group of eight
            // raises low by one.
            table[count++] = 0 + (0 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 0 + (3 * 256);
            table[count++] = 0 + (4 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 0 + (7 * 256);

            table[count++] = 1 + (0 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 1 + (3 * 256);
            table[count++] = 1 + (4 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 1 + (7 * 256);

            table[count++] = 2 + (0 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 2 + (3 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 2 + (7 * 256);

            table[count++] = 3 + (0 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 3 + (3 * 256);
            table[count++] = 3 + (4 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 3 + (7 * 256);

            table[count++] = 4 + (0 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 4 + (3 * 256);
            table[count++] = 4 + (4 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 4 + (7 * 256);

            table[count++] = 5 + (0 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 5 + (4 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 5 + (7 * 256);

            table[count++] = 6 + (0 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 6 + (3 * 256);
            table[count++] = 6 + (4 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 6 + (7 * 256);

            table[count++] = 7 + (0 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 7 + (3 * 256);
            table[count++] = 7 + (4 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 7 + (7 * 256);

            // The upper half starts at index 64 and restarts low at 0 for high 8..15.
            table[count++] = 0 + (8 * 256);
            table[count++] = 0 + (9 * 256);
            table[count++] = 0 + (10 * 256);
            table[count++] = 0 + (11 * 256);
            table[count++] = 0 + (12 * 256);
            table[count++] = 0 + (13 * 256);
            table[count++] = 0 + (14 * 256);
            table[count++] = 0 + (15 * 256);

            table[count++] = 1 + (8 * 256);
            table[count++] = 1 + (9 * 256);
            table[count++] = 1 + (10 * 256);
            table[count++] = 1 + (11 * 256);
            table[count++] = 1 + (12 * 256);
            table[count++] = 1 + (13 * 256);
            table[count++] = 1 + (14 * 256);
            table[count++] = 1 + (15 * 256);

            table[count++] = 2 + (8 * 256);
            table[count++] = 2 + (9 * 256);
            table[count++] = 2 + (10 * 256);
            table[count++] = 2 + (11 * 256);
            table[count++] = 2 + (12 * 256);
            table[count++] = 2 + (13 * 256);
            table[count++] = 2 + (14 * 256);
            table[count++] = 2 + (15 * 256);

            table[count++] = 3 + (8 * 256);
            table[count++] = 3 + (9 * 256);
            table[count++] = 3 + (10 * 256);
            table[count++] = 3 + (11 * 256);
            table[count++] = 3 + (12 * 256);
            table[count++] = 3 + (13 * 256);
            table[count++] = 3 + (14 * 256);
            table[count++] = 3 + (15 * 256);

            table[count++] = 4 + (8 * 256);
            table[count++] = 4 + (9 * 256);
            table[count++] = 4 + (10 * 256);
            table[count++] = 4 + (11 * 256);
            table[count++] = 4 + (12 * 256);
            table[count++] = 4 + (13 * 256);
            table[count++] = 4 + (14 * 256);
            table[count++] = 4 + (15 * 256);

            table[count++] = 5 + (8 * 256);
            table[count++] = 5 + (9 * 256);
            table[count++] = 5 + (10 * 256);
            table[count++] = 5 + (11 * 256);
            table[count++] = 5 + (12 * 256);
            table[count++] = 5 + (13 * 256);
            table[count++] = 5 + (14 * 256);
            table[count++] = 5 + (15 * 256);

            table[count++] = 6 + (8 * 256);
            table[count++] = 6 + (9 * 256);
            table[count++] = 6 + (10 * 256);
            table[count++] = 6 + (11 * 256);
            table[count++] = 6 + (12 * 256);
            table[count++] = 6 + (13 * 256);
            table[count++] = 6 + (14 * 256);
            table[count++] = 6 + (15 * 256);

            table[count++] = 7 + (8 * 256);
            table[count++] = 7 + (9 * 256);
            table[count++] = 7 + (10 * 256);
            table[count++] = 7 + (11 * 256);
            table[count++] = 7 + (12 * 256);
            table[count++] = 7 + (13 * 256);
            table[count++] = 7 + (14 * 256);
            table[count++] = 7 + (15 * 256);

            // By here count is 128, equal to the array length, so every slot has been written.
            return table;
        }

        /// <summary>
        /// Banded order over an 8 by 8 grid. Within a band of four high values, each low value from
        /// 0 to 7 gets four entries with high descending. The band high 3..0 fills entries 0..31
        /// and the band high 7..4 fills entries 32..63. Index 4 = 1 + 3 * 256 = 769 (low 1, high
        /// 3); index 32 = 0 + 7 * 256 = 1792.
        /// </summary>
        private int[] GeneratePixelTableP34LXY_DL()
        {
            int[] table = new int[64];
            int count = 0;
            // Each run of four keeps low fixed and counts high down from 3 to 0 before low
            // advances.
            table[count++] = 0 + (3 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 0 + (0 * 256);
            table[count++] = 1 + (3 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 1 + (0 * 256);

            table[count++] = 2 + (3 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 2 + (0 * 256);
            table[count++] = 3 + (3 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 3 + (0 * 256);

            table[count++] = 4 + (3 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 4 + (0 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 5 + (0 * 256);

            table[count++] = 6 + (3 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 6 + (0 * 256);
            table[count++] = 7 + (3 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 7 + (0 * 256);

            // The second band starts at index 32; it repeats low 0..7 for high 7 down to 4.
            table[count++] = 0 + (7 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 0 + (4 * 256);
            table[count++] = 1 + (7 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 1 + (4 * 256);

            table[count++] = 2 + (7 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 3 + (7 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 3 + (4 * 256);

            table[count++] = 4 + (7 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 4 + (4 * 256);
            table[count++] = 5 + (7 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 5 + (4 * 256);

            table[count++] = 6 + (7 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 6 + (4 * 256);
            table[count++] = 7 + (7 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 7 + (4 * 256);
            return table;
        }


        /// <summary>
        /// Extends the banded pattern of GeneratePixelTableP34LXY_DL to high 0..15 with four bands
        /// of 32 entries: high 3..0, 7..4, 11..8 and 15..12. The first 64 entries equal that
        /// 64-entry table value for value. Index 64 = 0 + 11 * 256 = 2816 (low 0, high 11); index
        /// 127 = 7 + 12 * 256 = 3079.
        /// </summary>
        private int[] GeneratePixelTable_P20DPD_X()
        {
            // 128 entries, four bands of 32. This is also the table for every type that
            // PixelBoardTable does not name.
            int[] table = new int[128];
            int count = 0;
            table[count++] = 0 + (3 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 0 + (0 * 256);
            table[count++] = 1 + (3 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 1 + (0 * 256);

            table[count++] = 2 + (3 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 2 + (0 * 256);
            table[count++] = 3 + (3 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 3 + (0 * 256);

            table[count++] = 4 + (3 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 4 + (0 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 5 + (0 * 256);

            table[count++] = 6 + (3 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 6 + (0 * 256);
            table[count++] = 7 + (3 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 7 + (0 * 256);

            // The second band, high 7..4, begins at index 32.
            table[count++] = 0 + (7 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 0 + (4 * 256);
            table[count++] = 1 + (7 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 1 + (4 * 256);

            table[count++] = 2 + (7 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 3 + (7 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 3 + (4 * 256);

            table[count++] = 4 + (7 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 4 + (4 * 256);
            table[count++] = 5 + (7 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 5 + (4 * 256);

            table[count++] = 6 + (7 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 6 + (4 * 256);
            table[count++] = 7 + (7 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 7 + (4 * 256);


            // The third band, high 11..8, begins at index 64 and is the first part not present in
            // the 64-entry banded table.
            table[count++] = 0 + (11 * 256);
            table[count++] = 0 + (10 * 256);
            table[count++] = 0 + (9 * 256);
            table[count++] = 0 + (8 * 256);
            table[count++] = 1 + (11 * 256);
            table[count++] = 1 + (10 * 256);
            table[count++] = 1 + (9 * 256);
            table[count++] = 1 + (8 * 256);

            table[count++] = 2 + (11 * 256);
            table[count++] = 2 + (10 * 256);
            table[count++] = 2 + (9 * 256);
            table[count++] = 2 + (8 * 256);
            table[count++] = 3 + (11 * 256);
            table[count++] = 3 + (10 * 256);
            table[count++] = 3 + (9 * 256);
            table[count++] = 3 + (8 * 256);

            table[count++] = 4 + (11 * 256);
            table[count++] = 4 + (10 * 256);
            table[count++] = 4 + (9 * 256);
            table[count++] = 4 + (8 * 256);
            table[count++] = 5 + (11 * 256);
            table[count++] = 5 + (10 * 256);
            table[count++] = 5 + (9 * 256);
            table[count++] = 5 + (8 * 256);

            table[count++] = 6 + (11 * 256);
            table[count++] = 6 + (10 * 256);
            table[count++] = 6 + (9 * 256);
            table[count++] = 6 + (8 * 256);
            table[count++] = 7 + (11 * 256);
            table[count++] = 7 + (10 * 256);
            table[count++] = 7 + (9 * 256);
            table[count++] = 7 + (8 * 256);

            // The fourth band, high 15..12, begins at index 96 and runs to the end of the array.
            table[count++] = 0 + (15 * 256);
            table[count++] = 0 + (14 * 256);
            table[count++] = 0 + (13 * 256);
            table[count++] = 0 + (12 * 256);
            table[count++] = 1 + (15 * 256);
            table[count++] = 1 + (14 * 256);
            table[count++] = 1 + (13 * 256);
            table[count++] = 1 + (12 * 256);

            table[count++] = 2 + (15 * 256);
            table[count++] = 2 + (14 * 256);
            table[count++] = 2 + (13 * 256);
            table[count++] = 2 + (12 * 256);
            table[count++] = 3 + (15 * 256);
            table[count++] = 3 + (14 * 256);
            table[count++] = 3 + (13 * 256);
            table[count++] = 3 + (12 * 256);

            table[count++] = 4 + (15 * 256);
            table[count++] = 4 + (14 * 256);
            table[count++] = 4 + (13 * 256);
            table[count++] = 4 + (12 * 256);
            table[count++] = 5 + (15 * 256);
            table[count++] = 5 + (14 * 256);
            table[count++] = 5 + (13 * 256);
            table[count++] = 5 + (12 * 256);

            table[count++] = 6 + (15 * 256);
            table[count++] = 6 + (14 * 256);
            table[count++] = 6 + (13 * 256);
            table[count++] = 6 + (12 * 256);
            table[count++] = 7 + (15 * 256);
            table[count++] = 7 + (14 * 256);
            table[count++] = 7 + (13 * 256);
            table[count++] = 7 + (12 * 256);

            return table;
        }

        /// <summary>
        /// 256 entries in 16 blocks of 16. The blocks take low values in groups of four, from
        /// 12..15 down to 0..3. Within each group they take high bands 0..3, 4..7, 8..11 and 12..15
        /// in rising order. Inside a block, low rises in the outer loop and high in the inner.
        /// Index 16 = 12 + 4 * 256 = 1036; index 64 = 8 + 0 * 256 = 8.
        /// </summary>
        private int[] GeneratePixelTable_FTILE_XP_P20_V()
        {
            // Size 256 covers the full 16 by 16 grid, with each low/high pair written once.
            int[] table = new int[256];
            int count = 0;

            // First block: low 12 to 15, each with high 0 to 3, so entry 4 is 13 + 0 * 256 = 13.
            table[count++] = 12 + (0 * 256);
            table[count++] = 12 + (1 * 256);
            table[count++] = 12 + (2 * 256);
            table[count++] = 12 + (3 * 256);
            table[count++] = 13 + (0 * 256);
            table[count++] = 13 + (1 * 256);
            table[count++] = 13 + (2 * 256);
            table[count++] = 13 + (3 * 256);
            table[count++] = 14 + (0 * 256);
            table[count++] = 14 + (1 * 256);
            table[count++] = 14 + (2 * 256);
            table[count++] = 14 + (3 * 256);
            table[count++] = 15 + (0 * 256);
            table[count++] = 15 + (1 * 256);
            table[count++] = 15 + (2 * 256);
            table[count++] = 15 + (3 * 256);

            // The same low group 12..15 continues with the next high band, 4..7.
            table[count++] = 12 + (4 * 256);
            table[count++] = 12 + (5 * 256);
            table[count++] = 12 + (6 * 256);
            table[count++] = 12 + (7 * 256);
            table[count++] = 13 + (4 * 256);
            table[count++] = 13 + (5 * 256);
            table[count++] = 13 + (6 * 256);
            table[count++] = 13 + (7 * 256);
            table[count++] = 14 + (4 * 256);
            table[count++] = 14 + (5 * 256);
            table[count++] = 14 + (6 * 256);
            table[count++] = 14 + (7 * 256);
            table[count++] = 15 + (4 * 256);
            table[count++] = 15 + (5 * 256);
            table[count++] = 15 + (6 * 256);
            table[count++] = 15 + (7 * 256);

            table[count++] = 12 + (8 * 256);
            table[count++] = 12 + (9 * 256);
            table[count++] = 12 + (10 * 256);
            table[count++] = 12 + (11 * 256);
            table[count++] = 13 + (8 * 256);
            table[count++] = 13 + (9 * 256);
            table[count++] = 13 + (10 * 256);
            table[count++] = 13 + (11 * 256);
            table[count++] = 14 + (8 * 256);
            table[count++] = 14 + (9 * 256);
            table[count++] = 14 + (10 * 256);
            table[count++] = 14 + (11 * 256);
            table[count++] = 15 + (8 * 256);
            table[count++] = 15 + (9 * 256);
            table[count++] = 15 + (10 * 256);
            table[count++] = 15 + (11 * 256);

            table[count++] = 12 + (12 * 256);
            table[count++] = 12 + (13 * 256);
            table[count++] = 12 + (14 * 256);
            table[count++] = 12 + (15 * 256);
            table[count++] = 13 + (12 * 256);
            table[count++] = 13 + (13 * 256);
            table[count++] = 13 + (14 * 256);
            table[count++] = 13 + (15 * 256);
            table[count++] = 14 + (12 * 256);
            table[count++] = 14 + (13 * 256);
            table[count++] = 14 + (14 * 256);
            table[count++] = 14 + (15 * 256);
            table[count++] = 15 + (12 * 256);
            table[count++] = 15 + (13 * 256);
            table[count++] = 15 + (14 * 256);
            table[count++] = 15 + (15 * 256);



            // The second low group, 8..11, starts at index 64 and repeats the four high bands.
            table[count++] = 8 + (0 * 256);
            table[count++] = 8 + (1 * 256);
            table[count++] = 8 + (2 * 256);
            table[count++] = 8 + (3 * 256);
            table[count++] = 9 + (0 * 256);
            table[count++] = 9 + (1 * 256);
            table[count++] = 9 + (2 * 256);
            table[count++] = 9 + (3 * 256);
            table[count++] = 10 + (0 * 256);
            table[count++] = 10 + (1 * 256);
            table[count++] = 10 + (2 * 256);
            table[count++] = 10 + (3 * 256);
            table[count++] = 11 + (0 * 256);
            table[count++] = 11 + (1 * 256);
            table[count++] = 11 + (2 * 256);
            table[count++] = 11 + (3 * 256);

            table[count++] = 8 + (4 * 256);
            table[count++] = 8 + (5 * 256);
            table[count++] = 8 + (6 * 256);
            table[count++] = 8 + (7 * 256);
            table[count++] = 9 + (4 * 256);
            table[count++] = 9 + (5 * 256);
            table[count++] = 9 + (6 * 256);
            table[count++] = 9 + (7 * 256);
            table[count++] = 10 + (4 * 256);
            table[count++] = 10 + (5 * 256);
            table[count++] = 10 + (6 * 256);
            table[count++] = 10 + (7 * 256);
            table[count++] = 11 + (4 * 256);
            table[count++] = 11 + (5 * 256);
            table[count++] = 11 + (6 * 256);
            table[count++] = 11 + (7 * 256);

            table[count++] = 8 + (8 * 256);
            table[count++] = 8 + (9 * 256);
            table[count++] = 8 + (10 * 256);
            table[count++] = 8 + (11 * 256);
            table[count++] = 9 + (8 * 256);
            table[count++] = 9 + (9 * 256);
            table[count++] = 9 + (10 * 256);
            table[count++] = 9 + (11 * 256);
            table[count++] = 10 + (8 * 256);
            table[count++] = 10 + (9 * 256);
            table[count++] = 10 + (10 * 256);
            table[count++] = 10 + (11 * 256);
            table[count++] = 11 + (8 * 256);
            table[count++] = 11 + (9 * 256);
            table[count++] = 11 + (10 * 256);
            table[count++] = 11 + (11 * 256);

            table[count++] = 8 + (12 * 256);
            table[count++] = 8 + (13 * 256);
            table[count++] = 8 + (14 * 256);
            table[count++] = 8 + (15 * 256);
            table[count++] = 9 + (12 * 256);
            table[count++] = 9 + (13 * 256);
            table[count++] = 9 + (14 * 256);
            table[count++] = 9 + (15 * 256);
            table[count++] = 10 + (12 * 256);
            table[count++] = 10 + (13 * 256);
            table[count++] = 10 + (14 * 256);
            table[count++] = 10 + (15 * 256);
            table[count++] = 11 + (12 * 256);
            table[count++] = 11 + (13 * 256);
            table[count++] = 11 + (14 * 256);
            table[count++] = 11 + (15 * 256);



            // The third low group, 4..7, starts at index 128.
            table[count++] = 4 + (0 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 4 + (3 * 256);
            table[count++] = 5 + (0 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 6 + (0 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 6 + (3 * 256);
            table[count++] = 7 + (0 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 7 + (3 * 256);

            table[count++] = 4 + (4 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 4 + (7 * 256);
            table[count++] = 5 + (4 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 5 + (7 * 256);
            table[count++] = 6 + (4 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 6 + (7 * 256);
            table[count++] = 7 + (4 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 7 + (7 * 256);

            table[count++] = 4 + (8 * 256);
            table[count++] = 4 + (9 * 256);
            table[count++] = 4 + (10 * 256);
            table[count++] = 4 + (11 * 256);
            table[count++] = 5 + (8 * 256);
            table[count++] = 5 + (9 * 256);
            table[count++] = 5 + (10 * 256);
            table[count++] = 5 + (11 * 256);
            table[count++] = 6 + (8 * 256);
            table[count++] = 6 + (9 * 256);
            table[count++] = 6 + (10 * 256);
            table[count++] = 6 + (11 * 256);
            table[count++] = 7 + (8 * 256);
            table[count++] = 7 + (9 * 256);
            table[count++] = 7 + (10 * 256);
            table[count++] = 7 + (11 * 256);

            table[count++] = 4 + (12 * 256);
            table[count++] = 4 + (13 * 256);
            table[count++] = 4 + (14 * 256);
            table[count++] = 4 + (15 * 256);
            table[count++] = 5 + (12 * 256);
            table[count++] = 5 + (13 * 256);
            table[count++] = 5 + (14 * 256);
            table[count++] = 5 + (15 * 256);
            table[count++] = 6 + (12 * 256);
            table[count++] = 6 + (13 * 256);
            table[count++] = 6 + (14 * 256);
            table[count++] = 6 + (15 * 256);
            table[count++] = 7 + (12 * 256);
            table[count++] = 7 + (13 * 256);
            table[count++] = 7 + (14 * 256);
            table[count++] = 7 + (15 * 256);



            // The last low group, 0..3, starts at index 192, so index 192 is 0 + 0 * 256 = 0.
            table[count++] = 0 + (0 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 0 + (3 * 256);
            table[count++] = 1 + (0 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 1 + (3 * 256);
            table[count++] = 2 + (0 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 2 + (3 * 256);
            table[count++] = 3 + (0 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 3 + (3 * 256);

            table[count++] = 0 + (4 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 0 + (7 * 256);
            table[count++] = 1 + (4 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 1 + (7 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 2 + (7 * 256);
            table[count++] = 3 + (4 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 3 + (7 * 256);

            table[count++] = 0 + (8 * 256);
            table[count++] = 0 + (9 * 256);
            table[count++] = 0 + (10 * 256);
            table[count++] = 0 + (11 * 256);
            table[count++] = 1 + (8 * 256);
            table[count++] = 1 + (9 * 256);
            table[count++] = 1 + (10 * 256);
            table[count++] = 1 + (11 * 256);
            table[count++] = 2 + (8 * 256);
            table[count++] = 2 + (9 * 256);
            table[count++] = 2 + (10 * 256);
            table[count++] = 2 + (11 * 256);
            table[count++] = 3 + (8 * 256);
            table[count++] = 3 + (9 * 256);
            table[count++] = 3 + (10 * 256);
            table[count++] = 3 + (11 * 256);

            // The final block ends at index 255 with 3 + 15 * 256 = 3843, which fills the array
            // exactly.
            table[count++] = 0 + (12 * 256);
            table[count++] = 0 + (13 * 256);
            table[count++] = 0 + (14 * 256);
            table[count++] = 0 + (15 * 256);
            table[count++] = 1 + (12 * 256);
            table[count++] = 1 + (13 * 256);
            table[count++] = 1 + (14 * 256);
            table[count++] = 1 + (15 * 256);
            table[count++] = 2 + (12 * 256);
            table[count++] = 2 + (13 * 256);
            table[count++] = 2 + (14 * 256);
            table[count++] = 2 + (15 * 256);
            table[count++] = 3 + (12 * 256);
            table[count++] = 3 + (13 * 256);
            table[count++] = 3 + (14 * 256);
            table[count++] = 3 + (15 * 256);

            return table;

        }

        /// <summary>
        /// 128 entries over low 0..7 and high 0..15 that pair each low value n in 0..3 with n + 4
        /// at the same high value. Within a band of four high values, n advances 0..3 outside while
        /// high counts down inside. Bands run 3..0, 7..4, 11..8 and 15..12. Index 0 = 0 + 3 * 256 =
        /// 768; index 1 = 4 + 3 * 256 = 772.
        /// </summary>
        private int[] GenerateFeedbackPixelTableP20DPD_X()
        {
            int[] table = new int[128];
            int count = 0;
            // Each pair writes low n and then low n + 4 at one high value, and four such pairs
            // walk high from 3 down to 0 before n advances.
            table[count++] = 0 + (3 * 256);
            table[count++] = 4 + (3 * 256);
            table[count++] = 0 + (2 * 256);
            table[count++] = 4 + (2 * 256);
            table[count++] = 0 + (1 * 256);
            table[count++] = 4 + (1 * 256);
            table[count++] = 0 + (0 * 256);
            table[count++] = 4 + (0 * 256);

            table[count++] = 1 + (3 * 256);
            table[count++] = 5 + (3 * 256);
            table[count++] = 1 + (2 * 256);
            table[count++] = 5 + (2 * 256);
            table[count++] = 1 + (1 * 256);
            table[count++] = 5 + (1 * 256);
            table[count++] = 1 + (0 * 256);
            table[count++] = 5 + (0 * 256);

            table[count++] = 2 + (3 * 256);
            table[count++] = 6 + (3 * 256);
            table[count++] = 2 + (2 * 256);
            table[count++] = 6 + (2 * 256);
            table[count++] = 2 + (1 * 256);
            table[count++] = 6 + (1 * 256);
            table[count++] = 2 + (0 * 256);
            table[count++] = 6 + (0 * 256);

            table[count++] = 3 + (3 * 256);
            table[count++] = 7 + (3 * 256);
            table[count++] = 3 + (2 * 256);
            table[count++] = 7 + (2 * 256);
            table[count++] = 3 + (1 * 256);
            table[count++] = 7 + (1 * 256);
            table[count++] = 3 + (0 * 256);
            table[count++] = 7 + (0 * 256);



            // The second band, high 7..4, starts at index 32 with 0 + 7 * 256 = 1792.
            table[count++] = 0 + (7 * 256);
            table[count++] = 4 + (7 * 256);
            table[count++] = 0 + (6 * 256);
            table[count++] = 4 + (6 * 256);
            table[count++] = 0 + (5 * 256);
            table[count++] = 4 + (5 * 256);
            table[count++] = 0 + (4 * 256);
            table[count++] = 4 + (4 * 256);

            table[count++] = 1 + (7 * 256);
            table[count++] = 5 + (7 * 256);
            table[count++] = 1 + (6 * 256);
            table[count++] = 5 + (6 * 256);
            table[count++] = 1 + (5 * 256);
            table[count++] = 5 + (5 * 256);
            table[count++] = 1 + (4 * 256);
            table[count++] = 5 + (4 * 256);

            table[count++] = 2 + (7 * 256);
            table[count++] = 6 + (7 * 256);
            table[count++] = 2 + (6 * 256);
            table[count++] = 6 + (6 * 256);
            table[count++] = 2 + (5 * 256);
            table[count++] = 6 + (5 * 256);
            table[count++] = 2 + (4 * 256);
            table[count++] = 6 + (4 * 256);

            table[count++] = 3 + (7 * 256);
            table[count++] = 7 + (7 * 256);
            table[count++] = 3 + (6 * 256);
            table[count++] = 7 + (6 * 256);
            table[count++] = 3 + (5 * 256);
            table[count++] = 7 + (5 * 256);
            table[count++] = 3 + (4 * 256);
            table[count++] = 7 + (4 * 256);



            // The third band, high 11..8, starts at index 64 with 0 + 11 * 256 = 2816.
            table[count++] = 0 + (11 * 256);
            table[count++] = 4 + (11 * 256);
            table[count++] = 0 + (10 * 256);
            table[count++] = 4 + (10 * 256);
            table[count++] = 0 + (9 * 256);
            table[count++] = 4 + (9 * 256);
            table[count++] = 0 + (8 * 256);
            table[count++] = 4 + (8 * 256);

            table[count++] = 1 + (11 * 256);
            table[count++] = 5 + (11 * 256);
            table[count++] = 1 + (10 * 256);
            table[count++] = 5 + (10 * 256);
            table[count++] = 1 + (9 * 256);
            table[count++] = 5 + (9 * 256);
            table[count++] = 1 + (8 * 256);
            table[count++] = 5 + (8 * 256);

            table[count++] = 2 + (11 * 256);
            table[count++] = 6 + (11 * 256);
            table[count++] = 2 + (10 * 256);
            table[count++] = 6 + (10 * 256);
            table[count++] = 2 + (9 * 256);
            table[count++] = 6 + (9 * 256);
            table[count++] = 2 + (8 * 256);
            table[count++] = 6 + (8 * 256);

            table[count++] = 3 + (11 * 256);
            table[count++] = 7 + (11 * 256);
            table[count++] = 3 + (10 * 256);
            table[count++] = 7 + (10 * 256);
            table[count++] = 3 + (9 * 256);
            table[count++] = 7 + (9 * 256);
            table[count++] = 3 + (8 * 256);
            table[count++] = 7 + (8 * 256);



            // The fourth band, high 15..12, starts at index 96. Its last pair ends at index 127
            // with 7 + 12 * 256 = 3079.
            table[count++] = 0 + (15 * 256);
            table[count++] = 4 + (15 * 256);
            table[count++] = 0 + (14 * 256);
            table[count++] = 4 + (14 * 256);
            table[count++] = 0 + (13 * 256);
            table[count++] = 4 + (13 * 256);
            table[count++] = 0 + (12 * 256);
            table[count++] = 4 + (12 * 256);

            table[count++] = 1 + (15 * 256);
            table[count++] = 5 + (15 * 256);
            table[count++] = 1 + (14 * 256);
            table[count++] = 5 + (14 * 256);
            table[count++] = 1 + (13 * 256);
            table[count++] = 5 + (13 * 256);
            table[count++] = 1 + (12 * 256);
            table[count++] = 5 + (12 * 256);

            table[count++] = 2 + (15 * 256);
            table[count++] = 6 + (15 * 256);
            table[count++] = 2 + (14 * 256);
            table[count++] = 6 + (14 * 256);
            table[count++] = 2 + (13 * 256);
            table[count++] = 6 + (13 * 256);
            table[count++] = 2 + (12 * 256);
            table[count++] = 6 + (12 * 256);

            table[count++] = 3 + (15 * 256);
            table[count++] = 7 + (15 * 256);
            table[count++] = 3 + (14 * 256);
            table[count++] = 7 + (14 * 256);
            table[count++] = 3 + (13 * 256);
            table[count++] = 7 + (13 * 256);
            table[count++] = 3 + (12 * 256);
            table[count++] = 7 + (12 * 256);
            // count reaches 128 here, so the whole array is filled, and the caller caches this
            // array in iFeedbackPixelBoardTable.
            return table;
        }
    }
}
