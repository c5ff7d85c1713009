/*
 * Renders the characters of CharacterSet as glyph images from a GDI+ font picked by family name
 * and size. Both public methods measure each character with GetCharacterSize, draw it onto a
 * transparent bitmap with RenderGlyph and narrow it with PreTrim, except for spaces. RenderGlyphs
 * returns one WPF BitmapSource per character in CharacterSet order. RenderCharacterSetPreview
 * instead lays the glyphs side by side, spaced by Tracking, into one strip, trims its blank rows
 * with TrimFinal and converts it through a GDI bitmap handle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace MessageEditor_WPF.Rendering
{
    public class PvFontTable
    {
        /// <summary>
        /// Frees the GDI bitmap handle created by GetHbitmap in RenderCharacterSetPreview.
        /// </summary>
        [DllImport("gdi32")]
        private static extern bool DeleteObject(IntPtr hObject);

        public string FontFamilyName { get; set; }
        public double FontSize { get; set; }
        public string CharacterSet { get; set; }
        /// <summary>
        /// Extra horizontal space, in pixels, that RenderCharacterSetPreview adds after each glyph;
        /// the constructor sets it to 1.0.
        /// </summary>
        public double Tracking { get; set; }

        public PvFontTable(string FontFamilyName, double FontSize, string CharacterSet)
        {
            this.Tracking = 1.0;
            this.FontFamilyName = FontFamilyName;
            this.CharacterSet = CharacterSet;
            this.FontSize = FontSize;
        }

        private Font GetFont()
        {
            // If the family name cannot be resolved, the constructor's exception is swallowed and
            // the generic sans-serif family stays selected.
            FontFamily FontFamily = FontFamily.GenericSansSerif;
            try
            {
                FontFamily = new FontFamily(FontFamilyName);
            }
            catch
            {
            }

            FontStyle FontStyle = FontStyle.Regular;
            // Styles are tried in the order Regular, Bold, Italic. A family offering none of them
            // is replaced by the generic sans-serif family, keeping Regular.
            if (!FontFamily.IsStyleAvailable(FontStyle.Regular))
            {
                if (!FontFamily.IsStyleAvailable(FontStyle.Bold))
                {
                    if (!FontFamily.IsStyleAvailable(FontStyle.Italic))
                    {
                        FontFamily = FontFamily.GenericSansSerif;
                    }
                    else
                    {
                        FontStyle = FontStyle.Italic;
                    }
                }
                else
                {
                    FontStyle = FontStyle.Bold;
                }
            }
            return new Font(FontFamily, (float)FontSize, FontStyle);
        }

        public BitmapSource[] RenderGlyphs(int ArgbColor)
        {
            List<Bitmap> renderedGlyphs = new List<Bitmap>();
            Font Font = GetFont();

            // Every character is rendered, repeats included. Spaces skip PreTrim because they have
            // no marked pixels and would shrink to one pixel wide, so they keep their measured
            // width.
            foreach (char Character in CharacterSet)
            {
                System.Drawing.SizeF s = Character.GetCharacterSize(Font);
                Bitmap rawBitmap = RenderGlyph(Character, Font, s, ArgbColor);

                if (Character != ' ') //optimize: don't pre-trim spaces
                {
                    Bitmap ptBitmap = rawBitmap.PreTrim();

                    renderedGlyphs.Add(ptBitmap);
                }
                else
                {
                    renderedGlyphs.Add(rawBitmap);
                }
            }

            List<BitmapSource> glyphbmps = new List<BitmapSource>();

            foreach (var img in renderedGlyphs)
            {
                BitmapSource bmp = null;

                using (img)
                {
                    // The pixels are copied straight from the locked bitmap data, keeping the
                    // per-pixel alpha, so the bits can be unlocked right afterwards.
                    BitmapData imgdata = img.LockBits(new Rectangle(0, 0, img.Width, img.Height),
                            ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    try
                    {
                        // Bgra32 matches the in-memory byte order of Format32bppArgb, and the
                        // buffer size is stride times height of the locked area.
                        bmp = BitmapSource.Create(imgdata.Width, imgdata.Height, 96, 96,
                                System.Windows.Media.PixelFormats.Bgra32, null,
                                imgdata.Scan0, imgdata.Stride * imgdata.Height, imgdata.Stride);
                    }
                    finally
                    {
                        img.UnlockBits(imgdata);
                    }
                }

                if (bmp == null)
                {
                    throw new NullReferenceException("Bad Image, HEEEAAAAALLP!");
                }

                glyphbmps.Add(bmp);
                img.Dispose();
            }

            return glyphbmps.ToArray();
        }

        private Bitmap RenderGlyph(char Character, Font Font, System.Drawing.SizeF RenderSize, int FontColor)
        {
            // Convert.ToInt32 rounds the measured float size to the nearest integer with ties
            // going to even, so 7.5 becomes 8 and 6.5 becomes 6.
            Bitmap image = new Bitmap(Convert.ToInt32(RenderSize.Width), Convert.ToInt32(RenderSize.Height));
            Graphics graphics = global::System.Drawing.Graphics.FromImage(image);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            // The whole bitmap is first filled with a colour of alpha 0, so every pixel the glyph
            // does not touch is transparent.
            Brush bgbrush = new SolidBrush(System.Drawing.Color.FromArgb(0, 255, 255, 255));
            graphics.FillRectangle(bgbrush, new Rectangle(0, 0, Convert.ToInt32(RenderSize.Width), Convert.ToInt32(RenderSize.Height)));
            bgbrush.Dispose();

            Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(FontColor));
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // SingleBitPerPixelGridFit draws without antialiasing, so each pixel is either fully
            // in the glyph or not at all.
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            // Any exception from DrawString is swallowed, leaving a blank glyph of the measured
            // size.
            try
            {
                graphics.DrawString(Character.ToString(), Font, brush, new System.Drawing.PointF(0, 0));
            }
            catch
            {
            }

            graphics.Dispose();
            return image;
        }

        public BitmapSource RenderCharacterSetPreview(int ArgbColor)
        {
            List<Bitmap> renderedGlyphs = new List<Bitmap>();
            Font Font = GetFont();

            foreach (char Character in CharacterSet)
            {
                System.Drawing.SizeF s = Character.GetCharacterSize(Font);
                Bitmap rawBitmap = RenderGlyph(Character, Font, s, ArgbColor);

                if (Character != ' ') //optimize: don't pre-trim spaces
                {
                    Bitmap ptBitmap = rawBitmap.PreTrim();

                    renderedGlyphs.Add(ptBitmap);
                }
                else
                {
                    renderedGlyphs.Add(rawBitmap);
                }
            }

            int width = 0;
            int height = 0;

            foreach (Bitmap renderedGlyph in renderedGlyphs)
            {
                // Each glyph takes its width plus Tracking, rounded. For widths 5, 7 and 6 with
                // Tracking 1.0 this gives 6 + 8 + 7 = 21, and the decrement below makes it 20.
                // Height is taken from the last glyph.
                width += (int)Math.Round(renderedGlyph.Width + this.Tracking);
                height = renderedGlyph.Height;
            }

            width--;

            // An empty CharacterSet leaves width at -1, so no image is made and null is returned.
            if (width < 0)
            {
                return null;
            }

            BitmapSource image = null;

            using (Bitmap bmText = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bmText))
                {
                    for (int i = 0; i < renderedGlyphs.Count; i++)
                    {
                        // A glyph's x is the total width of the glyphs before it plus i * Tracking
                        // rounded; with the widths above the positions are 0, 6 and 14, and the
                        // last glyph ends at 20.
                        graphics.DrawImage(renderedGlyphs[i],
                            new Point(GetCurrentWidth(i, renderedGlyphs) +
                                      (int)Math.Round(i * this.Tracking), 0));
                    }
                }

                // TrimFinal cuts blank rows above and below the text. When nothing is marked it
                // returns bmText itself.
                using (Bitmap bmTrimmed = bmText.TrimFinal())
                {
                    // GetHbitmap creates an unmanaged GDI bitmap, so the finally block releases
                    // its handle whether or not the conversion succeeds.
                    IntPtr imghandle = bmTrimmed.GetHbitmap();
                    try
                    {
                        image = Imaging.CreateBitmapSourceFromHBitmap(imghandle,
                                IntPtr.Zero,
                                Int32Rect.Empty,
                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(imghandle);
                    }

                    if (image == null)
                    {
                        throw new NullReferenceException("Bad Image, HEEEAAAAALLP!");
                    }
                }

            }
            return image;
        }

        /// <summary>
        /// Sums the widths of the glyphs before index, without Tracking. For widths 5, 7 and 6 and
        /// index 2 it returns 12, and index 0 returns 0.
        /// </summary>
        private int GetCurrentWidth(int index, List<Bitmap> renderedGlyphs)
        {
            int width = 0;
            for (int i = 0; i < index; i++)
            {
                width += renderedGlyphs[i].Width;
            }
            return width;
        }
    }


}
