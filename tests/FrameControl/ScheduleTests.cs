/*
 * These tests check ScheduleBuilder's save, load, used-message list, flattening and day-view
 * layout. Each test gets fresh temporary folders with a schedule subfolder, and Dispose deletes
 * them. Task builds a red ScheduleThread with a type and message names. RunningAt lists, in sorted
 * order, the messages of every thread whose start is at or before a time and whose stop is after
 * it. The flatten test writes a flat file, copies it into a second folder under the name the
 * loader reads, loads it there and checks which messages run at chosen times.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using FrameControl;
using Xunit;

namespace Tests.FrameControl
{
    public class ScheduleTests : IDisposable
    {
        /// <summary>
        /// There are two folders: dir plays the editing side and sign plays the sign that reads
        /// only the flat file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "fc_sch_" + Guid.NewGuid().ToString("N"));
        readonly string sign = Path.Combine(Path.GetTempPath(), "fc_sign_" + Guid.NewGuid().ToString("N"));
        public ScheduleTests()
        {
            // Both folders need a schedule subfolder, because the schedule files live under it.
            Directory.CreateDirectory(Path.Combine(dir, "schedule"));
            Directory.CreateDirectory(Path.Combine(sign, "schedule"));
        }
        public void Dispose()
        {
            Directory.Delete(dir, true);
            Directory.Delete(sign, true);
        }

        static ScheduleThread Task(string name, DateTime start, DateTime stop, string type, params string[] messages)
        {
            ScheduleThread st = new ScheduleThread(start, stop, name, 0);
            st.setMessages(messages);
            st.SetThreadType(type);
            st.SetThreadColor(Color.Red);
            return st;
        }

        static string[] RunningAt(ScheduleBuilder sb, DateTime when)
        {
            // Threads are fetched by index from 0 up to the count of names. The window is
            // half-open, so a task stopping exactly at the time is not counted.
            return Enumerable.Range(0, sb.GetThreadNames().Length).Select(sb.GetThread)
                .Where(t => t.GetStartDate() <= when && when < t.GetStopDate())
                .SelectMany(t => t.GetMessageNameList()).OrderBy(m => m).ToArray();
        }

        [Fact]
        public void ScheduleSavesLoadsAndFlattens()
        {
            DateTime day = DateTime.Today;
            ScheduleBuilder sb = new ScheduleBuilder(null, null, null, dir, "");
            // This task runs from 8:00 today to 18:00 two days later, with two messages.
            sb.AddThread(Task("Daily", day.AddHours(8), day.AddDays(2).AddHours(18), "add", "a.amf", "b.amf"));
            ScheduleThread ex = Task("Noon", day.AddDays(1).AddHours(10), day.AddDays(1).AddHours(12), "ex", "c.amf");
            sb.AddThread(ex);
            // This task ended 30 days ago, so it must drop out of the used list and the flat
            // schedule.
            sb.AddThread(Task("Old", day.AddDays(-40), day.AddDays(-30), "add", "old.amf"));
            Assert.True(sb.SaveSchedule(dir));

            ScheduleBuilder loaded = new ScheduleBuilder(null, null, null, dir, "");
            Assert.True(loaded.LoadShedule(dir));
            // After loading, the threads keep the order they were added in.
            Assert.Equal(new[] { "Daily", "Noon", "Old" }, loaded.GetThreadNames());
            ScheduleThread noon = loaded.GetThread(1);
            Assert.Equal(ex.GetStartDate(), noon.GetStartDate());
            Assert.Equal(ex.GetStopDate(), noon.GetStopDate());
            Assert.Equal("ex", noon.GetThreadType());
            Assert.Equal(new[] { "c.amf" }, noon.GetMessageNameList());
            Assert.Equal(Color.Red.ToArgb(), noon.GetThreadColor().ToArgb());

            // Used messages: those of tasks not ended before yesterday, as pack\ paths.
            Assert.Equal(new[] { "a.amf", "b.amf", "c.amf" }.Select(m => dir + "\\pack\\" + m), loaded.GetUsedMessagesList());

            // The flat schedule, read back as the sign reads it, runs the exclusive task alone in
            // its window, the daily task only in its hours, and drops the old task.
            loaded.TaltarenFlattenSchedule();
            // The copy is renamed schedule.cff because that is the file the second builder loads.
            File.Copy(Path.Combine(dir, "schedule", "schedule-flat.cff"), Path.Combine(sign, "schedule", "schedule.cff"));
            ScheduleBuilder flat = new ScheduleBuilder(null, null, null, sign, "");
            Assert.True(flat.LoadShedule(sign));
            // At 9:00 tomorrow, before the 10:00 to 12:00 exclusive window, only the daily task's
            // messages run.
            Assert.Equal(new[] { "a.amf", "b.amf" }, RunningAt(flat, day.AddDays(1).AddHours(9)));
            Assert.Equal(new[] { "c.amf" }, RunningAt(flat, day.AddDays(1).AddHours(11)));
            // At 20:00 tomorrow, after the daily task's 18:00 end, nothing is running.
            Assert.Empty(RunningAt(flat, day.AddDays(1).AddHours(20)));
            Assert.DoesNotContain("Old", flat.GetThreadNames());
        }

        [Fact]
        public void DayViewPlacesTasksAtTheirHours()
        {
            // A day 960 px wide has 40 px an hour; with no schedule loaded it draws empty.
            DateTime day = DateTime.Today;
            ScheduleBuilder sb = new ScheduleBuilder(null, null, null, dir, "");
            using (Bitmap bm = new Bitmap(960, 300))
            using (Graphics g = Graphics.FromImage(bm))
            {
                // This first call draws with no threads at all, which must not fail.
                sb.Update(960, 300, day, g);
                sb.AddThread(Task("Morning", day.AddHours(6), day.AddHours(8), "add", "a.amf"));
                sb.Update(960, 300, day, g);
            }
            // For example, 960 px / 24 h = 40 px an hour, so a 6:00 start sits at 240 px and two
            // hours span 80 px.
            Assert.Equal(6 * 40, sb.GetThread(0).GetXPosition());
            Assert.Equal(2 * 40, sb.GetThread(0).GetLength());
        }
    }
}
