/*
 * Positions and sizes a design control relative to the main window by writing the control's
 * MyLocation and MySize. The alignment methods only move the control, placing each axis at 0, at
 * the centre, or against the far edge, computed from the window's MySize and the control's MySize.
 * The stretch methods span the window along one or both axes. The fit methods scale from
 * MyOriginalContentSize with the aspect ratio kept and centre along the other axis, and FitAuto
 * picks which fit to use. Each call reads the sizes as they are at that moment.
 */
using MessageEditor_WPF.AnimationItems;
using MessageEditor_WPF.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.DesignItems.Helpers
{
    public static class LayoutDesignHelper
    {
        #region Alignment

        /// <summary>
        /// Centres on both axes: a window of 800x600 and a control of 200x100 give (300, 250). A
        /// control larger than the window gets a negative offset and overhangs both sides equally.
        /// </summary>
        public static void Function_AlignCenter(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point((Parent.Width / 2) - (Child.Width / 2), (Parent.Height / 2) - (Child.Height / 2));
        }

        /// <summary>
        /// X is centred as in AlignCenter, and Y puts the control's bottom edge on the window's
        /// bottom edge: 800x600 with 200x100 gives (300, 500).
        /// </summary>
        public static void Function_AlignBottom(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point((Parent.Width / 2) - (Child.Width / 2), (Parent.Height - Child.Height));
        }

        /// <summary>
        /// The bottom offset is the same as in AlignBottom, and X is pinned to the left edge.
        /// </summary>
        public static void Function_AlignBottomLeft(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point(0, (Parent.Height - Child.Height));
        }

        /// <summary>
        /// Both offsets are measured from the far edges: 800x600 with 200x100 gives (600, 500).
        /// </summary>
        public static void Function_AlignBottomRight(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point((Parent.Width - Child.Width), Parent.Height - Child.Height);
        }

        /// <summary>
        /// Pins X to the left edge and centres Y.
        /// </summary>
        public static void Function_AlignLeft(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point(0, (Parent.Height / 2) - (Child.Height / 2));
        }

        /// <summary>
        /// Puts the right edges together and centres Y.
        /// </summary>
        public static void Function_AlignRight(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point((Parent.Width - Child.Width), (Parent.Height / 2) - (Child.Height / 2));
        }

        /// <summary>
        /// Centres X and pins Y to the top edge.
        /// </summary>
        public static void Function_AlignTop(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point((Parent.Width / 2) - (Child.Width / 2), 0);
        }

        /// <summary>
        /// Only the location changes, to the origin, and the size is left as it is.
        /// </summary>
        public static void Function_AlignTopLeft(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point(0, 0);
        }

        public static void Function_AlignTopRight(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point((Parent.Width - Child.Width), 0);
        }

        #endregion

        #region Stretching

        /// <summary>
        /// Discards the control's own size; it takes the origin and exactly the window's size.
        /// </summary>
        public static void Function_StretchFill(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            control.MyLocation = new Point(0,0);
            control.MySize = new Size(Parent.Width, Parent.Height);
        }

        public static void Function_StretchHorizontal(IPvUserControl control, MainWindow MyParent)
        {
            //will maintain the relative top and bottom (aka…Y Axis)
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            // The current Y is read before the location is replaced, so the vertical position
            // carries over unchanged.
            control.MyLocation = new Point(0, control.MyLocation.Y);
            control.MySize = new Size(Parent.Width, Child.Height);
        }

        public static void Function_StretchVertical(IPvUserControl control, MainWindow MyParent)
        {
            //will maintain the relative left and right (aka…X AXIS) 
            Size Parent = MyParent.MySize;
            Size Child = control.MySize;

            // The current X is kept, so only the vertical position and the height change.
            control.MyLocation = new Point(control.MyLocation.X, 0);
            control.MySize = new Size(Child.Width, Parent.Height);
        }

        #endregion

        #region Fits

        /// <summary>
        /// Compares width-to-height ratios. For example, content of 1920x1080 (about 1.78) in an
        /// 800x600 window (about 1.33) is relatively wider, so it is fitted horizontally to 800x450
        /// at Y 75. Equal ratios go to FitVertical. Because it reads the original content size
        /// rather than the current size, repeated calls give the same result.
        /// </summary>
        public static void Function_FitAuto(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MyOriginalContentSize;

            if (Child.Width / Child.Height > Parent.Width / Parent.Height)
            {
                Function_FitHorizontal(control, MyParent);
                return;
            }

            Function_FitVertical(control, MyParent);
        }

        /// <summary>
        /// The scale comes from the widths. Content of 400x300 in an 800x600 window gives a factor
        /// of 2, a size of 800x600 and Y 0. Called directly on content that is taller than the
        /// window's ratio, the height exceeds the window and Y goes negative.
        /// </summary>
        public static void Function_FitHorizontal(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MyOriginalContentSize;

            double ScalingFactor = Parent.Width / Child.Width;

            double NewChildWidth = Parent.Width;
            double NewChildHeight = Child.Height * ScalingFactor;

            control.MySize = new Size(NewChildWidth, NewChildHeight);
            control.MyLocation = new Point(0, (Parent.Height / 2) - (NewChildHeight / 2));

        }

        /// <summary>
        /// Content of 1080x1920 in an 800x600 window gives a factor of 0.3125, a size of 337.5x600
        /// and X 231.25.
        /// </summary>
        public static void Function_FitVertical(IPvUserControl control, MainWindow MyParent)
        {
            Size Parent = MyParent.MySize;
            Size Child = control.MyOriginalContentSize;

            double ScalingFactor = Parent.Height / Child.Height;

            double NewChildWidth = Child.Width * ScalingFactor;
            double NewChildHeight = Parent.Height;

            control.MySize = new Size(NewChildWidth, NewChildHeight);
            control.MyLocation = new Point((Parent.Width / 2) - (NewChildWidth / 2), 0);

        }

        /// <summary>
        /// Restores the unscaled content size but keeps the current location, so the control is not
        /// re-centred.
        /// </summary>
        public static void Function_StretchNone(IPvUserControl control, MainWindow MyParent)
        {
            control.MySize = control.MyOriginalContentSize;
        }
        #endregion
    }
}
