using System;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.Utilities
{
    public static class EnumDescriptions
    {
        /// <summary>
        /// The text of the value's [Description] attribute, or the value's name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
            }
            return value.ToString();
        }
    }

    public static class TimelineExtensions
    {
        /// <summary>
        /// When the timeline stops, measured from its parent's start: BeginTime plus its active
        /// duration (speed ratio, auto-reverse and a repeat count or repeat duration included).
        /// Null when it never begins, or runs for an automatic or endless time.
        /// </summary>
        public static TimeSpan? GetEndTime(this Timeline timeline)
        {
            if (!timeline.BeginTime.HasValue)
            {
                return null;
            }
            RepeatBehavior repeat = timeline.RepeatBehavior;
            if (repeat.HasDuration)
            {
                return timeline.BeginTime.Value + repeat.Duration;
            }
            if (!timeline.Duration.HasTimeSpan || repeat == RepeatBehavior.Forever)
            {
                return null;
            }
            double ticks = timeline.Duration.TimeSpan.Ticks / timeline.SpeedRatio;
            if (timeline.AutoReverse)
            {
                ticks *= 2;
            }
            if (repeat.HasCount)
            {
                ticks *= repeat.Count;
            }
            return timeline.BeginTime.Value + TimeSpan.FromTicks((long)ticks);
        }
    }

    public static class UriExtensions
    {
        /// <summary>
        /// The pack URI of a resource compiled into this assembly, e.g. "Effects/Shaders/Monochrome.ps".
        /// </summary>
        public static Uri Unpack(string relativePath)
        {
            return new Uri("pack://application:,,,/" + typeof(UriExtensions).Assembly.GetName().Name + ";component/" + relativePath.TrimStart('/'), UriKind.Absolute);
        }
    }
}
