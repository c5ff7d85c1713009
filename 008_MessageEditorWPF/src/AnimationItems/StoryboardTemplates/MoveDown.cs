/*
 * Slide-in template that moves the control down into place from above the parent's top edge, with
 * speed and easing supplied by DirectionStoryboardTemplate.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class MoveDown : DirectionStoryboardTemplate
    {
        public static string THUMBNAIL_SOURCE = "pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Down(End).png";
        public static string TITLE = "Downward";
        public static string DESCRIPTION = "Animate an item onto the screen at the beginning of a frame from above.";

        DoubleAnimation mover1;

        /// <summary>
        /// The base class saves this as the type tag "MoveDown".
        /// </summary>
        protected override Type MyRealType  {  get { return typeof(MoveDown); } }

        public MoveDown(IPvUserControl selectedControl, Size ParentSize)
        {
            InitializeStoryboardTemplate(selectedControl);
            /* Hook-In Your Parameters Here */
            MyUserControl = selectedControl;
            MyParentSize = ParentSize;

            RegisterControls();

            /* Configure Panel Icon */
            ThumbnailSource = THUMBNAIL_SOURCE;

            /* Configure Panel Lable */
            Title = TITLE;

            /* Configure Panel Description */
            Description = DESCRIPTION;

            /* Set Edit Mode to TRUE */
            IsEditable = true;

            /* Set Panel to Enabled for Animations */
            IsEnabled = true;
        }

        /// <summary>
        /// Drops the field and empties the storyboard so the next CreateAnimation starts fresh.
        /// </summary>
        protected override void ClearAnimation()
        {
            mover1 = null;
            MyStoryboard.Children.Clear();
        }

        /// <summary>
        /// From is -(Y + Height). A control at Y 100 with height 50 starts offset by -150, its
        /// bottom edge at the parent's top, and ends at offset 0. The easing index picks both
        /// ratios, which WPF requires to sum to at most 1.
        /// </summary>
        protected override void CreateAnimation()
        {
            /* Define our Game Objects Storyboard Animations */
            mover1 = new DoubleAnimation()
            {
                AccelerationRatio = StoryboardConfigurationControls.GetAcclerationFromIndex((int)MyEasing),
                DecelerationRatio = StoryboardConfigurationControls.GetDecelerationFromIndex((int)MyEasing),
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed),
                From = (-(MyUserControl.MyLocation.Y + MyUserControl.MySize.Height)),
                To = 0
            };

            /* Add Storyboards to Story Host */
            Storyboard.SetTarget(mover1, MyUserControl as UserControl);
            // The control's RenderTransform must have a first child with a Y property, such as a
            // TranslateTransform in a TransformGroup, or the path cannot resolve.
            Storyboard.SetTargetProperty(mover1, new PropertyPath("RenderTransform.Children[0].Y"));
            MyStoryboard.Children.Add(mover1);
        }
    }
}
