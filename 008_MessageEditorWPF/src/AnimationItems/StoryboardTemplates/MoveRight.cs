/*
 * Slide-in template that moves the control rightward into place, starting just past the parent's
 * left edge, with speed and easing from DirectionStoryboardTemplate.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class MoveRight : DirectionStoryboardTemplate
    {
        public static string THUMBNAIL_SOURCE = "pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Right(End).png";
        public static string TITLE = "Right";
        public static string DESCRIPTION = "Animate an item onto the screen at the beginning of a frame from the left.";

        DoubleAnimation mover1;

        /// <summary>
        /// The base class saves this as the type tag "MoveRight".
        /// </summary>
        protected override Type MyRealType  {  get { return typeof(MoveRight); } }

        public MoveRight(IPvUserControl selectedControl, Size ParentSize)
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
        /// Clears the storyboard so a rebuild leaves one animation, not two.
        /// </summary>
        protected override void ClearAnimation()
        {
            mover1 = null;
            MyStoryboard.Children.Clear();
        }

        /// <summary>
        /// From is -(X + Width): at X 200 with width 100 the control starts offset by -300, its
        /// right edge at the parent's left edge, and ends at 0. Only the control's own location and
        /// size are used, not MyParentSize; easing sets both ratios.
        /// </summary>
        protected override void CreateAnimation()
        {
            /* Define our Game Objects Storyboard Animations */
            mover1 = new DoubleAnimation()
            {
                AccelerationRatio = StoryboardConfigurationControls.GetAcclerationFromIndex((int)MyEasing),
                DecelerationRatio = StoryboardConfigurationControls.GetDecelerationFromIndex((int)MyEasing),
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed),
                From = (-(MyUserControl.MyLocation.X + MyUserControl.MySize.Width)),
                To = 0
            };

            /* Add Storyboards to Story Host */
            Storyboard.SetTarget(mover1, MyUserControl as UserControl);
            // Animates X of the first RenderTransform child, which must therefore expose an X
            // property.
            Storyboard.SetTargetProperty(mover1, new PropertyPath("RenderTransform.Children[0].X"));
            MyStoryboard.Children.Add(mover1);
        }
    }
}
