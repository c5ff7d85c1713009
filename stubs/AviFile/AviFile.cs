// Stand-in for the AviFile library, a wrapper over Windows' Video for Windows (VfW) codecs, which
// can't be had here. It is a plain RIFF/AVI reader: it reads the first video stream's header
// (frame count, frame rate, width, height) and decodes frames only of uncompressed AVI (8-bit
// paletted, 24- or 32-bit RGB). Opening frames of a compressed stream throws NotSupportedException,
// as VfW does when no codec is installed. Only the members the message editor calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AviFile
{
    public class AviManager
    {
        private readonly FileStream file;
        private readonly BinaryReader reader;
        private VideoStream videoStream;

        /// <summary>Opens an AVI file; open must be true (files are only read).</summary>
        public AviManager(string fileName, bool open)
        {
            if (!open)
                throw new NotSupportedException("Only reading AVI files is supported.");
            file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            reader = new BinaryReader(file);
            try
            {
                if (ReadFourCC() != "RIFF")
                    throw new InvalidDataException("Not a RIFF file.");
                long end = 8 + reader.ReadUInt32();
                if (ReadFourCC() != "AVI ")
                    throw new InvalidDataException("Not an AVI file.");
                var frames = new List<long>();
                int streamIndex = 0;
                ReadList(Math.Min(end, file.Length), frames, ref streamIndex);
                if (videoStream == null)
                    throw new InvalidDataException("The file holds no video stream.");
                videoStream.FrameOffsets = frames;
            }
            catch
            {
                Close();
                throw;
            }
        }

        private string ReadFourCC()
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>Walks the chunks up to end: stream headers (strh/strf) and the video frames in movi.</summary>
        private void ReadList(long end, List<long> frames, ref int streamIndex)
        {
            string streamType = null;
            while (file.Position + 8 <= end)
            {
                string id = ReadFourCC();
                long size = reader.ReadUInt32();
                long start = file.Position;
                if (id == "LIST")
                {
                    ReadFourCC();
                    ReadList(start + size, frames, ref streamIndex);
                }
                else if (id == "strh")
                {
                    streamType = ReadFourCC();
                    if (streamType == "vids" && videoStream == null)
                    {
                        file.Position = start + 20;
                        uint scale = reader.ReadUInt32();
                        uint rate = reader.ReadUInt32();
                        reader.ReadUInt32();
                        videoStream = new VideoStream(this, streamIndex)
                        {
                            FrameRate = scale == 0 ? 0 : (double)rate / scale
                        };
                    }
                    streamIndex++;
                }
                else if (id == "strf" && streamType == "vids" && videoStream != null && videoStream.Width == 0)
                {
                    reader.ReadUInt32();
                    videoStream.Width = reader.ReadInt32();
                    videoStream.Height = reader.ReadInt32();
                    reader.ReadUInt16();
                    videoStream.BitCount = reader.ReadUInt16();
                    videoStream.Compression = reader.ReadUInt32();
                    if (videoStream.BitCount == 8)
                    {
                        file.Position = start + 32;
                        uint used = reader.ReadUInt32();
                        file.Position = start + 40;
                        videoStream.Palette = reader.ReadBytes((int)(used == 0 ? 256 : used) * 4);
                    }
                }
                else if (videoStream != null && id.Length == 4 && id.Substring(0, 2) == videoStream.Index.ToString("00")
                         && (id.EndsWith("db") || id.EndsWith("dc")))
                {
                    frames.Add(start);
                }
                file.Position = start + size + (size & 1);
            }
        }

        internal byte[] ReadChunk(long offset)
        {
            lock (file)
            {
                file.Position = offset - 4;
                int size = reader.ReadInt32();
                return reader.ReadBytes(size);
            }
        }

        public VideoStream GetVideoStream()
        {
            return videoStream;
        }

        public void Close()
        {
            reader.Dispose();
        }
    }

    public class VideoStream
    {
        private readonly AviManager owner;
        private bool framesOpen;

        internal VideoStream(AviManager owner, int index)
        {
            this.owner = owner;
            Index = index;
        }

        internal int Index { get; }
        internal List<long> FrameOffsets { get; set; }
        internal int BitCount { get; set; }
        internal uint Compression { get; set; }
        internal byte[] Palette { get; set; }

        /// <summary>Frames per second (the stream header's rate / scale).</summary>
        public double FrameRate { get; internal set; }
        public int Width { get; internal set; }
        /// <summary>Frame height; the header stores it negative for top-down frames.</summary>
        public int Height { get; internal set; }
        public int CountFrames => FrameOffsets.Count;

        /// <summary>Prepares decoding; only uncompressed RGB frames can be decoded here.</summary>
        public void GetFrameOpen()
        {
            if (Compression != 0 || (BitCount != 8 && BitCount != 24 && BitCount != 32))
                throw new NotSupportedException("No decoder for this AVI's video compression: only uncompressed AVI can be read.");
            framesOpen = true;
        }

        public void GetFrameClose()
        {
            framesOpen = false;
        }

        /// <summary>Decodes one frame into a new 24-bit bitmap.</summary>
        public Bitmap GetBitmap(int position)
        {
            if (!framesOpen)
                throw new InvalidOperationException("GetFrameOpen was not called.");
            byte[] data = owner.ReadChunk(FrameOffsets[position]);
            int height = Math.Abs(Height);
            int srcStride = ((Width * BitCount + 31) / 32) * 4;
            var bitmap = new Bitmap(Width, height, PixelFormat.Format24bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, Width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[bits.Stride];
            for (int y = 0; y < height; y++)
            {
                // DIB rows run bottom-up unless the height is negative.
                int src = (Height > 0 ? height - 1 - y : y) * srcStride;
                for (int x = 0; x < Width && src + srcStride <= data.Length; x++)
                {
                    if (BitCount == 8)
                        Array.Copy(Palette, data[src + x] * 4, row, x * 3, 3);
                    else
                        Array.Copy(data, src + x * (BitCount / 8), row, x * 3, 3);
                }
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, bits.Stride);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        public void Close()
        {
            framesOpen = false;
        }
    }
}
