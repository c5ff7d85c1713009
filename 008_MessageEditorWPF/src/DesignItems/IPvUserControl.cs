/*
 * Contract for a control placed on a designer pane. It keeps the mouse state used while dragging,
 * its size, location and angle, and its translate, rotate and scale transforms. It also holds the
 * selection state, the active editing tool and the corner being resized or rotated. Change events
 * let other code react when the control changes.
 */
using System.Windows.Controls;
using System.Windows;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Panes.Tools;
using MessageEditor_WPF.DesignItems.Properties;
using System.Windows.Media;

namespace MessageEditor_WPF.DesignItems
{
    /// <summary>
    /// Inherits IsMonochrome from IPvMonochrome, so every implementer also exposes that flag.
    /// </summary>
    public interface IPvUserControl : IPvMonochrome
    {
        //Physical
        bool IsMouseDragging { get; set; }
        Point MouseDownPoint { get; set; }
        double MouseDownAngleCache { get; set; }
        Point MouseDownFrameCurrentLocation { get; set; }
        Size MyCacheSize { get; set; }
        bool PvUserControlLoaded { get; }
        /// <summary>
        /// The lower-case name differs from the other members, and implementers must match it
        /// exactly.
        /// </summary>
        bool hasBeenMoved { get; set; }
        /// <summary>
        /// Tells callers which PvDesignItemType the control is, such as TextBlock or Movie.
        /// </summary>
        PvDesignItemType DesignItemType { get; }

        void InvalidateProperties();
        void UpdateControl();

        void UpdateRotateSize(double width, double height);

        IisProperty DefaultProperty { get; }

        bool AlwaysOnTop { get; set; }

        event RoutedEventHandler OnControlChanged;
        event RoutedEventHandler OnVisualControlChanged;

        FrameworkElement RotatingElement { get; }
        FrameworkElement RotatingVisualElement { get; }
        Size MySize { get; set; }
        Point MyLocation { get; set; }
        double MyAngle { get; set; }
        Size MyOriginalContentSize { get; }
        Size MyParentSize { get; }
        DesignerPane MyDesignerPane { get; }

        bool Selected { get; set; }

        bool CanMove { get; }

        PvTools EditingTool { get; set; }
        /// <summary>
        /// The value can also be Center, besides the eight edge and corner positions.
        /// </summary>
        PvUserControlCorner ResizingCorner { get; set; }
        RotateCorner RotatingCorner { get; set; }

        void Closing();

        /// <summary>
        /// The three transforms are get-only, so callers adjust their properties and cannot replace
        /// the objects through this contract.
        /// </summary>
        TranslateTransform TransformTranslate { get; }
        RotateTransform TransformRotate { get; }
        ScaleTransform TransformScale { get; }

        event RoutedEventHandler OnSelfRemoved;
        event RoutedEventHandler OnCanMoveChanged;
    }
}
