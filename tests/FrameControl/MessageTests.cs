using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileInterface;
using FrameControl;
using Xunit;

namespace Tests.FrameControl
{
    public class MessageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "fc_msg_" + Guid.NewGuid().ToString("N"));
        public MessageTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        static Bitmap Solid(int w, int h, Color c)
        {
            Bitmap bm = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bm)) g.Clear(c);
            return bm;
        }

        // Builds a two-frame 32x16 message as MessageEditor does (back layer, text layer, new frame,
        // image layer) and saves it through SaveMessageJPGCached.
        internal static void BuildMessage(string dir, string file, bool vp)
        {
            const int w = 32, h = 16;
            FrameEdit fe = new FrameEdit(w, h, null, vp, null);
            MessageBuilder mb = new MessageBuilder(File.Open(Path.Combine(dir, "message.cff"), FileMode.Create, FileAccess.ReadWrite, FileShare.Read), fe, w, h, vp);
            mb.SetWorkingDirectory(dir);
            fe.AddLayer(Solid(w, h, Color.Black), "Back");
            mb.InitScratchFile();
            Font font = new Font("DejaVu Sans", 8);
            fe.AddTextLayer(vp ? new Bitmap(w / 2, h / 2) : new Bitmap(w, h), font, "");
            fe.SetSelectedLayer(fe.GetLayerNum() - 1);
            foreach (char c in "Hi")
                fe.AddText(c.ToString(), Color.Red, font);
            fe.SetFrameHoldTime(3000);
            mb.UpdateCurrentFrame();

            fe = new FrameEdit(w, h, null, vp, null);
            mb.AddFrameOne(fe);
            fe.AddLayer(Solid(w, h, Color.Black), "Back");
            fe.AddLayer(Solid(8, 8, Color.Blue), "Blue");
            mb.SetFrameID();
            fe.SetFrameHoldTime(5000);
            mb.UpdateCurrentFrame();
            using (Stream s = File.Open(file, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                Assert.True(mb.SaveMessageJPGCached(s));
            mb.dispose();
        }

        [Fact]
        public void MessageSavesAndReloads()
        {
            string file = Path.Combine(dir, "m.amf");
            BuildMessage(dir, file, false);

            // The organizer's check: header alone gives sign size and frame count.
            using (Stream s = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                Assert.Equal(new[] { 32, 16, 2 }, new MessageBuilder(s, 32, 16, false).LoadHeaderV2().Where((v, i) => i != 2));

            FrameEdit fe = new FrameEdit(32, 16, null, false, null);
            MessageBuilder mb = new MessageBuilder(File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read), fe, 32, 16, false);
            mb.SetWorkingDirectory(dir);
            Assert.Equal(2, mb.LoadHeaderV2()[3]);
            mb.LoadFontTables();
            fe = new FrameEdit(32, 16, null, false, null);
            mb.LoadArbitraryFrame(fe, true, 0);
            Assert.Equal(3000, mb.GetFrameHoldTime(true));
            // Layer 0 comes back as the plain background; a text layer is named by its text.
            Assert.Equal(new[] { "Background", "Hi" }, mb.GetLayerNames());
            Assert.Equal("Text Layer", fe.GetLayerType(1));
            Assert.Equal("DejaVu Sans", fe.GetLayerFont(1).Name);
            Assert.Equal(Color.Red.ToArgb(), fe.GetLayerTextColor(1).ToArgb());

            FrameEdit fe2 = new FrameEdit(32, 16, null, false, null);
            Assert.True(mb.LoadNextFrameV3(fe2, true, 1));
            Assert.Equal(5000, mb.GetFrameHoldTime(true));
            Assert.Equal(new[] { "Background", "Blue" }, mb.GetLayerNames());
            Assert.Equal(Color.Blue.ToArgb(), fe2.GetLayerUnscaled(1).GetPixel(3, 3).ToArgb());

            // An edit kept in the scratch cache comes back when the frame is loaded without the
            // JPG flag too.
            fe2.AddLayer(Solid(4, 4, Color.Red), "Red");
            mb.UpdateCurrentFrame();
            Assert.True(mb.LoadNextFrameV3(new FrameEdit(32, 16, null, false, null), false, 1));
            Assert.Equal(new[] { "Background", "Blue", "Red" }, mb.GetLayerNames());
            mb.dispose();
        }

        internal static List<object[]> Tags(string file)
        {
            List<object[]> tags = new List<object[]>();
            using (Stream s = File.OpenRead(file))
            {
                TagReader tr = new TagReader(s);
                for (object[] t = tr.ReturnNextTag(); t != null && (string)t[0] != "null"; t = tr.ReturnNextTag())
                    tags.Add(t);
            }
            return tags;
        }

        // Packs the message for a virtual-pixel sign as 009's Pack form does.
        [Fact]
        public void PackWritesHeaderAndVirtualPixels()
        {
            string file = Path.Combine(dir, "m.amf"), packFile = Path.Combine(dir, "pack.amf");
            BuildMessage(dir, file, true);
            MessageBuilder mb = new MessageBuilder(File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read), new FrameEdit(32, 16, true), 32, 16, true);
            int frames = mb.LoadHeaderV2()[3];
            mb.LoadFontTables();
            FrameEdit feLoad = new FrameEdit(32, 16, true);
            bool more = mb.LoadArbitraryFrame(feLoad, true, 0);
            MemoryStream temp = new MemoryStream();
            TagReader trTemp = new TagReader(temp);
            int packed = 0, z = 0;
            for (int i = 0; i < frames && more; i++)
            {
                feLoad.ResetScrollingOnAllLayers();
                while (mb.SaveFrameVPSingleLayer(feLoad, z++, trTemp, false, true))
                    packed++;
                packed++;
                feLoad = new FrameEdit(32, 16, true);
                more = mb.LoadNextFrameV3(feLoad, true, i + 1);
            }
            using (Stream pack = File.Create(packFile))
            {
                TagReader trOut = new TagReader(pack);
                mb.SaveHeader(trOut, packed);
                mb.SaveFontTablesCached(trOut);
                pack.Write(temp.ToArray(), 0, (int)temp.Length);
            }
            mb.dispose();

            List<object[]> tags = Tags(packFile);
            Assert.Equal("2", tags.First(t => (string)t[0] == "framenumber")[1]);
            Assert.Equal(new[] { "32", "16" }, tags.Where(t => (string)t[0] == "x" || (string)t[0] == "y").Take(2).Select(t => (string)t[1]));
            Assert.Equal(new[] { "3000", "5000" }, tags.Where(t => (string)t[0] == "hold").Select(t => (string)t[1]));
            // Frame 2: black with a blue 8x8 square at the top left. Each 16x8 virtual pixel of
            // 4 bytes (A, G, B, R) mixes the 3x3 source block around (2x, 2y) in gamma space.
            byte[] vp = (byte[])tags.Where(t => (string)t[0] == "data").Last()[1];
            Assert.Equal(16 * 8 * 4, vp.Length);
            // A level of 0 comes back from the gamma table search as the table's own index for 0.
            byte k = (byte)new FrameHelper(2, 2).i16to8GammaLookup(0);
            Assert.Equal(new byte[] { k, k, 255, k }, vp.Skip((2 * 16 + 3) * 4).Take(4));
            Assert.Equal(new byte[] { k, k, k, k }, vp.Skip((6 * 16 + 6) * 4).Take(4));
        }

        // A scrolling frame packs as a run of sub-frames; its time layer goes on the last one
        // only. Each sub-frame's layernum must count the layer tags it holds.
        [Fact]
        public void PackedSubFramesDeclareTheLayersTheyHold()
        {
            const int w = 32, h = 16;
            string packFile = Path.Combine(dir, "pack.amf");
            FontTable ft = new FontTable(new Font("DejaVu Sans", 8));
            FrameEdit fe = new FrameEdit(w, h, true);
            fe.AddLayer(Solid(w, h, Color.Black), "Back");
            fe.AddScrollLayer(new Bitmap(w / 2, h / 2), ft, "Hi");
            fe.AddTimeLayer(new Bitmap(w / 2, h / 2), ft);
            MessageBuilder mb = new MessageBuilder(new MemoryStream(), fe, w, h, true);
            using (Stream pack = File.Create(packFile))
            {
                TagReader tr = new TagReader(pack);
                fe.ResetScrollingOnAllLayers();
                int z = 0;
                while (mb.SaveFrameVPSingleLayer(fe, z++, tr, false, true)) { }
            }
            mb.dispose();

            int declared = 0, layers = 0;
            foreach (object[] t in Tags(packFile))
            {
                if ((string)t[0] == "layernum") { declared = int.Parse((string)t[1]); layers = 0; }
                else if ((string)t[0] == "layer") layers++;
                else if ((string)t[0] == "/frame") Assert.Equal(declared, layers);
            }
        }

        // Deleting a layer, then adding one, keeps the other layers' pictures; the first layer
        // added to a frame is selected.
        [Fact]
        public void FrameEditKeepsItsLayersThroughDeleteAndAdd()
        {
            FrameEdit fe = new FrameEdit(8, 4, false);
            fe.AddLayer(Solid(8, 4, Color.Black), "Back");
            Assert.Equal(0, fe.GetSelectedLayerNum());
            fe.AddLayer(Solid(2, 2, Color.Blue), "Blue");
            fe.SetSelectedLayer(0);
            fe.DeleteLayer();
            fe.AddLayerFast(Solid(2, 2, Color.Red), "Red");
            Assert.Equal(Color.Blue.ToArgb(), fe.GetLayerUnscaled(0).GetPixel(1, 1).ToArgb());

            // Growing the selected layer by a drag keeps its picture in the selection preview.
            fe.SetSelectedLayer(0);
            fe.SelectedLayerResize(-2, -2, 0);
            Assert.Equal(Color.Blue.ToArgb(), fe.GetCurrentLayer().GetPixel(3, 3).ToArgb());
        }

        // What the editor does with each key typed into a new text layer, and a font table that
        // is empty or built from a font alone.
        [Fact]
        public void TextLayerAndFontTableTakeTypedKeys()
        {
            Font font = new Font("DejaVu Sans", 8);
            TextLayer tl = new TextLayer(32, 16, 0, new Bitmap(32, 16), 32, font, 32, 16, false);
            foreach (string sKey in new[] { "\b", "H", "i", "\b" })
                tl.AppendText(sKey, font, Color.Red);
            Assert.Equal("H", tl.GetText(0));
            FontTable ft = new FontTable();
            ft.ChangeFont(font);
            Assert.Null(ft.GetCharacter("A"));
            Assert.True(new FontTable(font).IsCompatible(new FontTable(font)));
        }

        // A layer reads each effect step's fifth slot to know whether more steps follow.
        [Fact]
        public void RadarLayerEffectStepsTellWhenTheSweepEnds()
        {
            LayerEffectsRadar radar = new LayerEffectsRadar(Solid(8, 4, Color.Red), Solid(8, 4, Color.Blue), 8, 4);
            radar.StartAnimation();
            int steps = 1;
            while ((bool)radar.GetNextStep()[4] && steps < 1000)
                steps++;
            Assert.True(steps > 40 && steps < 1000, steps.ToString());
        }
    }
}
