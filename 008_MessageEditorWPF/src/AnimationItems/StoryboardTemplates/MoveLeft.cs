/*
 * Slide-in template that moves the control leftward into place, starting at the parent's right
 * edge, with speed and easing from DirectionStoryboardTemplate.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class MoveLeft : DirectionStoryboardTemplate
    {
        public static string THUMBNAIL_SOURCE = "pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Left(End).png";
        public static string TITLE = "Left";
        public static string DESCRIPTION = "Animate an item onto the screen at the beginning of a frame from the right.";

        DoubleAnimation mover1;

        /// <summary>
        /// The base class saves this as the type tag "MoveLeft".
        /// </summary>
        protected override Type MyRealType  {  get { return typeof(MoveLeft); } }

        /// <summary>
        /// MyParentSize must be set before any CreateAnimation call, since From reads its width.
        /// </summary>
        public MoveLeft(IPvUserControl selectedControl, Size ParentSize)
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
        /// Empties the storyboard so only one X animation exists after a rebuild.
        /// </summary>
        protected override void ClearAnimation()
        {
            mover1 = null;
            MyStoryboard.Children.Clear();
        }

        /// <summary>
        /// From is parent width minus X: with width 800 and X 300 the control starts offset by 500,
        /// putting its left edge on the parent's right edge, and ends at 0; the ratios come from
        /// the easing index.
        /// </summary>
        protected override void CreateAnimation()
        {
            /* Define our Game Objects Storyboard Animations */
            mover1 = new DoubleAnimation()
            {
                AccelerationRatio = StoryboardConfigurationControls.GetAcclerationFromIndex((int)MyEasing),
                DecelerationRatio = StoryboardConfigurationControls.GetDecelerationFromIndex((int)MyEasing),
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed),
                From = (MyParentSize.Width - MyUserControl.MyLocation.X),
                To = 0
            };

            /* Add Storyboards to Story Host */
            Storyboard.SetTarget(mover1, MyUserControl as UserControl);
            // Requires the first child of the control's RenderTransform to expose X, such as a
            // TranslateTransform in a TransformGroup.
            Storyboard.SetTargetProperty(mover1, new PropertyPath("RenderTransform.Children[0].X"));
            MyStoryboard.Children.Add(mover1);
        }
    }
}
