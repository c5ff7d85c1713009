/*
 * Builds the speed and easing combo boxes shown as template settings, and turns a selected index
 * back into a duration or an easing ratio. The item order in each combo is the index order that
 * the matching lookup switch expects, so the two must change together. Each combo's Tag holds its
 * label text.
 */
using System;
using System.Windows.Controls;

namespace MessageEditor_WPF.AnimationItems
{
    enum StoryboardConfigurationEasings
    {
        ExtremeDeceleration = 0,
        Deceleration = 1,
        None = 2,
        Acceleration = 3,
        Extreme_Acceleration = 4,
    }
    internal static class StoryboardConfigurationControls
    {
        /// <summary>
        /// Items run from slowest to fastest, and index 1, Normal, is preselected.
        /// </summary>
        public static ComboBox CreateSpeedComboBox()
        {
            ComboBox tr = new ComboBox();
            tr.Tag = "Speed:";
            tr.IsEditable = false;
            tr.Items.Add("Slow");
            tr.Items.Add("Normal");
            tr.Items.Add("Fast");
            tr.Items.Add("Extreme");
            tr.SelectedIndex = 1;

            return tr;
        }
        /// <summary>
        /// Index 0 gives 4 s, 2 gives 1 s and 3 gives 0.25 s. Index 1 and any other value,
        /// including -1, fall through to 2 s.
        /// </summary>
        public static TimeSpan GetSpeedFromIndex(int index)
        {
            switch (index)
            {
                case 0: return TimeSpan.FromSeconds(4);
                default:
                case 1: return TimeSpan.FromSeconds(2);
                case 2: return TimeSpan.FromSeconds(1);
                case 3: return TimeSpan.FromSeconds(0.25);
            }
        }

        public static ComboBox CreateEasingComboBox()
        {
            ComboBox tr = new ComboBox();
            tr.Tag = "Easing:";
            tr.IsEditable = false;
            tr.Items.Add("Extreme Deceleration");
            tr.Items.Add("Deceleration");
            tr.Items.Add("None");
            tr.Items.Add("Acceleration");
            tr.Items.Add("Extreme Acceleration");
            tr.SelectedIndex = 2;

            return tr;
        }
        /// <summary>
        /// Only the acceleration items give a nonzero ratio: 3 gives 0.5 and 4 gives 1. Anything
        /// else gives 0.
        /// </summary>
        public static double GetAcclerationFromIndex(int index)
        {
            switch (index)
            {
                default:
                case 0: return 0;
                case 1: return 0;
                case 2: return 0;
                case 3: return 0.5;
                case 4: return 1;
            }
        }
        /// <summary>
        /// Mirrors the acceleration lookup: 0 gives 1, 1 gives 0.5 and every other index gives 0,
        /// so no index sets both ratios at once.
        /// </summary>
        public static double GetDecelerationFromIndex(int index)
        {
            switch (index)
            {
                case 0: return 1;
                case 1: return 0.5;
                default:
                case 2: return 0;
                case 3: return 0;
                case 4: return 0;
            }
        }
    }

}
