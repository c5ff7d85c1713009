using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FileInterface
{
    /// <summary>
    /// Represents an wrapper encapsulating a TagReader with error handling and a result reference
    /// </summary>
    public class TagReaderDataTypes
    {
        private TagReader tgGlobal;

        /// <summary>
        /// Gets or sets the results of the last tag read request
        /// </summary>
        public TagResults Results;

        private Stopwatch swProfile;

        private bool isProfiling;

        /// <summary>
        /// Gets or sets a list of ProfileStamps for each tag read request
        /// </summary>
        public List<ProfileStamp> lStamps{get;protected set;}

        /// <summary>
        /// Creates a new instance of a TagReaderDataTypes
        /// </summary>
        /// <param name="tg">The TagReader to use to read from the stream</param>
		public TagReaderDataTypes(TagReader tg)
        {
            // This constructor does not profile, so lStamps stays null.
            tgGlobal=tg;
            Results=new TagResults();
            Results.StringResult="";
            Results.ResultValid=false;
            Results.Tag="";
            Results.BinaryData=null;
        }

        /// <summary>
        /// Creates a new instance of a TagReaderDataTypes
        /// </summary>
        /// <param name="tg">The TagReader to use to read from the stream</param>
        /// <param name="profile">True to profile tag read requests, false otherwise</param>
        public TagReaderDataTypes(TagReader tg, bool profile)
        {
            tgGlobal=tg;
            Results=new TagResults();
            Results.StringResult="";
            Results.ResultValid=false;
            Results.Tag="";
            Results.BinaryData=null;

            // When profiling, the stopwatch is created but not started, so the first stamp shows
            // zero.
            isProfiling=profile;
            if(isProfiling)
            {
                lStamps=new List<ProfileStamp>();
                swProfile=new Stopwatch();
            }
        }
        
        /// <summary>
        /// Reads the next tag in the stream after the current cursor position
        /// </summary>
        public bool ReadNextTag()
        {
            // StringResult is null for binary blocks, because objTags[1] is a byte[] there.
            object[] objTags=null;  // Results returned
            bool bSuccess=false;  // True on success

            Results.ResultValid=false;  // Result state defaults to false
            try
            {
                // Request next tag from file
                objTags=tgGlobal.ReturnNextTag();

                // A null result from ReturnNextTag throws here, which is caught and reported as a
                // failed read.
                Results.Tag=(string)objTags[0];  // Return the element tag
                string szTag=objTags[1] as string;
                Results.StringResult=szTag; // Return results

                // Result is binary data store it
                if(Results.Tag.Equals(("data")))
                {
                    // BinaryData keeps the previous block's bytes after text tags, because it is
                    // only assigned for "data" tags.
                    Results.BinaryData=objTags[1] as byte[];
                }

                Results.ResultValid=true;
                bSuccess=true;
            }
            catch(Exception e)
            {
                Results.ResultValid=false;
            }

            // Add profile marker if profiling
            if(isProfiling)
            {
                // Each stamp measures the time since the previous ReadNextTag returned, which
                // includes the caller's own work between reads.
                TimeSpan tsProfile=TimeSpan.FromMilliseconds(swProfile.ElapsedMilliseconds);
                // After a failed read, Tag still holds the previous tag name.
                string profileTag = Results.Tag;
                ProfileStamp tmpProStamp = new ProfileStamp(profileTag, tsProfile);
                lStamps.Add(tmpProStamp);

                swProfile.Reset();
                swProfile.Start();
            }

            return bSuccess;
        }
    }
}
