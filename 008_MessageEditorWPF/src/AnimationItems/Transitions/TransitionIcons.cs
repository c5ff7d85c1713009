/*
 * Maps a transition type, given either as the enum or as its description text, to a preview icon
 * loaded from the application's resources. Each icon property builds a new BitmapImage from a pack
 * URI on every access, so nothing is cached and callers never share an instance. Both lookups fall
 * back to the blank icon for anything they do not recognise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MessageEditor_WPF.Utilities;
using System.Windows.Media.Imaging;

namespace MessageEditor_WPF.AnimationItems.Transitions
{
    public static class TransitionIcons
    {
        /// <summary>
        /// Default sits on the None case, so an enum value with no case of its own, such as one
        /// cast from an unexpected integer, gets the blank icon.
        /// </summary>
        public static BitmapImage GetIcon(TransitionTypes TransitionType)
        {
            switch (TransitionType)
            {
                default:
                case TransitionTypes.None: return TransitionIcons.None;
                case TransitionTypes.Bars: return TransitionIcons.Bars;
                case TransitionTypes.BuildingBlocks: return TransitionIcons.BuildingBlocks;
                case TransitionTypes.Circles: return TransitionIcons.Circles;
                case TransitionTypes.FadeIn: return TransitionIcons.FadeIn;
                case TransitionTypes.RadarSweep: return TransitionIcons.RadarSweep;
                case TransitionTypes.Rain: return TransitionIcons.Rain;
                case TransitionTypes.Shatter: return TransitionIcons.Shatter;
                case TransitionTypes.SlideIn: return TransitionIcons.SlideIn;
                case TransitionTypes.Spin: return TransitionIcons.Spin;
                case TransitionTypes.WindowBlinds: return TransitionIcons.WindowBlinds;
                case TransitionTypes.ZoomIn: return TransitionIcons.ZoomIn;
            }
        }
        /// <summary>
        /// Walks every TransitionTypes value and compares its description text exactly, including
        /// case, returning the icon for the first match. This is the form in which TransitionHelper
        /// stores its type.
        /// </summary>
        public static BitmapImage GetIcon(String TransitionType)
        {
            foreach (TransitionTypes _t in (TransitionTypes[])Enum.GetValues(typeof(TransitionTypes)))
            {
                if (_t.GetDescription() == TransitionType)
                {
                    return TransitionIcons.GetIcon(_t);
                }
            }
            // Reached when no description matched, including for null or empty input.
            return TransitionIcons.None;
        }

        /// <summary>
        /// Every property follows this shape: a new BitmapImage over an absolute pack URI into the
        /// component's Transitions/Artwork resources. A missing resource shows up only when the
        /// property is read, not at startup.
        /// </summary>
        public static BitmapImage Bars { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/bars.png", UriKind.Absolute)); } }
        public static BitmapImage Blur { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/blur.png", UriKind.Absolute)); } }
        public static BitmapImage BuildingBlocks { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/blocks.png", UriKind.Absolute)); } }
        public static BitmapImage Circles { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/circle.png", UriKind.Absolute)); } }
        public static BitmapImage FadeIn { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/fade.png", UriKind.Absolute)); } }
        public static BitmapImage None { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/Blank.png", UriKind.Absolute)); } }
        public static BitmapImage RadarSweep { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/radar.png", UriKind.Absolute)); } }
        public static BitmapImage Rain { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/rain.png", UriKind.Absolute)); } }
        public static BitmapImage Shatter { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/shatter.png", UriKind.Absolute)); } }
        public static BitmapImage SlideIn { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/slide.png", UriKind.Absolute)); } }
        public static BitmapImage Spin { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/spin.png", UriKind.Absolute)); } }
        public static BitmapImage WindowBlinds { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/blinds.png", UriKind.Absolute)); } }
        public static BitmapImage ZoomIn { get { return new BitmapImage(new Uri(@"pack://application:,,,/MessageEditor;component/AnimationItems/Transitions/Artwork/zoom.png", UriKind.Absolute)); } }
    }
}
