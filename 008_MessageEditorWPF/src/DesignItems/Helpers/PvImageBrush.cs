/*
 * Wraps a WPF ImageBrush as a designer brush and exposes the local path of its image. Assigning
 * MyBrush keeps only ImageBrush values and raises OnBrushUpdated. Saving goes through the held
 * brush's SaveBrush, and loading wraps the brush read from the tag reader.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.DesignItems;
using FileInterface;
using MessageEditor_WPF.Saving;
using System.Windows.Markup;
using System.Windows.Controls;


namespace MessageEditor_WPF.DesignItems.Helpers
{
    class PvImageBrush : IPvDesignerBrush
    {
        public event System.Windows.RoutedEventHandler OnBrushUpdated;
        public System.Windows.Media.Brush MyBrush
        {
            get { return _MyBrush; }
            set
            {
                // Any brush that is not an ImageBrush becomes null here, but listeners are still
                // notified.
                _MyBrush = value as ImageBrush;
                if (OnBrushUpdated != null)
                    OnBrushUpdated(this, new System.Windows.RoutedEventArgs());
            }
        }
        private ImageBrush _MyBrush;

        /// <summary>
        /// Returns the local path of the image's URI; a file URI gives an ordinary file-system
        /// path.
        /// </summary>
        public string SourceURI
        {
            get
            {
                // Returns placeholder text when no brush is held.
                if (_MyBrush == null)
                    return "Invalid Source";
                // Gives a path only when ImageSource is a BitmapImage loaded from a URI. Any other image
                // source also gives the placeholder text.
                BitmapImage bitmap = _MyBrush.ImageSource as BitmapImage;
                if (bitmap == null || bitmap.UriSource == null)
                    return "Invalid Source";
                return bitmap.UriSource.LocalPath;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion


        #region IPvDesignerBrush Members

        /// <summary>
        /// Writes through the held brush's SaveBrush.
        /// </summary>
        public void SaveDesignerBrush(TagReader Reader)
        {
            this._MyBrush.SaveBrush(Reader);
        }
        public static IPvDesignerBrush LoadDesignerBrush(TagReaderDataTypes Reader)
        {
            // The reader's brush is cast to ImageBrush, so a brush of another kind gives a wrapper
            // with a null brush.
            return new PvImageBrush(Reader.LoadBrush() as ImageBrush);
        }
        #endregion

        /// <summary>
        /// Goes through the MyBrush setter, so handlers already attached would be raised, although
        /// none can be attached yet during construction.
        /// </summary>
        public PvImageBrush(ImageBrush Brush)
        {
            this.MyBrush = Brush;
        }
    }
}
