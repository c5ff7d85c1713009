/*
 * Builds the pixel layout of a sign face from a template board and the sign settings.
 * ThunderboltFaceDef tiles the face with boards and numbers every face pixel row by row. Each
 * board then crops its own rectangle, so its pixels learn their face positions and fill the
 * board's queue. Boards are grouped into ThunderboltOutputs under ThunderboltControllers, and
 * draining those queues through each controller's outputs yields PixelMap, the face pixel numbers
 * in sending order. The same LEDBoard object sits in a row output in AllOutputs and in a
 * controller output, so its one PixelQueue is consumed by whichever reads it first.
 */
using System;
using System.Collections.Generic;

namespace FrameControl.Networking.Thunderbolt.Layout
{

    public class LEDBoard
    {
        /// <summary>
        /// Holds this board's crop of the face map; setting it through the property is what
        /// refreshes pixel positions and the queue.
        /// </summary>
        protected VPBitmap _RasterPixelMap;

        #region Properties
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        public int X { get; protected set; }
        public int Y { get; protected set; }
        public int PixelsPerPass { get; protected set; }
        public int DriverZones { get; protected set; }
        public List<LEDPixel> AllPixels { get; protected set; }
        public int BoardIndex { get; set; }
        public string BoardType { get; set; }
        public int BytesPerPixel { get; set; }
        public int MUXScanlines { get; set; }
        /// <summary>
        /// Assigning a map makes each pixel take its position from it and then refills PixelQueue,
        /// so both always follow the latest map.
        /// </summary>
        public VPBitmap RasterPixelMap
        {
            get { return _RasterPixelMap; }
            protected set
            {
                _RasterPixelMap = value;
                foreach (LEDPixel p in AllPixels)
                {
                    p.GetPos(_RasterPixelMap);
                }
                LoadPixelQueue();
            }
        }
        public Queue<LEDPixel> PixelQueue { get; protected set; }
        #endregion

        /// <summary>
        /// Protected, so instances come only from subclasses or from GetBoard.
        /// </summary>
        protected LEDBoard()
        {
            AllPixels = new List<LEDPixel>();
            PixelQueue = new Queue<LEDPixel>();
        }

        /// <summary>
        /// Rebuilds the queue from AllPixels in list order. ThunderboltOutput.GetNextPixel dequeues
        /// from it, so it must be reloaded before any second pass over the board's pixels.
        /// </summary>
        public void LoadPixelQueue()
        {
            PixelQueue.Clear();
            foreach (LEDPixel p in AllPixels)
            {
                PixelQueue.Enqueue(p);
            }
        }

        /// <summary>
        /// ThunderboltFaceDef calls this on its template board to stamp one board per grid
        /// position; the base version ignores x and y.
        /// </summary>
        public virtual LEDBoard GetBoard(int x, int y)
        {
            LEDBoard board = new LEDBoard();
            BoardType = "BaseLEDBoard";
            return board;
        }

        /// <summary>
        /// Cuts this board's PixelWidth by PixelHeight rectangle at (X, Y) out of the whole-face
        /// map. Each face pixel holds its row-major index, so the board's pixels come to know their
        /// face positions.
        /// </summary>
        public void LoadRasterMap(VPBitmap FacePixelMap)
        {
            VPBitmap board = FacePixelMap.GetRectangle(X, Y, PixelWidth, PixelHeight);
            RasterPixelMap = board;
        }
    }
    public class LEDDriver
    {
        public int PixelCount { get; protected set; }
        public int[] PixelOrder { get; protected set; }
        protected LEDDriver()
        {
            // Fixed at 16 pixels; PixelOrder starts as all zeros.
            PixelCount = 16;
            PixelOrder = new int[PixelCount];
        }
    }

    #region TestObjects
    public class ThunderboltFaceDef
    {
        #region Properties
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public List<LEDBoard> AllBoards;
        public List<ThunderboltOutput> AllOutputs { get; private set; }

        List<ThunderboltController> AllControllers;

        private LEDBoard BoardDef { get; set; }
        public uint[] PixelMap { get; private set; }
        Settings.ThunderboltSignSettings SignSettings;
        #endregion

        /// <summary>
        /// These steps must run in this order. Boards must exist before the numbered face map can
        /// be cropped onto them, controllers find boards by their X and Y, and the controller pixel
        /// map drains the queues that the cropping filled.
        /// </summary>
        public ThunderboltFaceDef(int width, int height, LEDBoard board, Settings.ThunderboltSignSettings signsettings)
        {
            this.PixelWidth = width;
            this.PixelHeight = height;
            this.SignSettings = signsettings;
            AllBoards = new List<LEDBoard>();
            AllControllers = new List<ThunderboltController>();
            this.AllOutputs = new List<ThunderboltOutput>();
            BoardDef = board;

            CreateLEDBoards();
            VPBitmap FacePixelMap = CreateFacePixelMap();

            AssignPixelPositions(FacePixelMap);
            CreateControllers();
            PixelMap = CreateControllerPixelMap();
        }

