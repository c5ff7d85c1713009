/*
 * Wraps a WPF GradientBrush as a designer brush. Setting MyBrush stores it and raises
 * OnBrushUpdated. Saving passes the reader to the held brush's SaveBrush, and loading wraps
 * whatever brush the reader returns.
 */
using System;
using System.Windows;
using System.Windows.Media;

using MessageEditor_WPF.DesignItems;
using FileInterface;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems.Helpers
{
    public class PvGradientBrush : IPvDesignerBrush
    {
        public event System.Windows.RoutedEventHandler OnBrushUpdated;

        public System.Windows.Media.Brush MyBrush
        {
            get { return _MyBrush; }
            set
            {
                // The as cast stores null for any brush that is not a GradientBrush, such as a
                // SolidColorBrush, and OnBrushUpdated still fires.
                _MyBrush = value as GradientBrush;
                if (OnBrushUpdated != null)
                    OnBrushUpdated(this, new System.Windows.RoutedEventArgs());
            }
        }
        private GradientBrush _MyBrush;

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
            // If the loaded brush is of another kind, the cast gives null and the wrapper holds no
            // brush.
            return new PvGradientBrush(Reader.LoadBrush() as GradientBrush);
        }
        #endregion

        public PvGradientBrush(GradientBrush Brush)
        {
            this.MyBrush = Brush;
        }
    }
}
