using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FrameControl;

namespace E_ClientCS
{
    /// <summary>
    /// Schedule task editor that the organizer opens for a new task or for an existing one. The
    /// organizer hooks btnScheduleOK, reads the task through GetThread and closes the form; an
    /// edited task keeps its own ID, because ScheduleBuilder.ReplaceThread finds it by ID.
    /// </summary>
    public partial class EditThreadV2 : Form
    {
        private string sWorkingDirectory;

        /// <summary>
        /// The task being edited, or null for a new one.
        /// </summary>
        private ScheduleThread stEdit;

        private Color cThreadColor;

        /// <summary>
        /// Edits an existing task.
        /// </summary>
        public EditThreadV2(string sNewWorkingDirectory, ScheduleThread stThread, SignConfig[] scSigns, SignConfig scSign, Form1 fTrack)
            : this(sNewWorkingDirectory, scSign != null && scSign.bWideTaskView, stThread.GetMessageNameList())
        {
            stEdit = stThread;
            tbName.Text = stThread.GetName();
            SetDateTime(dtpStartDate, dtpStartTime, stThread.GetStartDate());
            SetDateTime(dtpStopDate, dtpStopTime, stThread.GetStopDate());
            bool[] bDays = stThread.GetActiveDays();
            CheckBox[] cbDays = DayBoxes();
            for (int i = 0; i < cbDays.Length; i++)
            {
                cbDays[i].Checked = bDays[i];
            }
            rbExclusive.Checked = stThread.GetThreadType() == "ex";
            cThreadColor = stThread.GetThreadColor();
            btnColor.BackColor = cThreadColor;
        }

        /// <summary>
        /// Creates a new task, running for a week from today.
        /// </summary>
        public EditThreadV2(string sNewWorkingDirectory, bool bWideTaskView, Form1 fTrack, SignConfig scSign, SignConfig[] scSigns)
            : this(sNewWorkingDirectory, bWideTaskView, null)
        {
            tbName.Text = "New Task";
            SetDateTime(dtpStartDate, dtpStartTime, DateTime.Today);
            SetDateTime(dtpStopDate, dtpStopTime, DateTime.Today.AddDays(7).AddMinutes(-1));
        }

        /// <summary>
        /// Lists the task's messages first, checked and in their order, then the other messages of
        /// the sign's messages folder.
        /// </summary>
        private EditThreadV2(string sNewWorkingDirectory, bool bWideTaskView, string[] sTaskMessages)
        {
            InitializeComponent();
            sWorkingDirectory = sNewWorkingDirectory;
            cThreadColor = Color.Blue;
            btnColor.BackColor = cThreadColor;

            if (bWideTaskView)
            {
                Width += 200;
                tbName.Width += 200;
                clbMessages.Width += 200;
                btnScheduleOK.Left += 200;
                btnCancel.Left += 200;
            }

            if (sTaskMessages != null)
            {
                foreach (string sMessage in sTaskMessages)
                {
                    clbMessages.Items.Add(sMessage, true);
                }
            }

            try
            {
                foreach (string sFile in Directory.GetFiles(sWorkingDirectory + "\\messages", "*.amf*"))
                {
                    string sMessage = Path.GetFileName(sFile);
                    if (!clbMessages.Items.Contains(sMessage))
                    {
                        clbMessages.Items.Add(sMessage, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The task as set up in the form. iThreadID is used only for a new task.
        /// </summary>
        public ScheduleThread GetThread(int iThreadID)
        {
            DateTime dtStart = dtpStartDate.Value.Date + TimeOfDay(dtpStartTime);
            DateTime dtStop = dtpStopDate.Value.Date + TimeOfDay(dtpStopTime);
            ScheduleThread stThread = new ScheduleThread(dtStart, dtStop, tbName.Text, stEdit != null ? stEdit.GetThreadID() : iThreadID);

            List<string> liMessages = new List<string>();
            foreach (object oItem in clbMessages.CheckedItems)
            {
                liMessages.Add((string)oItem);
            }
            stThread.setMessages(liMessages.ToArray());

            CheckBox[] cbDays = DayBoxes();
            bool[] bDays = new bool[cbDays.Length];
            for (int i = 0; i < cbDays.Length; i++)
            {
                bDays[i] = cbDays[i].Checked;
            }
            stThread.SetActiveDays(bDays);

            stThread.SetThreadType(rbExclusive.Checked ? "ex" : "add");
            stThread.SetThreadColor(cThreadColor);
            if (stEdit != null)
            {
                stThread.SetPriority(stEdit.GetPriroity());
            }

            return stThread;
        }

        public bool GetIsEdit()
        {
            return stEdit != null;
        }

        /// <summary>
        /// Sunday first, as ScheduleThread keeps its days.
        /// </summary>
        private CheckBox[] DayBoxes()
        {
            return new CheckBox[] { cbSun, cbMon, cbTue, cbWed, cbThu, cbFri, cbSat };
        }

        private static void SetDateTime(DateTimePicker dtpDate, DateTimePicker dtpTime, DateTime dtValue)
        {
            dtpDate.Value = dtValue.Date;
            dtpTime.Value = dtValue;
        }

        /// <summary>
        /// Whole minutes only: the schedule file keeps no fractions of a second.
        /// </summary>
        private static TimeSpan TimeOfDay(DateTimePicker dtpTime)
        {
            return new TimeSpan(dtpTime.Value.Hour, dtpTime.Value.Minute, 0);
        }

        private void btnColor_Click(object sender, EventArgs e)
        {
            ColorDialog cdThread = new ColorDialog();
            cdThread.Color = cThreadColor;
            if (cdThread.ShowDialog(this) == DialogResult.OK)
            {
                cThreadColor = cdThread.Color;
                btnColor.BackColor = cThreadColor;
            }
        }

        /// <summary>
        /// The organizer saves the task only when it holds a message, and says nothing otherwise.
        /// </summary>
        private void btnScheduleOK_Click(object sender, EventArgs e)
        {
            if (clbMessages.CheckedItems.Count == 0)
            {
                MessageBox.Show("Please check at least one message for this task.", "Schedule Task");
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