        private void CreateControllers()
        {
            List<Settings.ThunderboltControllerSettings> AllControllerSettingsFromFaceSettings = new List<Settings.ThunderboltControllerSettings>();
            foreach (Settings.ThunderboltFaceSettings FaceSettings in SignSettings.Faces)
            {
                foreach (Settings.ThunderboltCabinetSettings cabinet in FaceSettings.Cabinets)
                {
                    // TemplateID is 1-based, so ID 1 selects CabinetTemplates[0]. One controller
                    // is made for each controller entry in a cabinet's template, for each cabinet
                    // on every face.
                    foreach (var cc in SignSettings.CabinetTemplates[cabinet.TemplateID - 1].Controllers)
                    {
                        ThunderboltController controller = new ThunderboltController(cc, cabinet, AllBoards, SignSettings);
                        AllControllers.Add(controller);
                    }
                }
            }
        }
        private void CreateControllersOld()
        {
            int x = 0;
            int y = 0;

            while (y < PixelHeight)
            {
                while (x < PixelWidth)
                {
                    ThunderboltController controller = new ThunderboltController(x, y, 80, 60, AllBoards);
                    AllControllers.Add(controller);
                    x += 80;
                }
                x = 0;
                y += 60;
            }
        }

        private VPBitmap CreateFacePixelMap()
        {
            VPBitmap FacePixelMap = new VPBitmap(PixelWidth, PixelHeight);
            uint currentpixel = 0;
            int x = 0; 
            for (int y = 0; y < PixelHeight; y++)
            {
                for (x = 0; x < PixelWidth; x++)
                {
                    // Each pixel holds its row-major index; on a 160-wide face, pixel (3, 2) gets
                    // 2*160+3 = 323.
                    FacePixelMap.SetPixel(x, y, currentpixel++);
                }
                x = 0;
            }
            return FacePixelMap;
        }

        /// <summary>
        /// Drains the controllers one after another. Each controller's outputs are visited
        /// round-robin, maxi pixels are taken from each output per turn, and each pixel's face
        /// position goes into the next slot. Example: three outputs with maxi 2 give out0, out0,
        /// out1, out1, out2, out2, out0, and so on. A controller stops when any GetNextPixel has
        /// returned null, checked only after a whole turn of maxi, or when the buffer is full.
        /// </summary>
        private uint[] CreateControllerPixelMap()
        {
            uint[] faceBuf = new uint[PixelWidth * PixelHeight];
            int currentpixel = 0;
            int maxi = BoardDef.PixelsPerPass;
            bool empty = false;

            foreach (ThunderboltController controller in AllControllers)
            {
                empty = false;
                for (int j = 0, k = 0;
                    currentpixel < faceBuf.Length && !empty;
                    j++)
                {
                    for (k = 0; k < maxi; k++)
                    {
                        LEDPixel p = controller.AllControllerOutputs[j].GetNextPixel();
                        if (p != null)
                        {
                            faceBuf[currentpixel++] = p.Pos;
                        }
                        else
                        {
                            empty = true;
                        }
                    }
                    k = 0; //reset
                    if (j >= controller.AllControllerOutputs.Count - 1)
                        j = -1; //will rollover to 0 on this iteration set in the for loop
                }
            }
            return faceBuf;
        }


        /// <summary>
        /// Tiles the face with copies of BoardDef, stepping by the template's size, and gives each
        /// row of boards its own ThunderboltOutput in AllOutputs. Example: a 160 by 64 face with 32
        /// by 32 boards gives 2 rows of 5 boards. A face size that is not a multiple of the board
        /// size leaves the last board in a row or column hanging past the edge.
        /// </summary>
        private void CreateLEDBoards()
        {
            int X = 0;
            int Y = 0;
            while (Y < PixelHeight)
            {
                ThunderboltOutput output = new ThunderboltOutput();
                AllOutputs.Add(output);

                while (X < PixelWidth)
                {
                    LEDBoard board = BoardDef.GetBoard(X, Y);
                    AllBoards.Add(board);
                    output.AddLEDBoard(board);
                    X += BoardDef.PixelWidth;
                }
                Y += BoardDef.PixelHeight;
                X = 0;
            }
        }
        /// <summary>
        /// Each board crops its rectangle from the given map, which also refills every board's
        /// queue.
        /// </summary>
        public void AssignPixelPositions(VPBitmap PixelMap)
        {
            foreach (LEDBoard b in AllBoards)
            {
                b.LoadRasterMap(PixelMap);
            }
        }
    }

    /// <summary>
    /// Feeds pixels from a chain of boards, taking a fixed number from one board before moving on
    /// to the next.
    /// </summary>
    public class ThunderboltOutput
    {
        public List<LEDBoard> LEDBoards { get; private set; }

        private int CurrentBoardIndex { get; set; }
        private int PixelPassCount { get; set; }
        private int PixelsPerPass { get; set; }
        public ThunderboltOutput()
        {
            LEDBoards = new List<LEDBoard>();
        }

