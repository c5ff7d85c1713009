/*
 * Writes a sign message file as nested tags. The constructor creates or overwrites the file, then
 * writes the header and one global font table per distinct live-data font family and size. After
 * that the caller writes frames with WriteFrame, which gives each frame a sequential id and asks
 * each layer to write itself. Close closes the underlying stream. Font GUIDs assigned here are
 * read back through GetFontGUID when frames build their live-data layers.
 */
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.FrameManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MessageEditor_WPF.Rendering
{
    public class PvRenderSavingHelper
    {
        /// <summary>
        /// Holds every character used by the per-type live-data sets in PvRenderSavingFrameHelper,
        /// so the global tables cover date, time and temperature alike.
        /// </summary>
        public const String LIVEDATA_CHARACTER_SET = " 0123456789AMP:/-°";

        public Int32 SignWidth { get; protected set; }
        public Int32 SignHeight { get; protected set; }
        public String FilePath { get; protected set; }
        /// <summary>
        /// Maps family name plus size, for example "Arial" and 24 to "Arial24", to a GUID string.
        /// </summary>
        public Hashtable FontGUIDs { get; protected set; }

        private Int32 FrameCounter = 0;
        private FileInterface.TagReader Writer = null;
        private List<PvFrameControl> MyFrames = null;

        public PvRenderSavingHelper(Int32 SignWidth, Int32 SignHeight, Int32 ColorDepth, String FilePath, List<PvFrameControl> MyFrames)
        {
            this.FontGUIDs = new Hashtable();
            this.FilePath = FilePath;
            this.SignWidth = SignWidth;
            this.SignHeight = SignHeight;
            this.MyFrames = MyFrames;

            FileStream s = new FileStream(FilePath, FileMode.Create);
            Writer = new FileInterface.TagReader(s);

            // Both run before any frame is written, so GetFontGUID works as soon as the
            // constructor returns.
            WriteHeader();
            WriteFontTables();
        }

        private void WriteHeader()
        {
            Writer.SaveTagRoot("header", true);
            Writer.SaveTag("messageversion", "2.0");
            Writer.SaveTagRoot("signsize", true);
            Writer.SaveTag("x", SignWidth.ToString());
            Writer.SaveTag("y", SignHeight.ToString());
            Writer.SaveTagRoot("signsize", false);
            Writer.SaveTag("colordepth", "24");

            Writer.SaveTag("framenumber", Int32.MaxValue.ToString());

            Writer.SaveTag("ftnumber", "0"); //Number of Font Tables
            Writer.SaveTag("name", "");
            Writer.SaveTagRoot("header", false);
        }

        private void WriteFontTables()
        {
            Writer.SaveTagRoot("fonttables", true);

            var MyFontTables = new List<PvLiveDataControl>();

            // Gathers live-data controls from every frame, duplicates included. The duplicates are
            // dropped below by key.
            foreach (PvFrameControl Frame in MyFrames)
                foreach (IPvUserControl UserControl in Frame.MyUserControls)
                    if (UserControl is PvLiveDataControl)
                        MyFontTables.Add(UserControl as PvLiveDataControl);

            foreach (PvLiveDataControl liveData in MyFontTables)
            {
                String NamePlusSize = liveData.MyFontFamily.Source + liveData.MyFontSize;

                // A missing Hashtable key yields null, which fails the String test, so only the
                // first control with a given family and size renders a table. That control's color
                // is used for the glyphs.
                if (!(FontGUIDs[NamePlusSize] is String))
                {
                    var c = (liveData.MyForeground.MyBrush as SolidColorBrush).Color;
                    Int32 ArgbColor = (c.A << 24 | c.R << 16 | c.G << 8 | c.B);

                    PvFontTable temp = new PvFontTable(liveData.MyFontFamily.Source, liveData.MyFontSize, LIVEDATA_CHARACTER_SET);
                    BitmapSource[] Sources = temp.RenderGlyphs(ArgbColor);

                    // GUIDs are taken from the count before insertion, so they run 0, 1, 2 and so
                    // on in order of first appearance.
                    Int32 GUID = FontGUIDs.Count;
                    FontGUIDs[NamePlusSize] = GUID.ToString();
                    WriteFontTable(temp, Sources, GUID);
                }
            }

            Writer.SaveTagRoot("fonttables", false);
        }

        /// <summary>
        /// Writes the same tag layout as PvRenderSavingFontTableHelper.WriteFontTables, but with a
        /// numeric GUID and glyphs rendered in the control's color.
        /// </summary>
        private void WriteFontTable(PvFontTable FontTable, BitmapSource[] Sources, Int32 GUID)
        {
            Writer.SaveTagRoot("ft", true);
            Writer.SaveTag("ftid", "Dummy Stuff");
            Writer.SaveTag("ftguid", GUID.ToString());
            Writer.SaveTag("bold", "false");
            Writer.SaveTag("italics", "false");
            Writer.SaveTag("underline", "false");
            Writer.SaveTag("size", "1");

            Writer.SaveTagRoot("characters", true);

            for (Int32 i = 0; i < Sources.Length; i++)
            {
                BitmapSource Current = Sources[i];
                Byte[] CData = PvRenderSavingFontTableHelper.GetFontGlyphData(Current);
                Char CValue = FontTable.CharacterSet[i];

                Writer.SaveTagRoot("character", true);
                Writer.SaveTag("value", CValue.ToString());
                Writer.SaveTag("x", Current.Width.ToString());
                Writer.SaveTag("y", Current.Height.ToString());
                Writer.SaveTag("data", CData);
                Writer.SaveTagRoot("character", false);
            }

            Writer.SaveTagRoot("characters", false);
            Writer.SaveTagRoot("ft", false);
        }

        public String GetFontGUID(String NamePlusSize)
        {
            return this.FontGUIDs[NamePlusSize] as String;
        }

        public void WriteFrame(PvRenderSavingFrameHelper Helper)
        {
            Writer.SaveTagRoot("frame", true);

            // Hold times of 33 and 16 are written as 28 and 10. Any other value is written
            // unchanged.
            Int32 QuirkyHoldtime = Helper.HoldTime;

            if (Helper.HoldTime == 33)
                QuirkyHoldtime = 28;

            if (Helper.HoldTime == 16)
                QuirkyHoldtime = 10;

            // Frame ids start at 0 and increase by one per call on this instance.
            Writer.SaveTag("frameid", (FrameCounter++).ToString());
            Writer.SaveTag("backgroundcolor", Helper.BackgroundColor.ToString());
            Writer.SaveTag("hold", QuirkyHoldtime.ToString());
            Writer.SaveTag("layernum", Helper.Layers.Count.ToString());

            for (Int32 i = 0; i < Helper.Layers.Count; i++)
                Helper.Layers[i].WriteData(Writer);

            Writer.SaveTagRoot("frame", false);
        }

        public void Close()
        {
            // Closes only the stream. Nothing here flushes or ends the writer first.
            Writer.GetStream().Close();
        }
    }
}
