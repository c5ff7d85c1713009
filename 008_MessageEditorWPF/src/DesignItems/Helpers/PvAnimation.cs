/*
 * Holds an animation's start time and length, and derives its end time from them.
 */
using System;
using System.Windows.Media.Animation;

using MessageEditor_WPF.DesignItems;

namespace MessageEditor_WPF.DesignItems.Helpers
{
    public class PvAnimation
    {
        public TimeSpan Duration
        {
            get;
            set;
        }
        public TimeSpan BeginTime
        {
            get;
            set;
        }
        /// <summary>
        /// Computed on each read, so it follows later changes: a begin time of 2 s with a duration
        /// of 3 s gives 5 s.
        /// </summary>
        public TimeSpan EndTime
        {
            get
            {
                return this.BeginTime + this.Duration;
            }
        }

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public PvAnimation()
        {

        }

        public PvAnimation(TimeSpan BeginTime, TimeSpan Duration)
        {
            this.BeginTime = BeginTime;
            this.Duration = Duration;
        }
        #endregion

    }
}
