using System;
using System.IO;

namespace FileInterface
{
    /// <summary>
    /// Represents a custom SGIS file reader that reads from a byte stream structured in tags
    /// </summary>
    public class TagReader
    {
		/// <summary>
		/// Every read and write moves this stream's position, so reads and writes on one TagReader
		/// share a single cursor.
		/// </summary>
		private Stream sFileStream;
		/// <summary>
		/// Once set, GetTag stops reading and ReturnNextTag returns null until SeekStart or
		/// SeekPosition clears the flag.
		/// </summary>
		private bool bEOF;
        /// <summary>
        /// Indentation depth in tabs. It is changed only by SaveTagRoot and is added before each
        /// tag written.
        /// </summary>
        private int iTab;

        /// <summary>
        /// Creates a new TagReader using the specified Stream
        /// </summary>
        /// <param name="newStream">The Stream to initialize the TagReader with</param>
		public TagReader(Stream newStream)
		{
			sFileStream=newStream;
			bEOF=false;
            iTab=0;
		}

        /// <summary>
        /// Gets the next tag in the stream following the current position
        /// </summary>
        public object[] ReturnNextTag()
		{
            // Layout of the result: [0] is the tag name, or "data" for binary blocks, or "null" at
            // end of stream; [1] is a string or a byte[]; [2] is the start position of a text
            // value, or -1.
            object[] szValues=new object[3];  // Used to return info
            string sTag;                      // Start tag
            long lTagStartPos=-1;
            string szTemp;                    // Used to handle tag
            byte[] bTagData;                  // Used to read data
            string sTagData="";                // Used to return data
            bool bError=false;
            int iResult;
            int TagLength;

            // Try to return next tag if not at EOF
            if(!bEOF)
            {
                // Process tag
                sTag=GetTag();
                // GetTag returns null at end of stream, which is reported as the tag "null" rather
                // than as a failure.
                if(sTag!=null)
                {
                    // -----	Special Tag	-------

                    // If binary data: only SaveTag(string, byte[]) writes a length, so a text tag
                    // whose name merely contains "data" is read as text.
                    if(sTag.Contains("data") && sTag.Contains("length="))
                    {
                        // Found data block
                        szTemp="data";

                        // Process length
                        iResult=sTag.IndexOf("length=");
                        // The check is greater than zero because index 0 would mean the tag starts
                        // with "length=" and has no name.
                        if(iResult>0)
                        {
                            // Get data length
                            sTag.Trim();
                            // Trim returns a new string that is discarded here, so any whitespace
                            // after the number is left in sTag.
                            if(sTag.Length>(iResult+7))
                            {
                                TagLength=0;

                                // With the tag "data length=12", iResult is 5 and the substring
                                // starting at index 12 is "12".
                                sTag=sTag.Substring(iResult+7);

                                // Convert to integer
                                try {TagLength=Convert.ToInt32(sTag);}
                                catch(Exception e){bError=true;}

                                // Data block cannot extend past the end of the stream
                                if(!bError && TagLength>0 && sFileStream.CanSeek && TagLength>(sFileStream.Length-sFileStream.Position))
                                    bError=true;

                                // If no error, process data
                                if(!bError && TagLength>0)
                                {
                                    // A length of zero or one that does not parse skips the block
                                    // through DiscardTag instead of reading it.
                                    bTagData=new byte[TagLength];

                                    // Return data
                                    try
                                    {
                                        // The return value of Read is ignored, so a short read
                                        // leaves zeros at the end of bTagData.
                                        sFileStream.Read(bTagData, 0, TagLength);
                                        // Skips past "</data>", which is 7 bytes, that is
                                        // szTemp.Length plus 3. The "\r\n" written by SaveTag is
                                        // not skipped and is read with the next tag.
                                        szValues[1] = bTagData;
                                    }
                                    catch(Exception e){bEOF=true;}

                                    // Goto end of data
                                    try {sFileStream.Seek((szTemp.Length)+3,System.IO.SeekOrigin.Current);}
                                    catch(Exception e){bError=true;}
                                }
                                else
                                    DiscardTag(szTemp);
                            }
                        }
                    }
                    else
                    {
                        // Records where the text value starts, so a caller can seek back to it
                        // later. SaveTagPos returns the same kind of offset.
                        lTagStartPos = (long) sFileStream.Position;

                        // A tag with attributes keeps its whole inner text here, and DiscardTag
                        // would then search for a closing tag that includes those attributes.
                        szTemp=sTag;

                        // Get data following tag
                        sTagData=GetStringData();

                        // "Root Tag" marks a container opened with SaveTagRoot, whose line ends
                        // right after the tag. Its children follow, so the closing tag must not be
                        // skipped here.
                        if(!sTagData.Equals("Root Tag"))
                            DiscardTag(szTemp);

                        // Because GetStringData stops on '<' and has consumed it, DiscardTag scans
                        // from just after that '<' for "/name>".
                        szValues[1]=sTagData;
                    }
                }
                else
                    szTemp="null";

                // Return results
                szValues[2] = lTagStartPos;
                // A binary block is always reported under the name "data", whatever the actual tag
                // name was.
                szValues[0]=szTemp;
            }


