/*
 * A clickable card for a storyboard template, showing a title, description and thumbnail, with a
 * faded selection highlight and a press effect. The constructor installs a scale transform that
 * the mouse handlers shrink on press and restore on release. Mouse capture links the two handlers,
 * so the release is seen even if the pointer leaves the card. The template, the animation and the
 * property list are only stored here for other code to use.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.Panes.Animation
{
    /// <summary>
    /// Interaction logic for StoryboardTemplateItem.xaml
    /// </summary>
    public partial class StoryboardTemplateItem : UserControl
    {
        /// <summary>
        /// The backing field updates at once, so the getter returns the new state while the 60 ms
        /// highlight fade is still running. Each assignment starts a fresh fade toward opacity 1 or
        /// 0.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                if (_IsSelected)
                {
                    DoubleAnimation display = new DoubleAnimation();
                    display.To = 1d;
                    display.Duration = TimeSpan.FromMilliseconds(60);
                    rectangleSelected.BeginAnimation(Shape.OpacityProperty, display);
                }
                else
                {
                    DoubleAnimation display = new DoubleAnimation();
                    display.To = 0d;
                    display.Duration = TimeSpan.FromMilliseconds(60);
                    rectangleSelected.BeginAnimation(Shape.OpacityProperty, display);
                }
            }
        }
        bool _IsSelected;

        public MessageEditor_WPF.AnimationItems.StoryboardTemplate MyAnimationTemplate { get; set; }

        public DoubleAnimation Animation;

        public string Title
        {
            get
            {
                return textBlockTitle.Text;
            }
            set
            {
                textBlockTitle.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return textBlockDescription.Text;
            }
            set
            {
                textBlockDescription.Text = value;
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                return image.Source;
            }
            set
            {
                image.Source = value;
            }
        }

        ScaleTransform scaleTransform;

        /// <summary>
        /// Begins empty and can be replaced only from this class or a subclass, though outside code
        /// can still add and remove elements.
        /// </summary>
        public List<UIElement> Properties { get; protected set; }

        public StoryboardTemplateItem()
        {
            InitializeComponent();
            Properties = new List<UIElement>();

            // The card scales through this one ScaleTransform. Setting RenderTransformOrigin to
            // (0.5, 0.5) makes it shrink toward its center instead of its top-left corner.
            scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = 0.5;
            scaleTransform.CenterY = 0.5;
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = scaleTransform;
        }

        /// <summary>
        /// Shrinks the card to 96% over 60 ms. A DecelerationRatio of 1 makes it slow down toward
        /// the end of the press.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DoubleAnimation scaleXTransform = new DoubleAnimation();
            scaleXTransform.To = 0.96;
            scaleXTransform.Duration = TimeSpan.FromMilliseconds(60);
            scaleXTransform.DecelerationRatio = 1d;
            DoubleAnimation scaleYTransform = new DoubleAnimation();
            scaleYTransform.To = 0.96;
            scaleYTransform.Duration = TimeSpan.FromMilliseconds(60);
            scaleYTransform.DecelerationRatio = 1d;
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXTransform);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYTransform);
            // Capturing the mouse sends the matching MouseUp here even when the button is released
            // outside the card.
            this.CaptureMouse();
        }

        /// <summary>
        /// Acts only if this card holds the capture from its own MouseDown. The scale goes back to
        /// 1 only when the pointer is directly over the card; otherwise the capture is just
        /// released.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                if (this.IsMouseDirectlyOver)
                {
                    DoubleAnimation scaleXTransform = new DoubleAnimation();
                    scaleXTransform.To = 1;
                    scaleXTransform.Duration = TimeSpan.FromMilliseconds(60);
                    scaleXTransform.AccelerationRatio = 1d;
                    DoubleAnimation scaleYTransform = new DoubleAnimation();
                    scaleYTransform.To = 1;
                    scaleYTransform.Duration = TimeSpan.FromMilliseconds(60);
                    scaleYTransform.AccelerationRatio = 1d;
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXTransform);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYTransform);
                }
                this.ReleaseMouseCapture();
            }
        }
    }
}
