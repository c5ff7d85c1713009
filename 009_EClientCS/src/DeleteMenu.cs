using System;
using System.Windows.Forms;
using FrameControl;

namespace E_ClientCS
{
    /// <summary>
    /// Asks what to do with a schedule task whose last message was deleted. The organizer reads
    /// the answer when the form closes: GetSelection gives 0 (closed without a choice), 1 (delete
    /// the task), 2 (keep it) or 3 (edit it); Repeat applies the choice to the remaining tasks.
    /// </summary>
    public partial class DeleteMenu : Form
    {
        private ScheduleThread stThread;
        private int iSelection;
        private bool bCanRepeat;

        /// <param name="iRemaining">Tasks left to ask about, this one included.</param>
        public DeleteMenu(MessageOrganizerV3 moParent, ScheduleThread stEmptyThread, string sWorkingDirectory, int iRemaining)
        {
            InitializeComponent();
            Owner = moParent;
            stThread = stEmptyThread;
            iSelection = 0;
            lblQuestion.Text = "The task \"" + stEmptyThread.GetName() + "\" has no messages left. What should be done with it?";
            cbRepeat.Text = "Do the same for the " + (iRemaining - 1) + " other task(s) without messages";
            bCanRepeat = iRemaining > 1;
            cbRepeat.Visible = bCanRepeat;
        }

        public int GetSelection()
        {
            return iSelection;
        }

        public ScheduleThread GetThread()
        {
            return stThread;
        }

        public bool Repeat()
        {
            return bCanRepeat && cbRepeat.Checked;
        }

        private void Choose(int iNewSelection)
        {
            iSelection = iNewSelection;
            Close();
        }

        private void btnDeleteTask_Click(object sender, EventArgs e)
        {
            Choose(1);
        }

        private void btnKeepTask_Click(object sender, EventArgs e)
        {
            Choose(2);
        }

        private void btnEditTask_Click(object sender, EventArgs e)
        {
            Choose(3);
        }
    }
}