            // Return null if error
            if(bEOF || bError)
                szValues=null;

            // Null when an error or end of stream occurred. Callers that index into the result get
            // an exception, and ReadNextTag catches that exception.
            return szValues;
        }

        /// <summary>
        /// Reads data in the stream following the current position until EOF, end of file, or a new tag is read
        /// </summary>
        private string GetStringData()
        {
            // Reads bytes one at a time, each taken as a single character, so multi-byte
            // characters are not decoded.
            string strData="";
            bool bExit=false;
            char cChar;
            int iTemp=(int)0;
            char cLeft='_';
            char cRight='_';

            // Read data until EOF or '<' (start tag)
            while(!bExit)
            {
                // Add data
                try{iTemp=checked((ushort)sFileStream.ReadByte());} // Read next byte, -1 at EOF throws
                catch(Exception e){bEOF=true; bExit=true;} // Stop on error or EOF
                
                // Convert.ToChar does not throw for values from 0 to 65535, so the '_' fallback is
                // not reached here.
                try{cChar=Convert.ToChar(iTemp);}  // Convert to char
                catch(Exception e){cChar='_';}     // Error, char = '_'

                // Look for new line
                cRight=cChar;
                // A CR followed by LF before any '<' means the tag was a container opening line,
                // not a text value.
                if(cRight=='\n' && cLeft=='\r')
                {
                    bExit=true;
                    // The text already collected is replaced, and later characters are not added.
                    strData="Root Tag";
                }
                else
                    cLeft=cRight;  // End new line processing

                // The '<' that ends the text is consumed from the stream and is not part of the
                // returned string.
                if(cChar=='<')  // If new tag
                    bExit=true; // Stop
                else
                    if(strData!="Root Tag")  // If not root tag
                        strData+=cChar; // Add byte to data
            }

            // Return data string
            return strData;
        }

        /// <summary>
        /// Discards the next tag in the stream
        /// </summary>
        /// <param name="sTag">The next tag in the steam</param>
        public void DiscardTag(string sTag)
		{
            // Searches for "/name>" without the '<', because the '<' before it has usually been
            // consumed already.
            string strTemp="/"+sTag+">"; // End Tag
            string strBuffer="";
            // The buffer works as a sliding window as long as the end tag. For "x" the window is 4
            // characters, "/x>" plus one, and it only matches once the window has been cut back to
            // the same length.
            int iEndTagLen=strTemp.Length;
            bool bFound=false;
            int iTemp;
            char cTemp;


            // Continue to read until end of tag found
            while(!bFound)
            {
                cTemp='_';   // Safe value
                iTemp=0;

                // Try to read a byte
                try{iTemp=sFileStream.ReadByte();}
                catch(Exception e){bFound=true; bEOF=true;}
                // Stops on end of stream, but bEOF is left as it is, so a missing end tag does not
                // mark the reader as finished.
                if(iTemp<0)bFound=true;

                // Try to convert byte to char
                try{cTemp=Convert.ToChar(iTemp);}
                catch(Exception e){cTemp='_';}

                // Collect char to buffer
                strBuffer+=cTemp;
                // Once the buffer has more characters than the end tag, the oldest one is dropped,
                // so comparisons cost a fixed amount per byte.
                if(strBuffer.Length>iEndTagLen) // If buffer is too long
                    strBuffer=strBuffer.Remove(0,1);  // Remove left char in string;

                // Test for end tag
                if(strBuffer.Equals(strTemp)) // If end tag found
                    bFound=true;  // Exit
            }
		}

