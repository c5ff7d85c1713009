using System;

namespace FileInterface
{
    /// <summary>
    /// Represents the response of SGIS file interface to a tag read request
    /// </summary>
    public class TagResults
    {
        /// <summary>
        /// Gets or sets a flag indicating whether the result of the last tag read request was successfull
        /// </summary>
        public bool ResultValid;

        /// <summary>
        /// Gets or sets the string value of the last successfull tag read request (if its a valid result)
        /// </summary>
        public string StringResult;

        /// <summary>
        /// Converts the StringResult of the last successfull tag read request to an integer (if its a valid result)
        /// </summary>
        public int IntResult
        {
            get
            {
                int iRes;
                // A null StringResult converts to 0; text that is not a number gives -1, which
                // cannot be told apart from a stored -1.
                try{iRes=Convert.ToInt32(StringResult);}
                catch(Exception e){iRes=-1;}
                return iRes;
            }
        }

        /// <summary>
        /// Converts the StringResult of the last successfull tag read request to a double (if its a valid result)
        /// </summary>
        public double DoubleResult
        {
            get
            {
                double dblRes;
                // Conversion uses the current culture, so "1.5" can fail to parse under a culture
                // that uses a decimal comma. A null value gives 0.
                try{dblRes=Convert.ToDouble(StringResult);}
                catch(Exception e){dblRes=double.NaN;}
                return dblRes;
            }
        }

        /// <summary>
        /// Converts the StringResult of the last successfull tag read request to a boolean (if its a valid result)
        /// </summary>
        public bool BoolResult
        {
            get
            {
                bool bRes=false;
                try
                {
                    // Only "true", in any letter case, gives true. A null value is caught and
                    // gives false.
                    if(StringResult.ToLower().Equals("true"))
                        bRes=true;
                    else
                        bRes=false;
                }
                catch(Exception e){bRes=false;}
                return bRes;
            }
        }

        /// <summary>
        /// Gets or sets the last string token read from a tag read request (* using this doesn't guarantee that the read succeeded)
        /// </summary>
        public string Tag;

        /// <summary>
        /// Gets or sets the last raw binary data read from a tag read request
        /// </summary>
        public byte[] BinaryData;
    }
}
