// Stand-in for the AsfMojo library (ASF/WMV parsing and frame extraction), which can't be had
// here. It is a plain ASF header reader: File Properties (duration), the video stream's number
// and the Extended Stream Properties (average time per frame). Decoding WMV frames needs the
// Windows Media codecs, so AsfImage.FromFile throws NotSupportedException after checking the file.
// Only the members the message editor calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AsfMojo.Parsing;

namespace AsfMojo.Parsing
{
    public abstract class AsfObject
    {
    }

    public class AsfFileProperties : AsfObject
    {
        /// <summary>Play duration less the preroll.</summary>
        public TimeSpan Duration { get; internal set; }
    }

    public class AsfExtendedStreamProperties : AsfObject
    {
        public uint StreamNumber { get; internal set; }
        /// <summary>In 100 ns units.</summary>
        public ulong AvgTimePerFrame { get; internal set; }
    }

    public class AsfPacketConfiguration
    {
        public uint AsfVideoStreamId { get; internal set; }
    }
}

namespace AsfMojo.File
{
    public class AsfFile : IDisposable
    {
        private static readonly Guid HeaderObject = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
        private static readonly Guid FilePropertiesObject = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
        private static readonly Guid StreamPropertiesObject = new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365");
        private static readonly Guid HeaderExtensionObject = new Guid("5FBF03B5-A92E-11CF-8EE3-00C00C205365");
        private static readonly Guid ExtendedStreamPropertiesObject = new Guid("14E6A5CB-C672-4332-8399-A96952065B5A");
        private static readonly Guid VideoMedia = new Guid("BC19EFC0-5B4D-11CF-A8FD-00805F5C442B");

        private readonly List<AsfObject> objects = new List<AsfObject>();

        public AsfFile(string fileName)
        {
            PacketConfiguration = new AsfPacketConfiguration();
            using (var reader = new BinaryReader(System.IO.File.OpenRead(fileName)))
            {
                if (new Guid(reader.ReadBytes(16)) != HeaderObject)
                    throw new InvalidDataException("Not an ASF file.");
                long end = (long)reader.ReadUInt64();
                reader.ReadBytes(6);
                ReadObjects(reader, Math.Min(end, reader.BaseStream.Length));
            }
        }

        /// <summary>End of the video in milliseconds (play duration less preroll).</summary>
        public uint EndTimeOffsetVideo { get; private set; }

        public AsfPacketConfiguration PacketConfiguration { get; }

        private void ReadObjects(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 24 <= end)
            {
                long start = reader.BaseStream.Position;
                var id = new Guid(reader.ReadBytes(16));
                long size = (long)reader.ReadUInt64();
                if (size < 24)
                    break;
                if (id == FilePropertiesObject)
                {
                    reader.ReadBytes(40);
                    ulong playDuration = reader.ReadUInt64();
                    reader.ReadUInt64();
                    ulong preroll = reader.ReadUInt64();
                    var duration = TimeSpan.FromTicks((long)playDuration) - TimeSpan.FromMilliseconds(preroll);
                    objects.Add(new AsfFileProperties { Duration = duration });
                    EndTimeOffsetVideo = (uint)Math.Max(0, duration.TotalMilliseconds);
                }
                else if (id == StreamPropertiesObject)
                {
                    var type = new Guid(reader.ReadBytes(16));
                    reader.ReadBytes(32);
                    uint number = reader.ReadUInt16() & 0x7Fu;
                    if (type == VideoMedia && PacketConfiguration.AsfVideoStreamId == 0)
                        PacketConfiguration.AsfVideoStreamId = number;
                }
                else if (id == HeaderExtensionObject)
                {
                    reader.ReadBytes(22);
                    ReadObjects(reader, start + size);
                }
                else if (id == ExtendedStreamPropertiesObject)
                {
                    reader.ReadBytes(48);
                    uint number = reader.ReadUInt16();
                    reader.ReadUInt16();
                    objects.Add(new AsfExtendedStreamProperties { StreamNumber = number, AvgTimePerFrame = reader.ReadUInt64() });
                }
                reader.BaseStream.Position = start + size;
            }
        }

        public T GetAsfObject<T>() where T : AsfObject
        {
            return objects.OfType<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetAsfObjects<T>() where T : AsfObject
        {
            return objects.OfType<T>();
        }

        public void Dispose()
        {
        }
    }
}

namespace AsfMojo.Media
{
    public interface IAsfImageProperties
    {
        /// <summary>The frame shown at offset milliseconds.</summary>
        Bitmap AtOffset(double offset);
    }

    public static class AsfImage
    {
        /// <summary>Checks the file is ASF with a video stream; decoding its frames is not possible here.</summary>
        public static IAsfImageProperties FromFile(string fileName)
        {
            using (var file = new File.AsfFile(fileName))
            {
                if (file.PacketConfiguration.AsfVideoStreamId == 0)
                    throw new InvalidDataException("The file holds no video stream.");
            }
            // In this stub FromFile never returns: after the file opens as ASF and shows a video
            // stream, it always throws NotSupportedException, unlike AsfMojo, which gives back an
            // object whose AtOffset extracts frames.
            throw new NotSupportedException("Decoding WMV frames needs the Windows Media codecs, which this stand-in doesn't have.");
        }
    }
}