        public void AddLEDBoard(LEDBoard board)
        {
            // BoardIndex is the position within this output, so adding a board to a second output
            // overwrites its index.
            board.BoardIndex = LEDBoards.Count;
            LEDBoards.Add(board);
            // The pass size comes from the DriverZones of the most recently added board.
            PixelsPerPass = board.DriverZones;
        }
        /// <summary>
        /// Example: two boards with DriverZones 4 give calls 1 to 4 from board 0, calls 5 to 8 from
        /// board 1, then board 0 again. When the current board's queue is empty, the call returns
        /// null even if other boards still have pixels, and it still counts toward the pass.
        /// </summary>
        public LEDPixel GetNextPixel()
        {
            LEDPixel Pixel = null;
            if (PixelPassCount >= PixelsPerPass)
            {
                PixelPassCount = 0;
                CurrentBoardIndex++;
            }
            if (CurrentBoardIndex >= LEDBoards.Count)
            {
                CurrentBoardIndex = 0;
            }
            if (LEDBoards[CurrentBoardIndex].PixelQueue.Count > 0)
            {
                Pixel = LEDBoards[CurrentBoardIndex].PixelQueue.Dequeue();
            }
            PixelPassCount++;
            return Pixel;
        }
    }
    class ThunderboltPixelTable
    {
        public ThunderboltPixelTable()
        { }
    }

    public class ThunderboltController
    {
        public int OutputCount { get; set; }
        public List<ThunderboltOutput> AllControllerOutputs { get; set; }

        /// <summary>
        /// Takes the boards whose origin lies in the Width by Height rectangle at (X, Y), in list
        /// order, and fills three outputs with four boards each in turn.
        /// </summary>
        public ThunderboltController(int X, int Y, int Width, int Height, List<LEDBoard> boards)
        {
            AllControllerOutputs = new List<ThunderboltOutput>();
            AllControllerOutputs.Add(new ThunderboltOutput());
            AllControllerOutputs.Add(new ThunderboltOutput());
            AllControllerOutputs.Add(new ThunderboltOutput());
            int CurrentOutput = 0;
            foreach (LEDBoard b in boards)
            {
                if (b.X >= X && b.X < X + Width)
                {
                    if (b.Y >= Y && b.Y < Y + Height)
                    {
                        AllControllerOutputs[CurrentOutput].AddLEDBoard(b);
                        if (AllControllerOutputs[CurrentOutput].LEDBoards.Count >= 4)
                            CurrentOutput++;
                    }
                }
            }
        }
        public ThunderboltController(Settings.ThunderboltControllerSettings ControllerSettings, Settings.ThunderboltCabinetSettings Cabinet, List<LEDBoard> boards, Settings.ThunderboltSignSettings ThunderboltSettings)
        {
            int BoardWidth = ThunderboltSettings.BoardDef.LEDBoard.PixelWidth;
            int BoardHeight = ThunderboltSettings.BoardDef.LEDBoard.PixelHeight;
            int X = 0;
            int Y = 0;
            // Finds the cabinet's pixel origin by summing the widths of the columns to its left
            // and the heights of the rows above it. Each width or height comes from the first
            // cabinet in Faces[0] found in that column or row. Example: with Cabinet.X 2, earlier
            // columns using templates 4 boards wide, and boards 32 pixels wide, X = 2*4*32 = 256.
            for (int x = 0; x < Cabinet.X; x++)
            {
                foreach (Settings.ThunderboltCabinetSettings cabinet in ThunderboltSettings.Faces[0].Cabinets)
                {
                    if (cabinet.X == x)
                    {
                        X += (int)ThunderboltSettings.CabinetTemplates[cabinet.TemplateID - 1].BoardsWide * BoardWidth;
                        break;
                    }
                }
            }
            for (int y = 0; y < Cabinet.Y; y++)
            {
                foreach (Settings.ThunderboltCabinetSettings cabinet in ThunderboltSettings.Faces[0].Cabinets)
                {
                    if (cabinet.Y == y)
                    {
                        Y += (int)ThunderboltSettings.CabinetTemplates[cabinet.TemplateID - 1].BoardsHigh * BoardHeight;
                        break;
                    }
                }
            }
            AllControllerOutputs = new List<ThunderboltOutput>();
            foreach (Settings.ThunderboltOutputSettings output in ControllerSettings.Outputs)
            {
                ThunderboltOutput p = new ThunderboltOutput();
                AllControllerOutputs.Add(p);
                foreach (Settings.ThunderboltLEDBoardSettings board in output.Boards)
                {
                    foreach (LEDBoard b in boards)
                    {
                        // A board setting gives a board position within the cabinet, and the
                        // matching face board is the one whose origin equals that position plus
                        // the cabinet origin. A setting with no matching board is skipped.
                        int CabinetOffsetX = board.X * BoardWidth + X;
                        int CabinetOffsetY = board.Y * BoardHeight + Y;
                        if (CabinetOffsetX == b.X && CabinetOffsetY == b.Y)
                        {
                            p.AddLEDBoard(b);
                            break;
                        }
                    }
                }
            }
        }
    }
}

#endregion