        /// <summary>
        /// Reads all characters following the current position in the stream until the end of a tag ">" or tag start "<" is found
        /// </summary>
        /// <returns>The tag following the current position in the stream</returns>
        private string GetTag()
        {
            // The result keeps the opening '<' but not the '>'. The Remove call below drops the
            // '<'.
            string strTemp="";   // Return
            int iTempInt=0;      // Used to read bytes
            // Declared but never updated, so the loop has no upper limit on how many bytes it
            // reads.
            int iCount=0;        // Safety counter;

            bool bFound=false;   // False while token still open
            char cLook='<';      // Used to look for tokens
            int iIn=0;           // Used to read a byte
            char cIn;            // Used to convert read byte

            try
            {
                // Read data
                while(!bEOF && !bFound)
                {
                    // Text before the first '<', such as tab indentation or line breaks, is read
                    // and thrown away.
                    iIn=sFileStream.ReadByte();   // Read a byte

                    // Test for EOF (no more bytes in stream)
                    if(iIn==-1)
                    {
                        // Returns null even if part of a tag had already been read.
                        bEOF=true;
                        strTemp=null;
                    }
                    else
                    {
                        // If start of token
                        if(iIn==cLook)
                        {
                            // Not start of new tag (end of old tag)
                            if(cLook==(int)'<')
                                cLook='>'; // End tag
                            else // End of tag
                                if(cLook==(int)'>')
                                    bFound=true; // Exit
                        }
                    }


                    // Process char
                    if( (cLook=='>'&&iIn!=62))  // If not at end of tag and in middle of tag
                    {
                        // Convert char to string
                        try {cIn=Convert.ToChar(iIn);}
                        catch(Exception e) {cIn='_';}

                        // Add char to string
                        strTemp+=cIn;
                    }
                }
            }
            catch(Exception e){strTemp=null; bEOF=true;}

            // Remove start token ('<')
            if(strTemp!=null)
                strTemp=strTemp.Remove(0,1);

            // A tag "<abc>" comes back as "abc", including any attributes written after the name.
            return strTemp;
        }

        /// <summary>
        /// Writes binary data to the stream following the current position
        /// </summary>
        /// <param name="sTag">The unique string token used to identify the data</param>
        /// <param name="bData">The data to save</param>
        public bool SaveTag(string sTag, byte[] bData)
        {
            // Return status
            bool bExit=false;
            // Each character is cast to a byte, so only characters up to U+00FF are written
            // intact; higher characters are truncated.
            bool bSuccess=false;

            // Create start tag
            string szTempTag="";
            for(int i =0; i<iTab; i++) // Add tab offset
                szTempTag+="\t";
            // The length attribute must count bytes exactly, because ReturnNextTag reads exactly
            // that many bytes after the '>'.
            szTempTag+="<"+sTag+" length="+bData.Length.ToString()+">";
            // The loop below runs at most once; bExit is set on every path.
            byte[] bStartTagByte=new byte[szTempTag.Length];

            // Create end tag
            string szEndTag="</"+sTag+">\r\n";
            byte[] bEndTagByte=new byte[szEndTag.Length];

            // Write tags
            int i2;
            for(i2=0; i2<szTempTag.Length; i2++) // Save start tag string to byte
                bStartTagByte[i2]=(byte)szTempTag[i2];

            // Write end tag
            for(i2=0; i2<szEndTag.Length; i2++) // Save end tag string to byte
                bEndTagByte[i2]=(byte)szEndTag[i2];

            // Try to write data to the file
            while(!bExit)
            {
                // A stream that is not writable returns false without writing anything. A failure
                // partway can leave a partial tag in the stream.
                if(sFileStream.CanWrite)
                {
                    // Save data to file
                    try
                    {
                        sFileStream.Write(bStartTagByte, 0, bStartTagByte.Length);  // Write start tag
                        sFileStream.Write(bData, 0, bData.Length);      // Write data
                        sFileStream.Write(bEndTagByte, 0, bEndTagByte.Length);   // Write end tag
                        bExit=true;
                        bSuccess=true;
                    }
                    catch(Exception e){bExit=true;bSuccess=false;}
                }
                else{bExit=true; bSuccess=false;}
            }

            return bSuccess;
        }

