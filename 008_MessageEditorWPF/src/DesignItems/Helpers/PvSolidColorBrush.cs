/*
 * Wraps a WPF SolidColorBrush as a designer brush. Setting MyBrush stores it and raises
 * OnBrushUpdated. Saving delegates to the held brush's SaveBrush, and loading wraps the brush that
 * the reader returns.
 */
using System;
using System.Windows;
using System.Windows.Media;

using MessageEditor_WPF.DesignItems;
using FileInterface;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems.Helpers
{
    public class PvSolidColorBrush : IPvDesignerBrush
    {
        public event System.Windows.RoutedEventHandler OnBrushUpdated;
        public System.Windows.Media.Brush MyBrush
        {
            get { return _MyBrush; }
            set {
                // The as cast turns any other brush type into null, and the update event fires
                // either way.
                _MyBrush = value as SolidColorBrush;
                if (OnBrushUpdated != null)
                    OnBrushUpdated(this, new System.Windows.RoutedEventArgs());
            }
        }
        private SolidColorBrush _MyBrush;

        #region Constructors

        #region IDisposable Members

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion


        #endregion

        #region IPvDesignerBrush Members

        public void SaveDesignerBrush(TagReader Reader)
        {
            this._MyBrush.SaveBrush(Reader);
        }
        public static IPvDesignerBrush LoadDesignerBrush(TagReaderDataTypes Reader)
        {
            // A loaded brush that is not a SolidColorBrush becomes null through the cast.
            return new PvSolidColorBrush(Reader.LoadBrush() as SolidColorBrush);
        }
        #endregion

        public PvSolidColorBrush(SolidColorBrush Brush)
        {
            this.MyBrush = Brush;
        }
    }
}
