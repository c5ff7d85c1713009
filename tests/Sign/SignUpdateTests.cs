/*
 * Runs SignUpdateManager against a SignStandIn that supplies a client folder, a sign folder and a
 * console port, then checks the files and console messages it leaves. The full update packs one
 * message, schedules it, starts the update and polls Stage until it reads -1, then compares the
 * sign's copies with the client's files. The time update checks only the message sequence. A
 * direct connection checks that the sign returns its own settings and refuses a path outside its
 * folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Communications.TCPCommunications;
using FileInterface;
using FrameControl;
using FrameControl.Networking.PelderoconsoleDevelopment;
using Xunit;

namespace Tests.Sign
{
    /// <summary>
    /// 007's SignUpdateManager against the sign stand-in's console side (007's own ClientPool and
    /// PeldeRoEndpoint server side).
    /// </summary>
    public class SignUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own SignStandIn,
        /// released in Dispose.
        /// </summary>
        private readonly SignStandIn siSign = new SignStandIn();

        public void Dispose()
        {
            siSign.Dispose();
        }

        private static string[] Messages(SignUpdateManager sum)
        {
            // The update keeps adding messages while the test polls, so the list is copied under
            // its lock.
            lock (sum.ConsoleMessages)
            {
                return sum.ConsoleMessages.ToArray();
            }
        }

        [Fact]
        public void UpdateSignSendsFlatScheduleAndUsedPackedMessagesUnzipped()
        {
            // One packed one-frame message, as the client's packer writes it, and a task using it.
            // The frame is noise, so the archive takes several 1200-byte chunks.
            string sPacked = Path.Combine(siSign.ClientDir, "pack", "m.amf");
            // The using block closes the file, so it is complete before the schedule refers to it
            // and before the later byte comparison.
            using (Stream sPack = File.Open(sPacked, FileMode.Create))
            {
                MessageBuilder mbPack = new MessageBuilder(sPack, new FrameEdit(96, 32, false), 96, 32, false);
                TagReader trPack = new TagReader(sPack);
                mbPack.SaveHeader(trPack, 1);
                mbPack.SaveFontTablesCached(trPack);
                FrameEdit feFrame = new FrameEdit(96, 32, false);
                Bitmap bmNoise = new Bitmap(96, 32);
                Random r = new Random(1);
                for (int i = 0; i < 96 * 32; i++)
                {
                    // Next(0x1000000) gives a 24-bit colour and the OR sets full alpha; seed 1
                    // keeps the noise the same on every run.
                    bmNoise.SetPixel(i % 96, i / 96, Color.FromArgb(r.Next(0x1000000) | unchecked((int)0xFF000000)));
                }
                feFrame.AddLayer(bmNoise, "background");
                mbPack.SaveFrameVPSingleLayer(feFrame, 0, trPack, false, false);
            }
            ScheduleBuilder sbSchedule = new ScheduleBuilder(null, null, null, siSign.ClientDir, siSign.ClientDir);
            // The existing schedule is loaded first, so the new task is added to it rather than to
            // an empty one.
            sbSchedule.LoadShedule(siSign.ClientDir);
            ScheduleThread stTask = new ScheduleThread(DateTime.Today, DateTime.Today.AddDays(7), "Week", 0);
            stTask.setMessages(new[] { "m.amf" });
            sbSchedule.AddThread(stTask);
            Assert.True(sbSchedule.SaveSchedule(siSign.ClientDir));

            SignUpdateManager sumUpdate = new SignUpdateManager(siSign.ClientDir, siSign.Config(siSign.ConsolePort));
            sumUpdate.StartUpdate();
            // The failure message joins the console messages, so a timeout shows how far the
            // update got.
            Assert.True(SignStandIn.WaitFor(() => sumUpdate.Stage == -1, 90000), string.Join("\n", Messages(sumUpdate)));

            Assert.False(sumUpdate.ErrorsDuringUpdate, string.Join("\n", Messages(sumUpdate)));
            Assert.Contains("Messages are now running.", Messages(sumUpdate));
            Assert.Equal(File.ReadAllBytes(sPacked), File.ReadAllBytes(Path.Combine(siSign.SignDir, "messages", "m.amf")));
            // The flat schedule written on the client must arrive byte for byte as the sign's
            // schedule.cff.
            Assert.Equal(File.ReadAllBytes(Path.Combine(siSign.ClientDir, "schedule", "schedule-flat.cff")),
                File.ReadAllBytes(Path.Combine(siSign.SignDir, "schedule", "schedule.cff")));
            // The uploaded archive is gone once it is unpacked.
            Assert.Empty(Directory.GetFiles(siSign.SignDir, "*.tmp"));
        }

        [Fact]
        public void UpdateTimeIsAccepted()
        {
            SignUpdateManager sumTime = new SignUpdateManager(siSign.ClientDir, siSign.Config(siSign.ConsolePort));
            sumTime.UpdateTime();
            Assert.True(SignStandIn.WaitFor(() => sumTime.Stage == -1, 60000), string.Join("\n", Messages(sumTime)));
            Assert.False(sumTime.ErrorsDuringUpdate);
            // The first two messages are skipped, and the rest must match exactly and in order.
            Assert.Equal(new[] { "Uploading time to sign", "Time sent", "Sign restarted" }, Messages(sumTime).Skip(2));
        }

        [Fact]
        public void SignHandsOutFilesFromItsOwnFolderOnly()
        {
            File.WriteAllText(Path.Combine(siSign.SignDir, "server.cfg"), "<width>96");
            string sOutside = Path.Combine(siSign.ClientDir, "outside.txt");
            File.WriteAllText(sOutside, "not the sign's");
            TcpClient tcSign = new TcpClient();
            tcSign.Connect("127.0.0.1", siSign.ConsolePort);
            TCPInterface tiSign = new TCPInterface(tcSign);
            try
            {
                PeldeRoEndpoint peSign = new PeldeRoEndpoint(tiSign);
                Assert.Equal("<width>96", new StreamReader(peSign.GetSignSettings()).ReadToEnd());
                // A path outside the sign's folder yields null instead of a file.
                Assert.Null(peSign.GetFile(sOutside, Path.Combine(siSign.ClientDir, "copy.txt")));
            }
            finally
            {
                // Shutdown sits in finally, so the connection closes even when an assert fails.
                tiSign.shutdown();
            }
        }
    }
}
