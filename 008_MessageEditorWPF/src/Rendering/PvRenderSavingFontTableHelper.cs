/*
 * Serializes one live-data layer: the shared layer fields, a font table rendered from its own
 * character set, flags for time, date or temperature, and a color. Glyphs are reduced to two bytes
 * per pixel, both 0 for fully transparent pixels and both 255 otherwise. GetFontGlyphData is
 * public static so PvRenderSavingHelper can encode its global font tables the same way. WriteData
 * is called by PvRenderSavingHelper.WriteFrame once per layer, inside an open frame tag.
 */
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;

namespace MessageEditor_WPF.Rendering
{
    public class PvRenderSavingFontTableHelper : PvRenderSavingLayerHelper
    {
        public UInt32 ArgbColor { get; set; }

        public LiveDataTypes LiveDataType { get; set; }

        public PvFontTable FontTable { get; set; }

        public String FontGUID { get; set; }

        public override void WriteData(FileInterface.TagReader Writer)
        {
            Writer.SaveTagRoot("layer", true);
            WriteMiddleData(Writer);
            WriteFontTables(Writer);

            // At most one of these flags is true. Any other LiveDataType writes all three as
            // "false".
            Boolean IsTime = (LiveDataType == LiveDataTypes.Time);
            Boolean IsDate = (LiveDataType == LiveDataTypes.Date);
            Boolean IsTemp = (LiveDataType == LiveDataTypes.Temperature);

            Writer.SaveTag("fontguid", this.FontGUID);
            // Boolean.ToString gives "True"/"False", so it is lowercased to "true"/"false".
            Writer.SaveTag("time", IsTime.ToString().ToLower());
            Writer.SaveTag("date", IsDate.ToString().ToLower());
            Writer.SaveTag("temp", IsTemp.ToString().ToLower());

            // Throws unless the two version constants match. By then the layer's open tag, middle
            // data, font table and flag tags are already in the stream.
            if (MainWindow.RELEASE_VERSION != MainWindow.BUG_RELEASE_VERSION)
                throw new Exception("Invalid Version: This is here to prevent known bugs from leaving a certain version.", new Exception("FIX - LiveData cannot have a black font color."));

            // Opaque black is written as 0xff00ff01 instead. The property itself is changed, so a
            // second WriteData call sees the new value.
            if (ArgbColor == 0xff000000)
                ArgbColor = 0xff00ff01;

            Writer.SaveTag("color", ArgbColor.ToString());

            Writer.SaveTagRoot("layer", false);
        }

        private void WriteFontTables(FileInterface.TagReader Writer)
        {
            // Glyph i is paired with FontTable.CharacterSet[i] below, so this call must return at
            // most one image per character, in the same order.
            BitmapSource[] Images = FontTable.RenderGlyphs(-1);
            Writer.SaveTagRoot("ft", true);

            Writer.SaveTag("ftid", "Dummy Stuff");
            Writer.SaveTag("ftguid", this.FontGUID);
            Writer.SaveTag("bold", "false");
            Writer.SaveTag("italics", "false");
            Writer.SaveTag("underline", "false");
            Writer.SaveTag("size", "1");

            Writer.SaveTagRoot("characters", true);

            for (int i = 0; i < Images.Length; i++)
            {
                BitmapSource Current = Images[i];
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

        /// <summary>
        /// Assumes 4 bytes per pixel, since pixels are read into UInt32 slots. A 3x2 glyph gives 6
        /// pixels and 12 output bytes, two per pixel.
        /// </summary>
        public static Byte[] GetFontGlyphData(BitmapSource Source)
        {
            UInt32[] Pixels = new UInt32[(Int32)Source.Width * (Int32)Source.Height];
            Int32 BytesPerPixel = Source.Format.BitsPerPixel / 8;
            Source.CopyPixels(Pixels, (Int32)Source.Width * BytesPerPixel, 0);
            Byte[] Final = new Byte[Pixels.Length * 2];

            for (Int32 i = 0; i < Final.Length; i += 2)
            {
                // Only the top (alpha) byte is tested, so any pixel that is not fully transparent
                // becomes 255,255.
                if ((Pixels[i / 2] & 0xFF000000) == 0)
                {
                    Final[i] = 0;
                    Final[i + 1] = 0;
                    continue;
                }

                Final[i] = 255;
                Final[i + 1] = 255;
            }

            return Final;
        }
    }
}
