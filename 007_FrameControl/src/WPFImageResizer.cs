/*
 * Scales a raw 32-bit pixel buffer to another size by drawing it through WPF. The data is written
 * into a WriteableBitmap, shown in an Image inside a Grid laid out at the destination size,
 * rendered into a RenderTargetBitmap and copied out as bytes. The constructor fixes both sizes and
 * allocates the two bitmaps once. Resize reuses them, builds the Grid and Image on its first call
 * and lays them out only once, and applies the current Stretch and Background on every call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using wpfBrush = System.Windows.Media.Brush;

namespace FrameControl
{
    public class WPFImageResizer
    {

        public Size SourceSize { get; protected set; }
        public Size DestSize { get; protected set; }
        public Stretch Stretch { get; set; }
        public wpfBrush Background { get; set; }

        private Grid MyGrid;
        private Image MyImage;
        private WriteableBitmap MySource;
        private RenderTargetBitmap MyTarget;
        /// <summary>
        /// Set after the first layout; the grid is not arranged again, since DestSize cannot change
        /// after construction.
        /// </summary>
        private bool Arranged = false;

        /// <summary>
        /// Defaults to no stretching and a black background.
        /// </summary>
        public WPFImageResizer(int SourceWidth, int SourceHeight, int DestWidth, int DestHeight)
            : this(SourceWidth, SourceHeight, DestWidth, DestHeight, Stretch.None, Brushes.Black)
        {
        }

        public WPFImageResizer(int SourceWidth, int SourceHeight, int DestWidth, int DestHeight, Stretch Stretch)
            : this(SourceWidth, SourceHeight, DestWidth, DestHeight, Stretch, Brushes.Black)
        {
        }

        public WPFImageResizer(int SourceWidth, int SourceHeight, int DestWidth, int DestHeight, Stretch Stretch, wpfBrush Background)
        {
            this.Stretch = Stretch;
            this.Background = Background;

            SourceSize = new Size(SourceWidth, SourceHeight);
            DestSize = new Size(DestWidth, DestHeight);

            // Explicitly specifying the other parms to avoid confusion
            MySource = new WriteableBitmap(SourceWidth, SourceHeight, 96, 96, PixelFormats.Pbgra32, BitmapPalettes.BlackAndWhite);
            // Both bitmaps are premultiplied BGRA at 96 dpi, four bytes per pixel, which the
            // strides in Resize rely on.
            MyTarget = new RenderTargetBitmap(DestWidth, DestHeight, 96, 96, PixelFormats.Pbgra32);   
        }

        /// <summary>
        /// SourceData must hold SourceWidth by SourceHeight premultiplied BGRA pixels with rows of
        /// SourceWidth times 4 bytes. DestData must have room for DestWidth times DestHeight times
        /// 4 bytes.
        /// </summary>
        public void Resize(Array SourceData, ref byte[] DestData)
        {
            // Load the source data into the source object
            MySource.WritePixels(new Int32Rect(0, 0, (int)SourceSize.Width, (int)SourceSize.Height), SourceData, (int)SourceSize.Width * 4, 0);

            if (MyGrid == null || MyImage == null)
            {
                MyGrid = new Grid();

                MyImage = new Image();
                MyGrid.Children.Add(MyImage);
            }

            MyGrid.Background = Background;
            MyImage.Stretch = Stretch;
            MyImage.Source = MySource;

            if (Arranged == false)
            {
                MyGrid.Arrange(new Rect(DestSize));
                Arranged = true;
            }

            // The grid is drawn with its background into the target, and its rows of DestWidth
            // times 4 bytes are then copied into DestData.
            MyTarget.Render(MyGrid);
            MyTarget.CopyPixels(DestData, 4 * (int)DestSize.Width, 0);
        }
    }
}