        /// <summary>
        /// Writes a string to the stream following the current position
        /// </summary>
        /// <param name="sTagInput">The unique string token used to identify the string</param>
        /// <param name="sDataInput">The string to save</param>
		public bool SaveTag(string sTagInput, string sDataInput)
		{
            // Init values
            string sTag="";
            // Null arguments are written as an empty tag name or empty data.
            if(sTagInput!=null) // If tag is not null
                sTag=sTagInput; // Set value
            string sData="";                // Safe value
            if(sDataInput!=null) // If data is not null
                sData=sDataInput; // Set value

            // Return vars
			bool bExit=false;
			// The data is written without escaping, so a '<' in sData ends the value early when it
			// is read back.
			bool bSuccess=false;

            // Create start tag
            string sStartTag="";
            for(int i =0; i<iTab; i++) // Add tab offset
                sStartTag+="\t";
            sStartTag+="<"+sTag+">";
            // Characters above U+00FF lose their high byte when cast to byte.
            byte[] bStartTagByte=new byte[sStartTag.Length];

            // Create end tag
            string sEndTag="</"+sTag+">\r\n";
            byte[] bEndTagByte=new byte[sEndTag.Length];
            // One byte per character, matching the one-byte-per-character reading in
            // GetStringData.
            byte[] bData=new byte[sData.Length];

            int i2;

            // Write tags
            for(i2=0; i2<sStartTag.Length; i2++) // Save start tag string to byte
                bStartTagByte[i2]=(byte)sStartTag[i2];

            // Write end tag
            for(i2=0; i2<sEndTag.Length; i2++) // Save end tag string to byte
                bEndTagByte[i2]=(byte)sEndTag[i2];

            // Write data
            for(i2=0; i2<sData.Length; i2++)  // Save data string to byte
                bData[i2]=(byte)sData[i2];
            
			while(!bExit)
			{
                // Validate file can be written
				if(sFileStream.CanWrite)
				{
					// Save data to file
					try
					{
						sFileStream.Write(bStartTagByte, 0, bStartTagByte.Length);  // Write start tag
                        sFileStream.Write(bData, 0, bData.Length);      // Write data
						sFileStream.Write(bEndTagByte, 0, bEndTagByte.Length);   // Write end tag
						bExit=true;
						bSuccess=true;
					}
					catch(Exception e){bExit=true;bSuccess=false;}
				}
				else{bExit=true; bSuccess=false;}
			}
			
			// False when the stream cannot be written or a Write call throws.
			return bSuccess;	
		}

