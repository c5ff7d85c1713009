using System;

namespace FileInterface
{
    /// <summary>
    /// Holds profile data (TimeSpan) for a string input used to identify what the profile data is of
    /// </summary>
    public class ProfileStamp
    {
        /// <summary>
        /// Set only by the constructor; the class exposes no setter, so a stamp cannot be changed
        /// after it is created.
        /// </summary>
        private string _Tag;

        /// <summary>
        /// Gets the string token used to identify the time profiled
        /// </summary>
        public string Tag
        {
            get {return _Tag;}
        }

        private TimeSpan _Interval;

        /// <summary>
        /// Gets the TimeSpan profiled
        /// </summary>
        public TimeSpan Interval
        {
            // For stamps built by TagReaderDataTypes, this is the time since the previous stamp,
            // in whole milliseconds.
            get {return _Interval;}
        }

        /// <summary>
        /// Creates a new instance of a ProfileStamp according to the specified input
        /// </summary>
        /// <param name="tag">The string token used to identify the TimeSpan interval profiled</param>
        /// <param name="interval">The time interval profiled</param>
        public ProfileStamp(string tag, TimeSpan interval)
        {
            //This function is the class constructor for ProfileStamp.
            _Tag=tag;
            // Tag may be null, for example when the read it records failed before a tag was read.
            _Interval=interval;
        }
    }
}
