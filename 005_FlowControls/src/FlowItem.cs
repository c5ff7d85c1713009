/*
 * Builds the visual tile for one entry of a FlowControl: a canvas sized from the parent's itemSize
 * and filled with the given brush. On it sit a thin black border, a 64x64 thumbnail with a rounded
 * black box, a title to the right of the thumbnail, a description below it, and a selection border
 * on top. The canvas Tag points back to the item, so code that only has the visual can reach it.
 * Properties expose the frame, labels and texts, and let callers move the description or swap the
 * thumbnail.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FlowControls
{
    public class FlowItem
    {
        #region - members -
        Canvas canvas;

        Canvas shadow;
        public Canvas thumbnail;
        public Border border;
        public TextBlock lbTitle;
        public TextBlock lbDescription;
        public Border rectSelected;
        internal int index;
        int itemIndex = 0;
        public object Tag;
        #endregion

        #region - constructors -
        /// <summary>
        /// Leaves every element null, so Frame returns null and Title, Description and
        /// DescriptionPosition throw until the full constructor has been used.
        /// </summary>
        public FlowItem()
        {
        }

        public FlowItem(FlowControl Parent, Brush Color, string Title, string Description, int Index)
        {
            canvas = new Canvas();
            // Mouse events report the canvas, not this object, and the Tag is how a handler gets
            // back to the FlowItem.
            canvas.Tag = this;
            canvas.Width = Parent.itemSize.Width;
            canvas.Height = Parent.itemSize.Height;
            canvas.Background = Color;

            shadow = new Canvas();
            shadow.Width = Parent.itemSize.Width;
            shadow.Height = Parent.itemSize.Height;
            shadow.Background = Color;
            shadow.RenderTransform = new RotateTransform(180);
            // The vertical gradient (90 degrees) fades from fully transparent to alpha 40 of 255,
            // about 16% opacity.
            shadow.OpacityMask = new LinearGradientBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255), System.Windows.Media.Color.FromArgb(40, 255, 255, 255), 90);

            border = new Border();
            border.Width = Parent.itemSize.Width;
            border.Height = Parent.itemSize.Height;
            // A Transparent background, unlike a null one, still receives hit tests across the
            // whole border area.
            border.Background = new SolidColorBrush(Colors.Transparent);
            border.BorderBrush = new SolidColorBrush(Colors.Black);
            border.BorderThickness = new Thickness(0.2);

            thumbnail = new Canvas();
            thumbnail.Width = 64;
            thumbnail.Height = 64;
            Border imgborder = new Border();
            imgborder.Width = 64;
            imgborder.Height = 64;
            imgborder.BorderBrush = new SolidColorBrush(Colors.Gray);
            imgborder.BorderThickness = new Thickness(1);
            // Both gradient stops are black, so the box is painted solid black.
            imgborder.Background = new LinearGradientBrush(Colors.Black, Colors.Black, 90);
            imgborder.CornerRadius = new CornerRadius(6);
            thumbnail.Children.Add(imgborder);

            lbTitle = new TextBlock();
            lbTitle.Text = Title;

            lbDescription = new TextBlock();
            lbDescription.Text = Description;

            // Later children draw on top, so the border is at the back and the labels sit above
            // the thumbnail.
            canvas.Children.Add(border);
            canvas.Children.Add(thumbnail);
            canvas.Children.Add(lbTitle);
            canvas.Children.Add(lbDescription);

            if (Parent.Orientation == Orientation.Horizontal)
            {
            }
            // The thumbnail spans 3 to 67 on both axes, so the title at x=69 and the description
            // at y=69 each start 2 units past its edge.
            Canvas.SetLeft(lbTitle, 69);
            Canvas.SetTop(lbTitle, 3);

            Canvas.SetLeft(lbDescription, 3);
            Canvas.SetTop(lbDescription, 69);

            Canvas.SetLeft(thumbnail, 3);
            Canvas.SetTop(thumbnail, 3);

            itemIndex = Index;
            rectSelected = new Border();

            rectSelected.Width = Parent.itemSize.Width;
            rectSelected.Height = Parent.itemSize.Height;
            // The border starts with a transparent brush and stays invisible until its BorderBrush
            // is changed; it is added last so it overlays every other child.
            rectSelected.BorderBrush = new SolidColorBrush(Colors.Transparent);
            canvas.Children.Add(rectSelected);
        }
        #endregion
        #region - properties -
        public Point DescriptionPosition
        {
            get { return new Point(Canvas.GetLeft(lbDescription), Canvas.GetTop(lbDescription)); }
            set
            {
                // The description's position starts at (3, 69) from the constructor.
                Canvas.SetLeft(lbDescription, value.X);
                Canvas.SetTop(lbDescription, value.Y);
            }
        }

        public Canvas Frame
        {
            get { return canvas; }
        }

        public Border FrameBorder
        {
            get { return border; }
        }

        public string Title
        {
            get { return lbTitle.Text; }
            set { lbTitle.Text = value; }
        }

        public string Description
        {
            get { return lbDescription.Text; }
            set { lbDescription.Text = value; }
        }

        public TextBlock LabelTitle
        {
            get { return lbTitle; }
        }

        public TextBlock LabelDescription
        {
            get { return lbDescription; }
        }

        public Canvas Thumbnail
        {
            get { return thumbnail; }
            // Replacing this swaps the thumbnail in the frame, keeping its z-order and position.
            set
            {
                // After a null assignment, later assignments only update the field, because this
                // check needs a thumbnail still present in the frame.
                if (canvas != null && thumbnail != null)
                {
                    int i = canvas.Children.IndexOf(thumbnail);
                    if (i >= 0)
                    {
                        canvas.Children.RemoveAt(i);
                        if (value != null)
                        {
                            canvas.Children.Insert(i, value);
                            // The new thumbnail is placed at (3, 3), the constructor's spot,
                            // whatever position it had before.
                            Canvas.SetLeft(value, 3);
                            Canvas.SetTop(value, 3);
                        }
                    }
                }
                thumbnail = value;
            }
        }

        public int Index
        {
            // Read-only; holds the constructor's Index argument, or 0 for an item built with the
            // parameterless constructor.
            get { return itemIndex; }
        }
        #endregion
    };
}