        /// <summary>
        /// Writes a string to the stream following the current position and saves the tag position
        /// </summary>
        /// <param name="sTag">The unique string token used to identify the string</param>
        /// <param name="sData">The string to save</param>
        public long SaveTagPos(string sTag, string sData)
        {
            bool bExit=false;
            bool bSuccess=false;
            // -1 means failure. On success this is the offset of the first data byte, just after
            // the start tag.
            long lRes=-1;

            // Create start tag
            string sStartTag="";
            for(int i =0; i<iTab; i++) // Add tab offset
                sStartTag+="\t";
            sStartTag+="<"+sTag+">";
            byte[] bStartTagByte=new byte[sStartTag.Length];

            // Create end tag
            string sEndTag="</"+sTag+">\r\n";
            byte[] bEndTagByte=new byte[sEndTag.Length];
            // Unlike SaveTag, a null sData throws here because there is no null check.
            byte[] bData=new byte[sData.Length];

            int i2;

            // Write tags
            for(i2=0; i2<sStartTag.Length; i2++) // Save start tag string to byte
                bStartTagByte[i2]=(byte)sStartTag[i2];

            // Write end tag
            for(i2=0; i2<sEndTag.Length; i2++) // Save end tag string to byte
                bEndTagByte[i2]=(byte)sEndTag[i2];

            // Write data
            for(i2=0; i2<sData.Length; i2++)  // Save data string to byte
                bData[i2]=(byte)sData[i2];

            while(!bExit)
            {
                // Validate file can be written
                if(sFileStream.CanWrite)
                {
                    // Save data to file
                    try
                    {
                        // Write start tag
                        sFileStream.Write(bStartTagByte, 0, bStartTagByte.Length);

                        // Save pointer to data location
                        lRes = sFileStream.Position;

                        sFileStream.Write(bData, 0, bData.Length);      // Write data
                        sFileStream.Write(bEndTagByte, 0, bEndTagByte.Length);   // Write end tag
                        bExit=true;
                        bSuccess=true;
                    }
                    catch(Exception e){bExit=true;bSuccess=false;}
                }
                else{bExit=true; bSuccess=false;}
            }

            // Clear result if not successful
            if(!bSuccess)
                lRes = -1;

            // The returned offset points into the stream as it was written, so it is only valid
            // while the bytes before it stay unchanged.
            return lRes;
        }

        /// <summary>
        /// Converts the string into bytes and writes them to the stream using a carriage return (CR) at the end
        /// </summary>
        /// <param name="sText">The string to write to the stream</param>
        public bool SaveTextLine(string sText)
		{
			// Two extra bytes are added for the CR and LF.
			byte[] bTemp = new byte[sText.Length+2];
            bool bSuccess = false;
			
			int iCount=0;
			
			while(iCount<sText.Length)
			{
				// Characters above U+00FF are truncated to their low byte.
				bTemp[iCount]=(byte)sText[iCount];
				iCount++;
			}
			bTemp[iCount++]=(byte)'\r';
			bTemp[iCount]=(byte)'\n';

			
			try
			{
				sFileStream.Write(bTemp, 0, bTemp.Length);	
				bSuccess=true;
			}
			catch(Exception)
			{
				bSuccess=false;
				// A write failure also sets the end-of-stream flag, which stops any later reads
				// until the reader is repositioned.
				bEOF=true;
			}

            return bSuccess;
		}

        /// <summary>
        /// Writes the start (open tag) or end (close tag) of a new container tag to the stream following the current position
        /// </summary>
        /// <param name="sTag">The unique string token used to identifty the container tag</param>
        /// <param name="bOpen">True to save start tag, false to save end tag</param>
		public bool SaveTagRoot(string sTag, bool bOpen)
		{
            // Return vars
			bool bExit=false;
			// The closing line must be indented like its opening line, so the depth is reduced
			// before the tabs are built and increased after.
			bool bSuccess=false;

            // Update tab offset after changing line
            if(!bOpen)
                iTab--;

            // Build string with tab offset
            string strBuffer="";
            for(int i =0; i<iTab; i++) // Add tab offset
                strBuffer+="\t";

            // Update tab offset now that line is changed
            if(bOpen)
                iTab++;

            // Build string tag
			if(bOpen) // Save start tag
                strBuffer+="<"+sTag+">\r\n";
            else // Save end tag
                strBuffer+="</"+sTag+">\r\n";
            byte[] bTemp=new byte[strBuffer.Length];


            // Write tags
            int i2;
            for(i2=0; i2<strBuffer.Length; i2++) // Save start tag string to byte
                bTemp[i2]=(byte)strBuffer[i2];
			
			while(!bExit)
			{
                // Validate file can be written
				if(sFileStream.CanWrite)
				{
					// Save to file
					try
					{
						sFileStream.Write(bTemp, 0, bTemp.Length);  // Write start tag
						bExit=true;
						bSuccess=true;
					}
					catch(Exception e){bExit=true;bSuccess=false;}
				}
				else{bExit=true; bSuccess=false;}
			}
			
			return bSuccess;	
		}
		/// <summary>
		/// Returns the underlying stream; moving it directly bypasses the bEOF tracking.
		/// </summary>
		public Stream GetStream(){return sFileStream;}

