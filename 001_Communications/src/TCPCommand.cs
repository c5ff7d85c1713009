/*
 * Holds one incoming message while it is rebuilt from successive reads. TotalLength comes from the
 * header, StreamDataWritten counts payload received so far, and text or binary payload accumulates
 * in Command or DataStream until the count reaches TotalLength.
 */
using System;
using System.IO;
namespace Communications
{
    class TCPCommand
    {
        private string sCommand;
        private bool bBinary;
        private Stream sStream;
        private long lStreamDataWritten;
        /// <summary>
        /// Payload length from the 8-byte most-significant-first header; headers giving zero are
        /// dropped before any command is created.
        /// </summary>
        public long TotalLength;

        public long StreamDataWritten
        {
            get
            {
                return lStreamDataWritten;
            }
            set
            {
                lStreamDataWritten = value;
            }
        }
        public string Command
        {
            get
            {
                return sCommand;
            }
            set
            {
                sCommand = value;
            }
        }
        public bool BinaryData
        {
            get { return bBinary; }
            set
            {
                bBinary = value;
            }
        }
        public Stream DataStream
        {
            get
            {
                return sStream;
            }
            set
            {
                sStream = value;
            }
        }
        public TCPCommand()
        {
            // Starts empty so string payloads can be appended with += without a null check.
            sCommand = "";
        }

        /// <summary>
        /// Releases the payload stream, a MemoryStream or an open cache file, ignoring any error
        /// from disposing.
        /// </summary>
        public void Dispose()
        {
            if (sStream != null)
            {
                try
                {
                    sStream.Dispose();
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
