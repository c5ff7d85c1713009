/*
 * This test checks that ApplicationConfig round-trips through TagReader when it sits inside a
 * config root ahead of a signs block. The caller reads the config root and the config tag itself.
 * LoadFromReader then reads the rest, and the next tag must be the signs root.
 */
using System.IO;
using FileInterface;
using FrameControl;
using Xunit;

namespace Tests.FrameControl
{
    public class ConfigTests
    {
        // config.cfg as Form1.SaveSigns writes it and the launcher reads it: the application
        // block is read by LoadFromReader, which must leave the reader at the signs that follow.
        [Fact]
        public void ApplicationConfigRoundTripsInsideTheSignFile()
        {
            MemoryStream ms = new MemoryStream();
            TagReader writer = new TagReader(ms);
            // A true flag opens a root tag and false closes it, so the pairs must nest.
            writer.SaveTagRoot("config", true);
            new ApplicationConfig { shownfeedback = true }.SaveToReader(writer);
            writer.SaveTagRoot("signs", true);
            writer.SaveTagRoot("sign", true);
            writer.SaveTag("name", "Front");
            writer.SaveTagRoot("sign", false);
            writer.SaveTagRoot("signs", false);
            writer.SaveTagRoot("config", false);

            // A second reader over a copy of the bytes starts at position 0.
            TagReader reader = new TagReader(new MemoryStream(ms.ToArray()));
            ApplicationConfig loaded = new ApplicationConfig();
            Assert.Equal("config", reader.ReturnNextTag()[0]);
            Assert.Equal(ApplicationConfig.ConfigTag, reader.ReturnNextTag()[0]);
            loaded.LoadFromReader(reader);
            Assert.True(loaded.shownfeedback);
            Assert.Equal("signs", reader.ReturnNextTag()[0]);
            Assert.Equal("sign", reader.ReturnNextTag()[0]);
            // Index 1 of a tag holds its value, and index 0 holds its name.
            Assert.Equal("Front", reader.ReturnNextTag()[1]);
        }
    }
}