        /// <summary>
        /// Writes the start (open tag) or end (close tag) of a new container tag to the stream following the current position
        /// </summary>
        /// <param name="sTag">The unique string token used to identifty the container tag</param>
        /// <param name="bOpen">True to save start tag, false to save end tag</param>
        public bool WriteOrphanTag(string sTag, bool bOpen)
        {
            // Return vars
            bool bExit = false;
            // Unlike SaveTagRoot, this leaves iTab unchanged.
            bool bSuccess = false;

            // Build string with tab offset
            string strBuffer = "";
            for (int i = 0; i < iTab; i++) // Add tab offset
                strBuffer += "\t";

            // Build string tag
            if (bOpen) // Save start tag
                strBuffer += "<" + sTag + ">";
            else // Save end tag
                strBuffer += "</" + sTag + ">\r\n";
            byte[] bTemp = new byte[strBuffer.Length];


            // Write tags
            int i2;
            for (i2 = 0; i2 < strBuffer.Length; i2++) // Save start tag string to byte
                bTemp[i2] = (byte)strBuffer[i2];

            while (!bExit)
            {
                // Validate file can be written
                if (sFileStream.CanWrite)
                {
                    // Save to file
                    try
                    {
                        sFileStream.Write(bTemp, 0, bTemp.Length);  // Write start tag
                        bExit = true;
                        bSuccess = true;
                    }
                    catch (Exception e) { bExit = true; bSuccess = false; }
                }
                else { bExit = true; bSuccess = false; }
            }

            return bSuccess;
        }

        /// <summary>
        /// Seeks the cursor position to the start of the stream
        /// </summary>
        public void SeekStart()
		{
			try
			{
				sFileStream.Seek(0 , System.IO.SeekOrigin.Begin);
				// A failed seek leaves bEOF and the position unchanged.
				bEOF=false;
			}
			catch(Exception e){}
		}

        /// <summary>
        /// Gets the current cursor position of the stream
        /// </summary>
        public long CurrentPosition()
		{
            bool bError=false;
            long lRes;

            // Test for EOF
			try{if(sFileStream.Length>sFileStream.Position){bEOF=false;}else{bEOF=true;}}
			catch(Exception e)
			{
				bEOF=true; bError=true;
			}
			
            lRes=0;
			if(!bError)
			{
                lRes=sFileStream.Seek(0, System.IO.SeekOrigin.Current);
			}
			else
				lRes=-1;

            return lRes;
		}

        /// <summary>
        /// Seeks the stream cursor to the specified position
        /// </summary>
        /// <param name="lPosition">The byte on the stream to seek to</param>
		public void SeekPosition(long lPosition)
		{	
			// Seeking to or past the end sets bEOF, so later reads return null.
			sFileStream.Seek(lPosition, System.IO.SeekOrigin.Begin);
			if(sFileStream.Length>lPosition){bEOF=false;}else{bEOF=true;}
		}

        /// <summary>
        /// Seeks the stream cursor to the end of the stream
        /// </summary>
		public void SeekEnd()
		{	
			sFileStream.Seek(0, System.IO.SeekOrigin.End);
			// Reads return null until the reader is repositioned with SeekStart or SeekPosition.
			bEOF=true;
		}
    }
}
