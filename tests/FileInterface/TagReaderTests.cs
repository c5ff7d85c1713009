/*
 * Round-trips tags through TagReader: a file is written with root, text and binary tags, then read
 * back through TagReaderDataTypes. After each ReadNextTag call, its Results object is checked for
 * the tag name and typed value. A second test feeds a value cut off at the end of the stream and
 * checks that the read returns false within a time limit instead of blocking.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using FileInterface;
using Xunit;

namespace Tests.FileInterface
{
    public class TagReaderTests
    {
        [Fact]
        public void TagFileReadsBackWhatWasSaved()
        {
            string path = Path.GetTempFileName();
            byte[] blob = { 0, 60, 13, 10, 62, 255 };
            using (FileStream fs = File.Create(path))
            {
                TagReader tw = new TagReader(fs);
                tw.SaveTagRoot("config", true);
                tw.SaveTag("width", "96");
                tw.SaveTag("name", "Front sign");
                tw.SaveTag("metadata", "v1");
                tw.SaveTag("data", blob);
                // Saving the root with false writes its closing tag, which reads back as
                // "/config"; the "enabled" tag after it shows tags can follow a closed root.
                tw.SaveTagRoot("config", false);
                tw.SaveTag("enabled", "True");
            }
            using (FileStream fs = File.OpenRead(path))
            {
                TagReaderDataTypes tr = new TagReaderDataTypes(new TagReader(fs));
                // res is taken once; the test relies on each ReadNextTag call filling this same
                // object.
                TagResults res = tr.Results;
                Assert.True(tr.ReadNextTag());
                Assert.Equal("config", res.Tag);
                Assert.True(tr.ReadNextTag());
                Assert.Equal("width", res.Tag);
                // The value was saved as the text "96" and comes back parsed as an int.
                Assert.Equal(96, res.IntResult);
                Assert.True(tr.ReadNextTag());
                Assert.Equal("Front sign", res.StringResult);
                // A text tag whose name holds "data" is still text.
                Assert.True(tr.ReadNextTag());
                Assert.Equal("v1", res.StringResult);
                Assert.True(tr.ReadNextTag());
                Assert.Equal("data", res.Tag);
                Assert.Equal(blob, res.BinaryData);
                Assert.True(tr.ReadNextTag());
                Assert.Equal("/config", res.Tag);
                Assert.True(tr.ReadNextTag());
                Assert.Equal("enabled", res.Tag);
                Assert.True(res.BoolResult);
                Assert.False(tr.ReadNextTag());
            }
            File.Delete(path);
        }

        [Fact]
        public void ValueCutOffAtTheEndOfAFileEndsTheRead()
        {
            MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes("<width>96"));
            TagReaderDataTypes tr = new TagReaderDataTypes(new TagReader(ms));
            // Running the read on a task lets a read that never returns fail the test after 10
            // seconds instead of hanging it.
            Task<bool> read = Task.Run(() => tr.ReadNextTag());
            Assert.True(read.Wait(10000), "the read never ends");
            Assert.False(read.Result);
        }
    }
}
