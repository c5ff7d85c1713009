/*
 * Contract for a wrapper that exposes a WPF Brush, raises OnBrushUpdated, and saves itself through
 * a TagReader.
 */
using System.Windows.Media;
using System.Windows;

namespace MessageEditor_WPF.DesignItems
{
    public interface IPvDesignerBrush
    {
        Brush MyBrush { get; }

        event RoutedEventHandler OnBrushUpdated;

        void Dispose();
        void SaveDesignerBrush(FileInterface.TagReader Reader);
    }
}
