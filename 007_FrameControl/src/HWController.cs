/*
 * Keeps one connector per hardware output and fills their offsets and board stack sizes from a tag
 * stream. LoadConnectorFromStream assigns tag values to connectors in list order and records its
 * progress in iConnectorsLoaded, so a later call resumes at the next unfinished connector.
 * GetConnector returns the stored instances themselves, so changes made through it affect this
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DataEnum;
using FileInterface;
using Communications;

namespace FrameControl
{
    public class HWController
    {
        #region globVars

        public int ConnectorCount
        {
            get
            {
                // -1 means there is no connector list at all, as distinct from an empty one.
                Int32 retVal = -1;
                if (lConnectors != null) { retVal = lConnectors.Count; }

                return retVal;
            }
        }
        private List<DISConnector> lConnectors;

        private SignSettingsData ssdParent;

        /// <summary>
        /// Number of connectors finished so far; loading resumes at this index.
        /// </summary>
        private Int32 iConnectorsLoaded;



        #endregion

        #region Constructors
        public HWController(int OutputNumber, SignSettingsData ssd)
        {

            ssdParent = ssd;

            lConnectors = new List<DISConnector>();

            int i = 0;
            iConnectorsLoaded = 0;
            Random rRandom = new Random();
            while (i < OutputNumber)
            {
                // Alpha is fixed at 80 and each colour channel falls in 128..254, since
                // Random.Next excludes its upper bound.
                Color c = Color.FromArgb(80, (byte)rRandom.Next(128, 255), (byte)rRandom.Next(128, 255), (byte)rRandom.Next(128, 255));
                lConnectors.Add(new DISConnector(c, ssd));

                i++;
            }

        }

        public HWController(HWController hwCopy)
        {
            this.lConnectors = new List<DISConnector>();

            int i = 0;

            while (i < hwCopy.lConnectors.Count)
            {
                DISConnector c = hwCopy.GetConnector(i);
                // Copies each connector through DISConnector's copy constructor instead of sharing
                // the source's instances.
                lConnectors.Add(new DISConnector(c));

                i++;
            }
        }
        #endregion
        #region Get And Sets

        public DISConnector GetConnector(Int32 index)
        {

            DISConnector dReturn = null;
            if (lConnectors != null)
            {
                // An index at or beyond Count yields null instead of throwing.
                if (index < lConnectors.Count)
                {
                    dReturn = lConnectors[index];
                }
            }

            return dReturn;
        }

        #endregion

        #region Streams
        /// <summary>
        /// Allows loading connectors from the stream
        /// </summary>
        /// <param name="Reader"></param>
        public void LoadConnectorFromStream(TagReaderDataTypes Reader)
        {

            Boolean done = false;

            Int32 i = iConnectorsLoaded;


            while (done == false && i < lConnectors.Count)
            {

                // When ReadNextTag reports no more tags, the loop ends after this pass, but the
                // results of that last read are still examined below.
                done = !Reader.ReadNextTag();
                TagResults trTags = Reader.Results;

                if (trTags.ResultValid)
                {


                    // The closing tag moves on to the next connector; e.g. with two connectors,
                    // "xoffset 5, /connector, xoffset 7, /connector" gives offsets 5 and 7 and
                    // stops the loop.
                    if (trTags.Tag.Equals("/connector"))
                    {
                        // Done 
                        i++;
                        iConnectorsLoaded++;
                    }
                    else if (trTags.Tag.Equals("chip_length"))
                    {

                    }
                    else if (trTags.Tag.Equals("xoffset"))
                    {
                        lConnectors[i].iXOffset = trTags.IntResult;
                    }
                    else if (trTags.Tag.Equals("yoffset"))
                    {
                        lConnectors[i].iYOffset = trTags.IntResult;
                    }
                    else if (trTags.Tag.Equals("segment_width"))
                    {
                        lConnectors[i].BoardStackWidth = trTags.IntResult;
                    }
                    else if (trTags.Tag.Equals("segment_height"))
                    {
                        lConnectors[i].BoardStackHeight = trTags.IntResult;
                    }

                }
            }
        }
        #endregion
    }
}
