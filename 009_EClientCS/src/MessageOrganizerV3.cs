/*
 * Runs the organizer window for one sign. It lists the sign's saved message files, shows its
 * schedule threads as a tree and a timeline, and starts editors, previews, packing and sign
 * updates. Two panels slide over a shared drawing surface, pMultiUse. The flags bMessageMenuState
 * and bScheduleMenuState decide whether paint and mouse events go to ssTimeline or to sbTimeline.
 * Edits from EditThreadV2 windows come back through ScheduleOKClick, which updates sbTimeline,
 * rebuilds the tree and saves. Deleting a message can leave threads empty, which starts a chain of
 * DeleteMenu prompts driven by GetNextEvent. Sign updates are polled by a DispatcherTimer that
 * feeds an UpdateWindow.
 */
#region 

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Communications;
using FrameControl;
using MessageEditor_WPF;
using MessageEditor_WPF.Utilities;
using System.Net;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using UserSelectedDirectory = System.Windows.Forms.FolderBrowserDialog;

#endregion

namespace E_ClientCS
{
    /// <summary>
    /// The constructor needs the working and home directories, the current sign, the owning Form1
    /// and the full sign list. Closing this form also closes the owning Form1, unless the close
    /// came from the switch-signs menu item.
    /// </summary>
    public class MessageOrganizerV3 : Form
    {
        /// <summary>
        /// Every WPF editor opened from here is appended so FormClosing can close the ones still
        /// open. Entries are never removed. The .amfx path in EditMessage appends the same window a
        /// second time through timer_Tick.
        /// </summary>
        private List<MainWindow> MessageEditorWindows = new List<MainWindow>();

        #region Vars for Update Window

        // measurements taken every 25ms for the last five seconds
        private List<long> difs = new List<long>();

        // Times for the above measurements. We remove measurements older than five seconds. 
        private List<DateTime> times = new List<DateTime>();

        // Last sent time
        private DateTime updatedLast = DateTime.MinValue;
        #endregion

        #region Vars For Sliding

        /// <summary>
        /// How much of the messages panel stays on screen when it is slid away. With 0, the hidden
        /// X is the shown X minus the full panel width, so the panel sits entirely left of its
        /// shown place.
        /// </summary>
        private const int MessagesHiddenWidth = 0;

        /// <summary>
        ///     Used for form traversial. Holds the form this organizer is bound to
        /// </summary>
        private Form sForm;

        /// <summary>
        /// X positions of the messages panel when hidden and when shown. Both are fixed in the
        /// constructor from the layout that InitializeComponent produces. Their difference is the
        /// distance AnimateMessages slides.
        /// </summary>
        private readonly int iMessagesHiddenWidth;
        private readonly int iMessagesWidth;

        /// <summary>
        /// Set while AnimateMessages runs. A call that arrives while it is true only updates
        /// bMessageMenuState and moves nothing.
        /// </summary>
        private bool bMoveMessages;

        /// <summary>
        /// The owning Form1. It is used to save sign configs, switch signs, read the working
        /// directory and config manager, and it is closed when this form closes.
        /// </summary>
        private Form1 fTrack;

        /// <summary>
        ///     Paths of the saved message files
        /// </summary>
        private string[] sMessages;

        /// <summary>
        /// The sign being organized. Because the field is static, every instance of this class
        /// shares it and the last constructor call wins.
        /// </summary>
        private static SignConfig scSign;
        /// <summary>
        /// All sign configs. They are passed to each EditThreadV2 and saved through fTrack when the
        /// form closes.
        /// </summary>
        private SignConfig[] scSigns;
        /// <summary>
        /// Schedule panel positions: shown at X 0 and hidden at minus its own width, so when hidden
        /// it sits fully off the left edge.
        /// </summary>
        private readonly int iScheduleHiddenWidth;
        private readonly int iScheduleWidth;
        /// <summary>
        /// Guard for AnimateSchedule, used the same way as bMoveMessages.
        /// </summary>
        private bool bMoveSchedule;

        /// <summary>
        /// Duration in milliseconds of one slide, set to 75 in the constructor. AnimateSchedule
        /// divides by it without a zero check.
        /// </summary>
        private readonly int iAnimationTotalTime;

        /// <summary>
        /// Root folder holding the messages and pack subfolders and the saved schedule. The editors
        /// and update managers receive it.
        /// </summary>
        private string sWorkingDirectory;
        private string sHomeDirectory;

        private bool bTempMoveMessages;

        /// <summary>
        ///     Time line for schedule of messages
        /// </summary>
        private ScheduleStats ssTimeline;

        /// <summary>
        /// Only one of these is true after the constructor or a panel button runs. Paint and
        /// pMultiUse mouse handlers test bMessageMenuState first, so it wins if both are set.
        /// </summary>
        private bool bMessageMenuState;
        private bool bScheduleMenuState;

        /// <summary>
        /// Set just before Close when switching signs, so that FormClosed leaves fTrack open.
        /// </summary>
        private bool bDisableCloseApp;

        /// <summary>
        /// Thread returned by the last DeleteMenu. GetNextEvent removes it or opens it in an
        /// editor.
        /// </summary>
        private ScheduleThread stCurrent;
        private DeleteMenu dmForm;
        /// <summary>
        /// Owns the schedule threads and draws the schedule timeline. It is loaded from and saved
        /// to sWorkingDirectory.
        /// </summary>
        private ScheduleBuilder sbTimeline;
        /// <summary>
        /// Position in iEmptyList of the next empty thread to prompt for. CreateDeleteMenu raises
        /// it by one after each menu, so during a prompt it is one past the thread shown.
        /// </summary>
        private int iSelection;
        /// <summary>
        /// Number of empty threads in the current delete chain, taken from iEmptyList.Length.
        /// </summary>
        private int iTotal;
        /// <summary>
        /// Choice read from the DeleteMenu. GetNextEvent acts on 1 (remove the thread) and 3 (open
        /// EditThreadV2). Choice 2 ends a repeated chain and otherwise moves on. 0 takes no action
        /// on the thread.
        /// </summary>
        private int iItem;
        /// <summary>
        /// Schedule indices of threads emptied by the last message removal, as returned by
        /// sbTimeline.RemoveMessage. Entries above a removed index are lowered by one so they keep
        /// pointing at the same threads.
        /// </summary>
        private int[] iEmptyList;
        /// <summary>
        /// When true, the DeleteMenu choice applies to every remaining empty thread rather than
        /// only the current one.
        /// </summary>
        private bool bRepeat;
        /// <summary>
        /// True while an EditThreadV2 opened by the delete chain is pending. Its OK or Cancel
        /// handler then calls GetNextEvent to resume the chain.
        /// </summary>
        private bool bWait;
        private bool bChange;
        /// <summary>
        /// Last calendar date that sbTimeline accepted. mcDates_DateChanged compares against it and
        /// restores it when ChangeDate refuses the new date.
        /// </summary>
        private DateTime dtOldDate;
        /// <summary>
        /// UDP beacon used to ping the sign. tSignPing_Tick rebuilds it on each tick, and it is
        /// null after shutdown on close.
        /// </summary>
        private UDPBeacon Beacon;

        /// <summary>
        /// Progress window of the running update. updateSignTimer_Tick writes to whichever window
        /// is stored here last.
        /// </summary>
        private UpdateWindow UpdateWindow;
        /// <summary>
        /// Non-null while a preview is open. lbMessages_SelectedIndexChanged uses it to keep the
        /// Preview button disabled.
        /// </summary>
        private Preview previewWindow;
        private PackingWindow packingWindow;
        
        /// <summary>
        /// SentBytes seen on the previous update tick. 0 means there is no baseline yet, so the
        /// first tick with bytes only records it.
        /// </summary>
        private long lastUpdate;
        #endregion

        /// <summary>
        /// Order matters here. InitializeComponent must run before any control is measured. Panel
        /// positions are taken before the panels are moved off screen. sbTimeline must load before
        /// RefreshSchedule fills the tree. Both slide buttons start with the tag "&gt;&gt;", so
        /// AnimateSchedule(false) only clears the schedule flag, while AnimateMessages(true) slides
        /// the message panel in.
        /// </summary>
        public MessageOrganizerV3(string sNewWorkingDirectory, SignConfig scCurrentSign,
                                    Form1 fNewTrack, string sNewHomeDirectory, SignConfig[] scNewSigns)
        {
            InitializeComponent();

            scSigns = scNewSigns;

            // Listens on any local address. The ping at the end of the constructor gives
            // tSignPing_Tick a first reply to look for.
            Beacon = new UDPBeacon(IPAddress.Any, false);

            //set the selected date to today by default
            dtOldDate = DateTime.Today;

            fTrack = fNewTrack;

            //get the current sign
            scSign = scCurrentSign;

            bTempMoveMessages = false;

            sWorkingDirectory = sNewWorkingDirectory;
            sHomeDirectory = sNewHomeDirectory;

            // 600 and 530 are scaled through DPI.ScaleY_ToInt, and the same scaled size becomes
            // the minimum size, so the form cannot shrink below its start size.
            int iTotalWidth = DPI.ScaleY_ToInt(600);

            //set up this form
            Width = iTotalWidth;
            Height = DPI.ScaleY_ToInt(530);
            MinimumSize = new Size(iTotalWidth, DPI.ScaleY_ToInt(530));

            //set up the animation time 
            iAnimationTotalTime = 75;
            
            //set the width of the main panel
            iMessagesWidth = pMessagesContainer.Location.X;
            // Example: a panel at X 0 and 421 wide gives a hidden X of 0 - (421 - 0) = -421, fully
            // left of its shown place.
            iMessagesHiddenWidth = pMessagesContainer.Location.X - (pMessagesContainer.Width - MessagesHiddenWidth);
            // The panel starts at the hidden X, at a Y of 27 scaled, so the later
            // AnimateMessages(true) call can slide it in.
            pMessagesContainer.Location = new Point(iMessagesHiddenWidth, DPI.ScaleY_ToInt(27));

            //set the width and stats for the schedule
            iScheduleWidth = 0;
            // With a shown X of 0, the slide distance in AnimateSchedule equals the panel width.
            iScheduleHiddenWidth = -pSchedule.Width;
            pSchedule.Location = new Point(-pSchedule.Width, DPI.ScaleY_ToInt(27));

            //select the bufferd Graphics
            sbTimeline = new ScheduleBuilder(BufferedGraphicsManager.Current, Graphics.FromHwnd(pMultiUse.Handle),
                                                this, sWorkingDirectory, sHomeDirectory);
            // Both builders draw into pMultiUse through a Graphics taken from its window handle,
            // so this must follow InitializeComponent. They share the same directories.
            ssTimeline = new ScheduleStats(BufferedGraphicsManager.Current, Graphics.FromHwnd(pMultiUse.Handle),
                                            this, sWorkingDirectory, sHomeDirectory);

            //load the current schedule
            sbTimeline.LoadShedule(sWorkingDirectory);
            // Builds lbSchedule and tvSchedule from the threads that LoadShedule just read.
            RefreshSchedule();

            //position the multi-panel window
            pMultiUse.Width = Width - 22;
            // Sized from the form width before the first DrawWindow below, so the timeline is
            // drawn to the panel's current size.
            pMultiUse.Location = new Point(3, pMultiUse.Location.Y);

            //refresh the messages
            RefreshMessageList();

            // Message mode is the starting view, so the message timeline is drawn first.
            ssTimeline.DrawWindow(pMultiUse.Width, pMultiUse.Height);

            //change the title to that of the sign name
            Text = "Organizer: " + scCurrentSign.GetName();

            // The messages panel ends shown and the schedule panel hidden. This sets
            // bMessageMenuState true for the paint and mouse handlers.
            AnimateSchedule(false);
            AnimateMessages(true);

            //add an event handler when the window is clicked on to change the forms size
            MouseWheel += splitContainer2_MouseWheel;

            //add an event handler for the treeview to be used as well.
            tvSchedule.MouseWheel += splitContainer2_MouseWheel;

            // Starts the status ping, whose interval InitializeComponent sets to 10 seconds.
            tSignPing.Enabled = true;
            try
            {
                // A sign IP that IPAddress.Parse rejects throws here. The empty catch lets the
                // form open without a first ping.
                Beacon.PingForLocalDevice(IPAddress.Parse(scSign.GetIP()));
            }
            catch (Exception Ee)
            {
            }
        }

        /// <summary>
        ///     Mouse whell happened
        /// </summary>
        /// <param name="sender">       </param>
        /// <param name="e">            </param>
        private void splitContainer2_MouseWheel(object sender, MouseEventArgs e)
        {
            // Acts only in schedule mode, when sbTimeline is not animating and pMultiUse is
            // enabled. e.Delta comes in steps of 120 per wheel notch, and rolling up (positive)
            // moves back in time. Example: Delta 120 in week view moves the date -7 days, and
            // Delta -240 in day view moves it +2 days. A partial Delta such as 60 divides to 0 and
            // changes nothing.
            try
            {
                if (bScheduleMenuState && sbTimeline.Animating() == false && pMultiUse.Enabled)
                {
                    // Switching Weeks
                    if (rb1Week.Checked)
                    {
                        // SetDate raises mcDates_DateChanged, which asks sbTimeline to redraw for
                        // the new date.
                        mcDates.SetDate(mcDates.SelectionRange.Start.AddDays(-(e.Delta/120)*7));
                    }

                    if (rb1Day.Checked)
                    {
                        mcDates.SetDate(mcDates.SelectionRange.Start.AddDays(-(e.Delta/120)));
                    }
                }
            }
            catch (Exception ee)
            {
            }
        }

        #region Message Building

        /// <summary>
        ///     Gets the saved messages from the file. Verifies that they match the current sign
        ///     dimentions
        /// </summary>
        public void RefreshMessageList()
        {
            //clear the list
            lbMessages.Items.Clear();

            //get the current list of messages
            try
            {
                // Only .amf files in the messages subfolder. A missing folder throws, which leaves
                // sMessages null and skips straight to the .amfx scan.
                sMessages = Directory.GetFiles(sWorkingDirectory + "\\messages", "*.amf");
            }
            catch (Exception EE)
            {
                sMessages = null;
            }

            Stream file = null;
            int i = 0;
            // iAdded counts the slots of sMessages that survive and later sizes the compacted
            // array.
            int iAdded = 0;

            string[] sTemp;
            if (sMessages != null)
            {
                //read through all of the stored messages
                for (i = 0; i < sMessages.Length; i++)
                {
                    //open the file
                    try
                    {
                        // Opened read-only and shared for reading. If the open throws, file stays
                        // null from the previous iteration, so the load and close steps below are
                        // skipped for this entry.
                        file = File.Open(sMessages[i], FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch (Exception E)
                    {
                        //put a check here to see if there is a valid item in the list box. This
                        //would be in the event that a file has been opened for a message. It will
                        //already be in the list
                        if (lbMessages.SelectedIndex >= 0 &&
                            sMessages[i].Substring(sMessages[i].LastIndexOf('\\') + 1).Equals(lbMessages.Items[
                                                                                                  lbMessages.
                                                                                                      SelectedIndex]))
                        {
                            // Keeps the slot when the file that could not be opened is the item
                            // currently selected in the list.
                            iAdded++;
                        }
                            //mark the item as removed
                        else
                        {
                            // An empty string marks the slot for removal in the compaction pass
                            // below.
                            sMessages[i] = "";
                        }
                    }

                    //if the stream is valid, then we should try to load the file
                    if (file != null)
                    {
                        MessageBuilder msg = null;
                        try
                        {
                            // The reader gets the sign's width, height and IsVP flag. LoadHeaderV2
                            // returns the file's stored width and height at indices 0 and 1.
                            msg = new MessageBuilder(file, scSign.GetWith(), scSign.GetHeight(), scSign.IsVP());

                            //load the headder
                            int[] iNum = msg.LoadHeaderV2();
                            //check to see if the headder info is correct
                            if ((iNum[0] == scSign.GetWith()) && (iNum[1] == scSign.GetHeight()))
                            {
                                //add the message to the list
                                if (!lbMessages.Items.Contains(sMessages[i].Substring(sMessages[i].LastIndexOf('\\') + 1)))
                                {
                                    // The list shows only the part after the last backslash. The
                                    // Contains check keeps a name from being listed twice.
                                    lbMessages.Items.Add(sMessages[i].Substring(sMessages[i].LastIndexOf('\\') + 1));
                                }

                                iAdded++;
                            }
                            else
                            {
                                // Example: on a 96 by 48 sign, a file whose header says 128 by 32
                                // is blanked and never listed.
                                sMessages[i] = "";
                            }

                            if (msg != null) msg.dispose();
                        }
                        catch (Exception EE)
                        {
                            // A file whose header cannot be read is dropped the same way as a size
                            // mismatch.
                            sMessages[i] = "";
                        }
                    }

                    //close the file if it was opened
                    if (file != null)
                    {
                        try
                        {
                            file.Close();
                        }
                        catch (Exception EE)
                        {
                        }
                        // Reset so the next iteration's checks do not see this closed stream.
                        file = null;
                    }
                }

                //get rid of the empty slots
                i = 0;
                // Compacts sMessages to the kept paths in their original order. Example: [a.amf,
                // "", c.amf] with iAdded 2 becomes [a.amf, c.amf]. Because .amf names are added in
                // that same order before any .amfx names, EditMessage can index sMessages with the
                // list's selected index.
                sTemp = sMessages;
                sMessages = new string[iAdded];
                iAdded = 0;
                if (sTemp != null)
                {
                    for (i = 0; i < sTemp.Length; i++)
                    {
                        if (!sTemp[i].Equals(""))
                        {
                            sMessages[iAdded] = sTemp[i];
                            iAdded++;
                        }
                    }
                }
            }

            string[] saMessageEditorFiles = null;
            try
            {
                // .amfx files are listed without any header or size check and are appended after
                // every .amf entry. They get no slot in sMessages.
                saMessageEditorFiles = Directory.GetFiles(sWorkingDirectory + "\\messages", "*.amfx");
            }
            catch
            {
                saMessageEditorFiles = null;
            }
            finally
            {
                // The finally block runs after a failed scan too, and the null check then skips
                // the loop.
                if (saMessageEditorFiles != null)
                {
                    foreach (var saMessageFile in saMessageEditorFiles)
                    {
                        string sFileName = System.IO.Path.GetFileName(saMessageFile);
                        lbMessages.Items.Add(sFileName);
                    }
                }
            }
        }

        #endregion

        #region Scheduling

        /// <summary>
        ///     Refresh the list of schedule threads. This is done by removing all the items,
        ///     retrieving all the names and re adding them
        /// </summary>
        private void RefreshSchedule()
        {
            // Rebuilds lbSchedule and tvSchedule from sbTimeline's thread names. Position i in
            // both matches GetThread(i), and the edit, delete and select handlers rely on that
            // match.
            int i, j;
            tvSchedule.Nodes.Clear();

            lbSchedule.Items.Clear();
            i = 0;
            string[] temp = null;
            try
            {
                // If the names cannot be read, both controls stay empty.
                temp = sbTimeline.GetThreadNames();
            }
            catch (Exception EE)
            {
                temp = null;
            }
            if (temp != null)
            {
                for (i = 0; i < temp.Length; i++)
                {
                    //read each saved thread from the site
                    try
                    {
                        // The list entry is added before the tree node is built. An exception
                        // later in the same iteration skips only that thread's tree node.
                        lbSchedule.Items.Add(temp[i]);

                        //get the current thread
                        ScheduleThread pst = sbTimeline.GetThread(i);

                        //create a collection of nodes for the messages of this thread
                        string[] tempList = pst.GetMessageNameList();
                        // One child node per message name, collected under a bold, expanded
                        // "Messages" node.
                        var mesges = new TreeNode[tempList.Length];
                        for (j = 0; j < tempList.Length; j++)
                        {
                            mesges[j] = new TreeNode(tempList[j]);
                        }

                        //creata a node to hold the messages
                        var tempMessages = new TreeNode("Messages", mesges);

                        //create a collection of nodes to hold the messages and the details
                        var aNodeC = new TreeNode[2];
                        // Details goes first and Messages second among each thread's children.
                        // Details is placed at index 0 after it is built below.
                        aNodeC[1] = tempMessages;
                        tempMessages.NodeFont = new Font("Arial", 8, FontStyle.Bold);
                        tempMessages.Expand();

                        //fill in the details of the node
                        //create a collection of nodes for this threads details
                        var nodeDetails = new TreeNode[5];

                        //first the start and stop date
                        nodeDetails[0] = new TreeNode("Start: " + pst.GetStartDate().ToShortDateString());
                        nodeDetails[1] = new TreeNode("Stop: " + pst.GetStopDate().ToShortDateString());

                        //second the starting and stopping hours
                        var hours = pst.GetStartDate().ToShortTimeString() + " - " + pst.GetStopDate().ToShortTimeString();
                        nodeDetails[2] = new TreeNode("Hours: " + hours);

                        //third the active Days
                        var days = "";
                        // Index 0 is Sunday through index 6 Saturday, judging by the labels
                        // appended. Example: all seven set gives "S M T W Th F Sat ".
                        bool[] temp2 = pst.GetActiveDays();
                        if (temp2[0])
                        {
                            days += "S ";
                        }
                        if (temp2[1])
                        {
                            days += "M ";
                        }
                        if (temp2[2])
                        {
                            days += "T ";
                        }
                        if (temp2[3])
                        {
                            days += "W ";
                        }
                        if (temp2[4])
                        {
                            days += "Th ";
                        }
                        if (temp2[5])
                        {
                            days += "F ";
                        }
                        if (temp2[6])
                        {
                            days += "Sat ";
                        }

                        //put the string into the treenode
                        nodeDetails[3] = new TreeNode("Days: " + days);

                        //fourth the priority of this message
                        if (pst.GetThreadType().Equals("add"))
                        {
                            // Only the thread type "add" is shown as not a priority. Any other
                            // type string is shown as a priority.
                            nodeDetails[4] = new TreeNode("Priority: No");
                        }
                        else
                        {
                            nodeDetails[4] = new TreeNode("Priority: Yes");
                        }

                        //create a node to hold the details
                        var tempDetails = new TreeNode("Details", nodeDetails);

                        //put the details into the array
                        aNodeC[0] = tempDetails;

                        //create a new node to add to the tree that has the title and details and messages
                        var tempNod = new TreeNode(temp[i], aNodeC);

                        //add the node to the schedule
                        tvSchedule.Nodes.Add(tempNod);
                    }
                    catch (Exception EE)
                    {
                    }
                }
            }
        }

        /// <summary>
        ///     Slides the messages panel in or out.
        /// </summary>
        /// <param name="bState">   The b state.</param>
        private void AnimateMessages(bool bState)
        {
            // Get the System time, Set the Menu State to BState, calculate the 
            //DisplacementInt.
            DateTime startAnimation = DateTime.Now;
            // The menu flag is updated even when no slide happens, so event routing follows bState
            // regardless of the panel's position.
            bMessageMenuState = bState;
            // Example: shown at 0 and hidden at -421 gives a distance of 421 pixels.
            int iDisplacementInt = iMessagesWidth - iMessagesHiddenWidth;

            //make sure that the window is not already moving
            if (!bMoveMessages)
            {
                // Update MoveMessages to signify that we are now animating - with the
                // syntax so clear
                bMoveMessages = true;
                // The tag records the panel's position: ">>" means hidden and "<<" means shown.
                // Opening needs ">>" with bState true, and closing needs "<<" with bState false.
                // Any other pair leaves the panel where it is.
                var sButtonTag = (string)btnMessages.Tag;

                //get the button's text and make sure we have a task to complete
                if (sButtonTag.Equals(">>") & bState) //move to open
                {
                    btnMessages.Tag = "<<";
                    // Starts one pixel past the hidden X so the loop condition holds on entry.
                    int iPosition = iMessagesHiddenWidth+1;

                    // Spins on the UI thread until the panel is in place. The position comes from
                    // the elapsed time rather than a step count, so the slide lasts about
                    // iAnimationTotalTime ms at any machine speed. Example: 37.5 ms into 75 ms
                    // gives a step of 0.5, so 421 × 0.5 = 210 and X = -421 + 210 = -211.
                    while (iPosition < iMessagesWidth)
                    {
                        // Perhaps a little inefficient to create srucrures
                        TimeSpan tsTimeDifference = DateTime.Now - startAnimation;
                        double dAnimationStep = tsTimeDifference.TotalMilliseconds;

                        // With a zero duration, the step stays in raw milliseconds, so the first
                        // pass overshoots and the loop ends at once.
                        if (iAnimationTotalTime != 0)
                        {
                            dAnimationStep = tsTimeDifference.TotalMilliseconds/iAnimationTotalTime;
                        }

                        iPosition = (int)((iDisplacementInt * dAnimationStep)) + iMessagesHiddenWidth;
                        pMessagesContainer.Location = new Point(iPosition, pMessagesContainer.Location.Y);
                    }

                    // Snaps to the exact shown X, because the last computed position can pass it.
                    pMessagesContainer.Location = new Point(iMessagesWidth, pMessagesContainer.Location.Y);
                }
                else if (!bState && (sButtonTag.Equals("<<")))
                {
                    // Mirror of the opening slide, measured back from the shown X.
                    int iPosition = iMessagesWidth-1;
                    //calculate the rate to move the ementire screen for the duration of the animation

                    //continue until we hit the end
                    while (iPosition > iMessagesHiddenWidth)
                    {
                        TimeSpan tsTimeDifference = DateTime.Now - startAnimation;
                        double dAnimationStep = tsTimeDifference.TotalMilliseconds;
                        if (iAnimationTotalTime != 0)
                        {
                            dAnimationStep = tsTimeDifference.TotalMilliseconds / iAnimationTotalTime;
                        }

                        // Example: 25 ms into 75 ms gives a step of 1/3, so 421/3 = 140 and X = 0
                        // - 140 = -140.
                        iPosition = iMessagesWidth - (int)(iDisplacementInt * dAnimationStep);
                        //reposition the screen
                        pMessagesContainer.Location = new Point(iPosition, pMessagesContainer.Location.Y);
                    }

                    //just for safety
                    pMessagesContainer.Location = new Point(iMessagesHiddenWidth, pMessagesContainer.Location.Y);

                    // Recorded only after the panel reaches the hidden X, so the next open request
                    // passes the tag check.
                    btnMessages.Tag = ">>";
                }

                // Cleared only inside the guarded block, so a rejected call never clears another
                // call's flag.
                bMoveMessages = false;
            }
        }

        /// <summary>
        ///     Transitions the to messages.
        /// </summary>
        /// <param name="sender">   The sender.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnMessages_Click(object sender, EventArgs e)
        {
            //show the messages
            lbMessages.Enabled = true;
            // Message mode starts with no selection, so Preview, Edit and Delete wait for one. The
            // calendar is disabled so mcDates_DateChanged ignores date events outside schedule
            // mode.
            btnPreview.Enabled = false;
            btnNewMessage.Enabled = true;
            btnDelete.Enabled = false;
            btnEdit.Enabled = false;
            lbMessages.SelectedIndex = -1;

            //disable the schedule options
            lbSchedule.Enabled = false;
            btnEditSchedule.Enabled = false;
            btnNewSchedule.Enabled = false;
            btnDeleteSchedule.Enabled = false;
            rb1Day.Enabled = false;
            rb1Week.Enabled = false;
            mcDates.Enabled = false;

            // The schedule slides out first, then the list is rescanned, then the messages slide
            // in and set bMessageMenuState.
            AnimateSchedule(false);
            RefreshMessageList();
            AnimateMessages(true);
        }

        /// <summary>
        ///     Slides the schedule panel in or out.
        /// </summary>
        /// <param name="bState">   The b state.</param>
        private void AnimateSchedule(bool bState)
        {
            // Get the System time, Set the Menu State to BState, calculate the 
            //DisplacementInt.
            DateTime startAnimation = DateTime.Now;
            // Same slide as AnimateMessages, but the time step is always divided by
            // iAnimationTotalTime, which the constructor fixes at 75.
            bScheduleMenuState = bState;
            // Example: a 582-pixel panel gives 0 - (-582) = 582.
            int iDisplacementInt = iScheduleWidth - iScheduleHiddenWidth;

            //make sure that the window is not already moving
            if (!bMoveSchedule)
            {
                // Update MoveMessages to signify that we are now animating - with the
                // syntax so clear
                bMoveSchedule = true;
                // Uses the same ">>" (hidden) and "<<" (shown) tag protocol on btnSchedule.
                var sButtonTag = (string)btnSchedule.Tag;

                //get the button's text and make sure we have a task to complete
                if (sButtonTag.Equals(">>") & bState) //move to open
                {
                    btnSchedule.Tag = "<<";
                    int iPosition = iScheduleHiddenWidth + 1;

                    while (iPosition < iScheduleWidth)
                    {
                        // Perhaps a little inefficient to create srucrures
                        TimeSpan tsTimeDifference = DateTime.Now - startAnimation;
                        // Example: at 25 ms the step is 25/75 = 1/3, so 582/3 = 194 and X = -582 +
                        // 194 = -388.
                        double dAnimationStep = tsTimeDifference.TotalMilliseconds/iAnimationTotalTime;
                        iPosition = (int) ((iDisplacementInt*dAnimationStep)) + iScheduleHiddenWidth;
                        pSchedule.Location = new Point(iPosition, pSchedule.Location.Y);
                    }

                    // Snaps to X 0 in case the last step passed it.
                    pSchedule.Location = new Point(iScheduleWidth, pSchedule.Location.Y);
                }
                else if (!bState && (sButtonTag.Equals("<<")))
                {
                    int iPosition = iScheduleWidth - 1;
                    //calculate the rate to move the ementire screen for the duration of the animation

                    //continue until we hit the end
                    while (iPosition > iScheduleHiddenWidth)
                    {
                        TimeSpan tsTimeDifference = DateTime.Now - startAnimation;
                        double dAnimationStep = tsTimeDifference.TotalMilliseconds/iAnimationTotalTime;
                        // Example: at 50 ms the step is 2/3, so X = 0 - 388 = -388.
                        iPosition = iScheduleWidth - (int) (iDisplacementInt*dAnimationStep);

                        //reposition the screen
                        pSchedule.Location = new Point(iPosition, pSchedule.Location.Y);
                    }

                    //just for safety
                    pSchedule.Location = new Point(iScheduleHiddenWidth, pSchedule.Location.Y);

                    // Marks the panel hidden so a later open request passes the tag check.
                    btnSchedule.Tag = ">>";
                }

                bMoveSchedule = false;
            }
        }

        /// <summary>
        ///     Shows the schedule.
        /// </summary>
        /// <param name="sender">   The sender.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnSchedule_Click(object sender, EventArgs e)
        {
            //show the schedule and disable the messages
            lbMessages.Enabled = false;
            // Schedule mode turns off every message control and turns on the schedule controls and
            // calendar. Edit and Delete wait for a tree or list selection.
            btnPreview.Enabled = false;
            btnNewMessage.Enabled = false;
            btnDelete.Enabled = false;
            btnEdit.Enabled = false;
            lbSchedule.Enabled = true;
            btnEditSchedule.Enabled = false;
            btnNewSchedule.Enabled = true;
            btnDeleteSchedule.Enabled = false;
            rb1Day.Enabled = true;
            rb1Week.Enabled = true;
            mcDates.Enabled = true;
            //clear out the selected item
            lbSchedule.SelectedIndex = -1;

            // Closing the messages panel first sets bMessageMenuState false, so paint and mouse
            // events route to sbTimeline once the schedule is open.
            AnimateMessages(false);
            AnimateSchedule(true);
        }

        private void btnPreview_MouseEnter(object sender, EventArgs e)
        {
        }

        private void btnPreview_MouseLeave(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        ///     Sets the s form.
        /// </summary>
        /// <param name="sTemp">    The s temp.</param>
        public void SetSForm(Form sTemp)
        {
            sForm = sTemp;
        }

        #region Closing Stuff

        #region MessageEditor V3 Management

        /// <summary>
        /// Appends without a duplicate check.
        /// </summary>
        private void AddNewMessageEditorWindow(MessageEditor_WPF.MainWindow window)
        {
            
            MessageEditorWindows.Add(window);
        }

        /// <summary>
        /// Walks the tracked WPF editors and closes each one. An exception ends the walk at the
        /// failing window.
        /// </summary>
        private bool CloseAllMessageEditorWindows()
        {
            bool allWindowsClosed = false;
            
            try
            {
                foreach (MessageEditor_WPF.MainWindow window in MessageEditorWindows)
                {
                    // Windows that are not loaded, or that report IsClosing, are skipped so none
                    // is closed twice.
                    if (window.IsLoaded == true && window.IsClosing == false)
                        window.Close();
                }
            }
            catch (Exception e)
            {
                string a = e.Message;
                string b = a + a;
            }

            return allWindowsClosed;
        }
        #endregion

        /// <summary>
        ///     Handles the FormClosing event of the MessageOrganizerV3 control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void MessageOrganizerV3_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Editors close first because their Closed handler copies the last-used file, image
            // and video paths into scSign. Those paths are then saved by SaveConfig further down.
            CloseAllMessageEditorWindows();

            CleanUpContentFolder();

            // Nulling the field after shutdown makes tSignPing_Tick skip its beacon work if it
            // fires during the close.
            if (Beacon != null)
            {
                try
                {
                    Beacon.Shutdown();
                }
                catch (Exception ce)
                {
                }
                Beacon = null;
            }

            //save the schedule
            try
            {
                // The tree is rebuilt from sbTimeline before the schedule is written to the
                // working directory. A failure in either step is swallowed so the close continues.
                RefreshSchedule();
                sbTimeline.SaveSchedule(sWorkingDirectory);
            }
            catch (Exception EE)
            {
            }
            //save the configs
            fTrack.SaveConfig(scSigns);

            //close the preview window if it is still open...
            if (previewWindow != null)
                previewWindow.Close();
        }

        private void CleanUpContentFolder()
        {
            // Directory.Delete without the recursive flag throws on a folder that has contents. As
            // a result only empty subfolders of the media content folder are removed, and the
            // others are skipped by the empty catch.
            if (Form1.ENABLE_MEDIA_CONTENT_FOLDER == true)
            {
                var oFolders = System.IO.Directory.GetDirectories(Form1.MEDIA_CONTENT_FOLDER);
                foreach (var folder in oFolders)
                {
                    try
                    {
                        System.IO.Directory.Delete(folder);
                    }
                    catch
                    {
                        
                    }
                    
                }

            }

        }

        /// <summary>
        ///     Handles the FormClosed event of the MessageOrganizerV3 control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="FormClosedEventArgs" /> instance containing the event data.</param>
        private void MessageOrganizerV3_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the organizer also closes fTrack, except when toolStripMenuItem1_Click set
            // bDisableCloseApp to switch signs.
            if (bDisableCloseApp == false)
            {
                //close the app if we should.
                try
                {
                    fTrack.Close();
                }
                catch (Exception EE)
                {
                }
            }
        }

        #endregion

        #region Paint Events

        /// <summary>
        ///     Handles the Paint event of the MessageOrganizerV3 control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="PaintEventArgs" /> instance containing the event data.</param>
        private void MessageOrganizerV3_Paint(object sender, PaintEventArgs e)
        {
            // called to update the timeline portion of the menu
            if (bMessageMenuState)
            {
                // Message mode redraws the message timeline at pMultiUse's current size.
                ssTimeline.DrawWindow(pMultiUse.Width, pMultiUse.Height);
            }
            else if (bScheduleMenuState)
            {
                try
                {
                    // Schedule mode redraws through MouseMove with -1, -1 as the pointer, the same
                    // form used at every other schedule redraw in this class.
                    sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                }
                catch (Exception EE)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the Load event of the MessageOrganizerV3 control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void MessageOrganizerV3_Load(object sender, EventArgs e)
        {
            // Draws the message timeline once the form has loaded, since message mode is the
            // starting view.
            ssTimeline.DrawWindow(pMultiUse.Width, pMultiUse.Height);
        }

        #endregion

        #region Mouse events

        /// <summary>
        ///     Handles the MouseMove event of the pMultiUse control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void pMultiUse_MouseMove(object sender, MouseEventArgs e)
        {
            // In message mode, hovering a hotspot redraws the message timeline and takes the
            // cursor from ssTimeline. Anywhere else the cursor is reset to the arrow.
            if (bMessageMenuState)
            {
                try
                {
                    //check to see if the mouse is currently over a hostspot
                    if (ssTimeline.CheckHotSpots(e.X, e.Y))
                    {
                        ssTimeline.DrawWindow(pMultiUse.Width, pMultiUse.Height);
                        pMultiUse.Cursor = ssTimeline.GetCursor();
                    }
                    else
                    {
                        pMultiUse.Cursor = Cursors.Arrow;
                    }
                }
                catch (Exception EE)
                {
                }
            }
            else if (bScheduleMenuState)
            {
                try
                {
                    // Pointer updates are ignored while the schedule timeline is animating.
                    if (!sbTimeline.Animating())
                    {
                        sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, e.X, e.Y);
                        //check to see if the cursor is over a hot spot
                        if (sbTimeline.CursorInHotSpot(e.X, e.Y))
                        {
                            // The Hand cursor is more than a visual cue: pMultiUse_MouseClick
                            // reads it to decide whether to open the thread editor.
                            pMultiUse.Cursor = Cursors.Hand;
                        }
                        else
                        {
                            pMultiUse.Cursor = Cursors.Arrow;
                        }
                    }
                }
                catch (Exception EE)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the MouseDown event of the pMultiUse control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void pMultiUse_MouseDown(object sender, MouseEventArgs e)
        {
            if (bScheduleMenuState)
            {
                try
                {
                    // Drag and drop on the schedule timeline starts on mouse down and ends in
                    // pMultiUse_MouseUp.
                    sbTimeline.EnableDragDrop(e);
                }
                catch (Exception E)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the MouseUp event of the pMultiUse control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void pMultiUse_MouseUp(object sender, MouseEventArgs e)
        {
            if (bScheduleMenuState)
            {
                try
                {
                    sbTimeline.DisableDragDrop(e);
                    // Redraws after the drop so the timeline shows where the thread landed.
                    sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                }
                catch (Exception E)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the MouseClick event of the pMultiUse control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void pMultiUse_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // In message mode the cursor is refreshed from a hotspot before the click, and
                // ssTimeline receives the cursor along with the click.
                if (bMessageMenuState)
                {
                    //make sure that the user clicked in a hotspot
                    if (ssTimeline.CheckHotSpots(e.X, e.Y))
                    {
                        //set the cursor
                        pMultiUse.Cursor = ssTimeline.GetCursor();
                    }

                    // called to update the timeline portion of the menu
                    ssTimeline.MouseClick(e, pMultiUse.Cursor);
                }
                else if (bScheduleMenuState)
                {
                    //check to see if we need to show the edit or move menu
                    if (pMultiUse.Cursor == Cursors.Hand)
                    {
                        //load the scheduleThread
                        ScheduleThread PST;
                        // A Hand cursor means the click landed on an info-box hotspot. The thread
                        // behind that box opens in an EditThreadV2 whose OK button runs
                        // ScheduleOKClick.
                        PST = sbTimeline.GetInfoBoxThread();

                        //show the edit menu, pass the scheduleThread 
                        var esf = new EditThreadV2(sWorkingDirectory, PST, scSigns, scSign, fTrack);
                        esf.btnScheduleOK.Click += ScheduleOKClick;
                        esf.Show();
                    }

                    //show the info box, but only if we are not in an infobox
                    if (e.Button == MouseButtons.Left)
                    {
                        // A left click that does not open an info box is handled as a plain
                        // timeline click, and the date it returns moves the calendar.
                        if (!sbTimeline.EnableInfoBox(e.X, e.Y))
                        {
                            mcDates.SetDate(sbTimeline.SingleClick(e));
                        }
                    }
                   else if (e.Button == MouseButtons.Right)
                    {
                        // A right click disables any open info box.
                        sbTimeline.EnableInfoBox(-1, -1);
                    }
                }
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        ///     Handles the MouseDoubleClick event of the pMultiUse control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void pMultiUse_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Message mode passes the double click to ssTimeline with the current cursor. Schedule
            // mode moves the calendar to the date sbTimeline.DoubleClick returns.
            try
            {
                //do the message editor stuff
                if (bMessageMenuState)
                {
                    ssTimeline.MouseDoubleClick(e, pMultiUse.Cursor);
                }
                else if (bScheduleMenuState)
                {
                    //do the schedule editor stuff
                    mcDates.SetDate(sbTimeline.DoubleClick(e));
                }
            }
            catch (Exception EE)
            {
            }
        }

        #endregion

        #region Scheliduling

        /// <summary>
        ///     Schedules the ok.
        /// </summary>
        /// <param name="sender">   The sender.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ScheduleOKClick(object sender, EventArgs e)
        {
            //save the current schedule
            try
            {
                // The sender is the editor's OK button, and its Parent must be the EditThreadV2
                // form itself for this cast to succeed. When the editor's thread has no messages,
                // nothing is saved and the editor stays open.
                var esf = (EditThreadV2)((Button)sender).Parent;

                //make sure that there is at least 1 message
                if (esf.GetThread(0).GetMessageNameList().Length != 0)
                {
                    //organiza the messages
                    sbTimeline.OrganizeTimeline();
                    // An edit asks the editor for the thread at the selected lbSchedule index. A
                    // new thread uses lbSchedule.Items.Count, the position it takes when added at
                    // the end.
                    ScheduleThread scNewThread = null;

                    //now see if the thread is a new entry or a change
                    if (esf.GetIsEdit())
                    {
                        // lbSchedule is not visible, and tvSchedule_AfterSelect does not change
                        // its selection, so SelectedIndex may not point at the thread being
                        // edited.
                        scNewThread = esf.GetThread(lbSchedule.SelectedIndex);
                        //replace the current thread
                        sbTimeline.ReplaceThread(scNewThread);
                    }
                    else
                    {
                        //this is a new thread, just add to the end
                        scNewThread = esf.GetThread(lbSchedule.Items.Count);
                        //Add thread
                        sbTimeline.AddThread(scNewThread);
                    }

                    //close the window
                    esf.Close();

                    //refresh it
                    RefreshSchedule();

                    //save the thread
                    sbTimeline.SaveSchedule(sWorkingDirectory);

                    // Disable Info Box
                    sbTimeline.EnableInfoBox(-1, -1);

                    // Force Mouse, please
                    sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);

                    // bWait means this editor was opened by the empty-thread delete chain, so
                    // saving it moves the chain on to the next step.
                    if (bWait)
                    {
                        GetNextEvent();
                    }
                }
            }
            catch (Exception EE)
            {
            }
        }

        #endregion

        #region Messages

        #region Updating Sign / Timer

        private void updateSignToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Packs the required messages first, then runs the full sign update once packing
            // finishes.
            packingWindow = new PackingWindow(sWorkingDirectory, scSign);
            packingWindow.Show();
            var renderingHandle = packingWindow.BeginPackingRequiredMessages();

            // Polls the packing handle every 16 ms on the dispatcher. The handle travels in the
            // timer's Tag, so the tick handler needs no field for it.
            var packingTimer = new DispatcherTimer();
            packingTimer.Interval = TimeSpan.FromMilliseconds(16);
            packingTimer.Tag = renderingHandle;
            packingTimer.Tick += packMessages_Tick;
            packingTimer.Start();
        }

        /// <summary>
        /// Keeps ticking until the handle reports IsFinished, then stops itself, closes the packing
        /// window and calls StartUpdate.
        /// </summary>
        void packMessages_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            RenderingMessageHandle handle = timer.Tag as RenderingMessageHandle;
            if (handle.IsFinished)
            {
                timer.Stop();
                packingWindow.Close();

                StartUpdate();
            }
        }

        /// <summary>
        /// Runs a time-only update with the same progress plumbing as StartUpdate. TotalTasks is
        /// set from TotalStages before the first tick.
        /// </summary>
        private void updateTimeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                //get a instance to send message
                SignUpdateManager update = new SignUpdateManager(sWorkingDirectory, scSign);

                //show the update window
                UpdateWindow = new UpdateWindow();
                UpdateWindow.TotalTasks = update.TotalStages;

                UpdateWindow.BeginWorkingAnimation();
                UpdateWindow.Show();
                UpdateWindow.Canceled += UpdateWindow_Canceled;
                UpdateWindow.RetryUpdate += UpdateWindow_RetryUpdate;

                //run the background thread to send

                DispatcherTimer t = new DispatcherTimer();
                // The timer's Tag holds the manager and the window's Tag holds the timer. This
                // chain lets the Cancel and Retry handlers reach the manager from the window
                // alone.
                t.Tag = update;
                t.Interval = TimeSpan.FromMilliseconds(25);
                t.Tick += updateSignTimer_Tick;
                UpdateWindow.Tag = t;

                // Resets the speed samples so rates from an earlier update do not mix into this
                // one.
                lastUpdate = 0;
                difs.Clear();
                times.Clear();
                // The timer starts before the update call, so the first ticks can already show its
                // early stages.
                t.Start();

                update.UpdateTime();
            }
            catch (Exception ee)
            {
                ee.ToString();
            }
         
        }

        /// <summary>
        /// Saves the schedule first, so the manager reads the current schedule from the working
        /// directory before anything is sent.
        /// </summary>
        private void StartUpdate()
        {
            //try sending the items to the sign
            try
            {
                //save the schedule in case it was changed
                RefreshSchedule();
                sbTimeline.SaveSchedule(sWorkingDirectory);

                //get a instance to send message
                SignUpdateManager update = new SignUpdateManager(sWorkingDirectory, scSign);

                //show the update window
                UpdateWindow = new UpdateWindow();

                // Shown before the timer starts, because updateSignTimer_Tick writes straight into
                // this window.
                UpdateWindow.BeginWorkingAnimation();
                UpdateWindow.Show();
                UpdateWindow.Canceled += UpdateWindow_Canceled;
                UpdateWindow.RetryUpdate += UpdateWindow_RetryUpdate;

                //run the background thread to send
               
                DispatcherTimer t = new DispatcherTimer();
                t.Tag = update;
                t.Interval = TimeSpan.FromMilliseconds(25);
                t.Tick += updateSignTimer_Tick;
                UpdateWindow.Tag = t;

                lastUpdate = 0;
                difs.Clear();
                times.Clear();
                t.Start();

                // The manager's progress fields are read on each 25 ms tick of the timer above.
                update.StartUpdate();
            }
            catch (Exception ee)
            {
                ee.ToString();
            }
        }
        
        /// <summary>
        /// Only sets the manager's Cancel flag. The tick handler closes the window once the manager
        /// reports stage -1.
        /// </summary>
        void UpdateWindow_Canceled(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateWindow w = (sender as UpdateWindow);
            DispatcherTimer t = w.Tag as DispatcherTimer;
            SignUpdateManager man = t.Tag as SignUpdateManager;
            man.Cancel = true;
        }

        /// <summary>
        /// Swaps a fresh SignUpdateManager into the existing timer, clears the speed samples and
        /// restarts the timer. Retry always runs StartUpdate, whichever action first opened the
        /// window.
        /// </summary>
        void UpdateWindow_RetryUpdate(object sender, System.Windows.RoutedEventArgs e)
        {
            lastUpdate = 0;
            difs.Clear();
            times.Clear();
 
            UpdateWindow w = (sender as UpdateWindow);
            DispatcherTimer t = w.Tag as DispatcherTimer;
            t.Tag = new SignUpdateManager(sWorkingDirectory, scSign);
            t.Start();
            (t.Tag as SignUpdateManager).StartUpdate();
        }

        /// <summary>
        /// Runs every 25 ms. It copies the stage text, byte counts, progress percentage and queued
        /// console lines into UpdateWindow, and once the stage is -1 it ends the run with a
        /// cancelled, failed or finished state.
        /// </summary>
        private void updateSignTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer t = sender as DispatcherTimer;
            SignUpdateManager updater = t.Tag as SignUpdateManager;

            UpdateWindow.CurrentActionDescription = "";
            
            UpdateWindow.CurrentAction = updater.StageDescription;

            long total = updater.SentBytes;
            // Byte counts and speed are shown only after the manager knows a total. Before that,
            // both counts read 0.
            if (updater.TotalBytesToSend > 0)
            {
                if (lastUpdate != 0)
                {
                    DateTime currentTime = DateTime.Now;
                    // Bytes sent since the previous tick. The sample and its time are appended
                    // together, so both lists stay in time order.
                    long dif = total - lastUpdate;
                    difs.Add(dif);
                    times.Add(currentTime);

                    // For each sample older than five seconds, one entry is dropped from the front
                    // of difs, which holds the oldest. The while loop below then trims times to
                    // the same length, so the two lists stay paired.
                    foreach (DateTime oldTime in times)
                    {
                        if ((currentTime - oldTime) > TimeSpan.FromSeconds(5))
                        {
                            difs.RemoveAt(0);
                        }
                    }
                    while (difs.Count != times.Count)
                    {
                        times.RemoveAt(0);                        
                    }
                    long total2 = 0;
                    foreach (long count in difs)
                    {
                        total2 += count;
                    }
                    
                    // Average bytes per tick times 40 gives bytes per second, since a 25 ms tick
                    // runs 40 times a second. Example: 200 samples totalling 1,024,000 bytes
                    // average 5,120 per tick, which is 204,800 B/s and shows as Upload 200.
                    double speed = ((double)total2/(double)difs.Count) * 40;

                    UpdateWindow.Download = null;
                    UpdateWindow.Upload = (int?)Math.Round(speed / 1024);
                }

                // Recorded for the next tick's difference.
                lastUpdate = total;
                UpdateWindow.CurrentBytes = total;
                UpdateWindow.TotalBytes = updater.TotalBytesToSend;
            }
            else
            {
                UpdateWindow.CurrentBytes = 0;
                UpdateWindow.TotalBytes = 0;
            }

            UpdateWindow.Progress = updater.ProgressBarPercent;

            // Drains the queue, so each console line is appended only once.
            while (updater.ConsoleMessages.Count > 0)
            {
                string line = updater.ConsoleMessages.Dequeue();
                UpdateWindow.Console += "\n" + line;
            }
            // Stage -1 means the manager has stopped. The timer stops and the task counter is
            // filled. A cancel takes priority over errors, and errors take priority over success.
            if (updater.Stage == -1)
            {
                t.Stop();
                UpdateWindow.CurrentTask = UpdateWindow.TotalTasks;
                UpdateWindow.EndWorkingAnimation();

                if (updater.Cancel == true)
                {
                    UpdateWindow.CancelOrSafeClose();
                }
                else if (updater.ErrorsDuringUpdate == true)
                {
                    UpdateWindow.Failed();
                    UpdateWindow.Status = "Finished with errors";
                }
                else
                {
                    UpdateWindow.Finished();
                    UpdateWindow.Status = "Finished";
                }
            }
            else
            {
                // While running, the stage count is copied on every tick, so a manager that
                // changes TotalStages midway is followed.
                UpdateWindow.TotalTasks = updater.TotalStages;
                UpdateWindow.CurrentTask = updater.Stage;
                UpdateWindow.Status = "Working...";
            }


        }
        #endregion

        #region MessageList events and message creation
        /// <summary>
        /// Handles the SelectedIndexChanged event of the lbMessages control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void lbMessages_SelectedIndexChanged(object sender, EventArgs e)
        {
            //update the UI so editing is enabled only if there is a valid selected index
            try
            {
                // Preview is enabled only when no preview window is open. A selection also loads
                // the named message into the message timeline and redraws it.
                if (lbMessages.SelectedIndex > -1)
                {
                    btnEdit.Enabled = true;
                    btnDelete.Enabled = true;
                    if (previewWindow == null)
                        btnPreview.Enabled = true;

                    ssTimeline.UpdateMessage((string) lbMessages.Items[lbMessages.SelectedIndex]);
                    ssTimeline.DrawWindow(pMultiUse.Width, pMultiUse.Height);
                }
                else
                {
                    btnDelete.Enabled = false;
                    btnEdit.Enabled = false;
                    btnPreview.Enabled = false;
                }
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        ///     Handles the Click event of the btnEdit control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            EditMessage();
        }

        /// <summary>
        /// Picks the editor by file extension. .amf opens the MessageEditor and .amfx opens the WPF
        /// MainWindow. Any other extension does nothing.
        /// </summary>
        private void EditMessage()
        {
            try
            {
                //check to make sure that there is a selected index
                if (lbMessages.SelectedIndex >= 0)
                {
                    //show the message editor and load the selected file

                    string sSelectedItem = lbMessages.SelectedItem.ToString();
                    string sSelectedExt = Path.GetExtension(sSelectedItem);
                    if (sSelectedExt == ".amf")
                    {
                        MessageEditor me;
                        me = new MessageEditor(scSign, sWorkingDirectory, this);
                        // Uses the full path in sMessages at the list index. This holds because
                        // RefreshMessageList lists every .amf name, in sMessages order, before any
                        // .amfx name.
                        me.LoadMessage(sMessages[lbMessages.SelectedIndex], true);
                        me.Show();
                    }
                    else if (sSelectedExt == ".amfx")
                    {
                        // The WPF editor gets the sign's size, the working directory, the IsVP
                        // flag, the application version, the negation of IsColor and the sign's
                        // favourite font families.
                        Size scSignSize = new Size(scSign.GetWith(), scSign.GetHeight());
                        MessageEditor_WPF.MainWindow window;
                        window = new MessageEditor_WPF.MainWindow(
                            scSignSize.Width, 
                            scSignSize.Height, 
                            sWorkingDirectory,
                            scSign.IsVP(),
                            Form1.APPLICATION_VERSION,
                            !scSign.IsColor(),
                            scSign.FavoriteFontFamilies);

                        // Tracked so FormClosing can close it.
                        AddNewMessageEditorWindow(window);

                        window.EnableMediaContent = Form1.ENABLE_MEDIA_CONTENT_FOLDER;
                        window.MediaContentFolderPath = Form1.MEDIA_CONTENT_FOLDER;
                        window.IsPixelPerfectShaderEnabled = scSign.PixelPerfect;
                        window.IsAutoZoomEnabled = scSign.AutoZoom;
                        window.DefaultSlideHoldTime = scSign.HoldTime;
                        window.SignPixelPitch = scSign.PixelPitch;

                        window.LastPathToFile = scSign.LastFilePath;
                        window.LastPathToImage = scSign.LastImagePath;
                        window.LastPathToVideo = scSign.LastVideoPath;

                        // A WPF window opened modelessly from a Windows Forms application does not
                        // get normal keyboard input without this interop call. The same method is
                        // also handed to the window as a delegate.
                        ElementHost.EnableModelessKeyboardInterop(window);

                        window.EnableModelessKeyboardInterop = new EnableModelessKeyboardInteropDelegate(ElementHost.EnableModelessKeyboardInterop);
                        // The feedback popup shows only while shownfeedback is false, and the flag
                        // is set true at once, so it appears in one editor only.
                        window.ShowFeedbackPopup = !scSign.MyApplicationConfig.shownfeedback;
                        scSign.MyApplicationConfig.shownfeedback = true;
                        window.Closed += messageEditor_MainWindow_Closed;
                        // The full path of the .amfx file is kept in Tag for timer_Tick to load.
                        window.Tag = sWorkingDirectory + "\\messages\\" + sSelectedItem; 
                        
                        window.Show();

                        // The file is loaded from a 30 ms dispatcher tick after Show, so the
                        // window and its "Loading" overlay are on screen before the load starts.
                        // Setting IsEnabled starts the timer.
                        var timer = new DispatcherTimer();
                        timer.Interval = TimeSpan.FromMilliseconds(30);
                        timer.IsEnabled = true;
                        timer.Tag = window;
                        timer.Tick += timer_Tick;

                        window.ShowLoadingOverlay("Loading");
                    }
                }
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        /// Loads the .amfx file whose path EditMessage stored in the window's Tag. It reapplies the
        /// sign settings and appends the window to MessageEditorWindows again. The timer disables
        /// itself only after Load returns, so a Load that throws leaves the timer running.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            MessageEditor_WPF.MainWindow window = timer.Tag as MessageEditor_WPF.MainWindow;

            AddNewMessageEditorWindow(window);

            window.EnableMediaContent = Form1.ENABLE_MEDIA_CONTENT_FOLDER;
            window.MediaContentFolderPath = Form1.MEDIA_CONTENT_FOLDER;
            window.IsPixelPerfectShaderEnabled = scSign.PixelPerfect;
            window.IsAutoZoomEnabled = scSign.AutoZoom;
            window.DefaultSlideHoldTime = scSign.HoldTime;
            window.SignPixelPitch = scSign.PixelPitch;
            window.MySaveManager.Load(window.Tag.ToString());

            timer.IsEnabled = false;
        }

        /// <summary>
        /// Handles the Click event of the btnNew control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void btnNewMessage_Click(object sender, EventArgs e)
        {
            // The designer hides btnNewMessage. buttonNewPlus sits at the same position and opens
            // the WPF editor.
            try
            {
                //show the window up on the top without a settings file
                MessageEditor me = new MessageEditor(scSign, sWorkingDirectory, this);
                me.Show();
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        /// Handles the Click event of the btnDelete control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            //check the list box to see what messages to get rid of
            string sRemoved = null;
            // Both folders are rescanned for .amf files only, so an .amfx selection matches
            // nothing here and sRemoved stays null. If either scan throws, nothing is deleted, but
            // the refresh below still runs.
            try
            {
                sMessages = Directory.GetFiles(sWorkingDirectory + "\\messages", "*.amf");
                var sLiveFiles = Directory.GetFiles(sWorkingDirectory + "\\pack", "*.amf");
                int i = 0;

                //see what message we need to delete
                if (lbMessages.SelectedIndex >= 0)
                {
                    // Matched against each path's part after the last backslash, the same form
                    // shown in the list.
                    var selecteditem = (string) lbMessages.SelectedItem;
                    //iterate though the files to see which one deletes
                    if (sMessages != null)
                        for (; i < sMessages.Length; i++)
                        {
                            if (sMessages[i].Substring(sMessages[i].LastIndexOf("\\") + 1).Equals(selecteditem))
                            {
                                //we found the file so delete it
                                try
                                {
                                    sRemoved = sMessages[i].Substring(sMessages[i].LastIndexOf("\\") + 1);
                                    // sRemoved is set before the call and reset to null if the
                                    // call throws.
                                    FileOperation.Send(sMessages[i]);
                                }
                                catch (Exception E)
                                {
                                    sRemoved = null;
                                }
                            }
                        }

                    //now iterate through to see if there is a live version that needs to be deleted
                    i = 0;
                    // A copy of the same name in the pack folder is deleted too. Its result
                    // overwrites sRemoved, so the pack-folder outcome is the one that reaches
                    // RemoveMessage.
                    if (sLiveFiles != null)
                        for (; i < sLiveFiles.Length; i++)
                        {
                            if (sLiveFiles[i].Substring(sLiveFiles[i].LastIndexOf("\\") + 1).Equals(selecteditem))
                            {
                                //we found the live file so delete it
                                try
                                {
                                    sRemoved = sLiveFiles[i].Substring(sLiveFiles[i].LastIndexOf("\\") + 1);
                                    File.Delete(sLiveFiles[i]);
                                }
                                catch (Exception E)
                                {
                                    sRemoved = null;
                                }
                            }
                        }
                }
            }
            catch (Exception EE)
            {
            }
            //refresh the list
            try
            {
                RefreshMessageList();
                // RemoveMessage returns the indices of threads the removal left empty.
                // CheckEmptyMessages then starts prompting for them.
                iEmptyList = sbTimeline.RemoveMessage(sRemoved);
                CheckEmptyMessages();
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        ///     Checks the empty messages.
        /// </summary>
        private void CheckEmptyMessages()
        {
            // Resets the delete-chain state. iTotal is set only when a list came back, and the
            // first DeleteMenu opens only if the list is non-empty.
            bWait = false;
            bRepeat = false;
            //initialize the selections
            iSelection = 0;
            iItem = 0;

            if (iEmptyList != null)
            {
                iTotal = iEmptyList.Length;
                //check to see if there are any empty threads
                if (iEmptyList.Length != 0)
                {
                    CreateDeleteMenu();
                }
            }
        }

        /// <summary>
        /// While empty threads remain, this shows a DeleteMenu for thread iEmptyList[iSelection],
        /// labelled with the count left, and disables the organizer until a choice comes back.
        /// Example: with iTotal 3, menus open at iSelection 0, 1 and 2, and the fourth call
        /// re-enables the form.
        /// </summary>
        private void CreateDeleteMenu()
        {
            //check to make sure we have list items
            if ((iTotal - iSelection) > 0)
            {
                try
                {
                    dmForm = new DeleteMenu(this, sbTimeline.GetThread(iEmptyList[iSelection]), sWorkingDirectory,
                                            iTotal - iSelection);

                    //add a handler for the dialog exit
                    dmForm.FormClosing += dmForm_FormClosing;
                    dmForm.Show();
                    Enabled = false;
                }
                catch (Exception EE)
                {
                }
                // Advanced even when the menu failed to open, so a thread that fails is skipped
                // rather than retried.
                iSelection++;
            }
            else
            {
                //enable the form because there are no more
                bWait = false;
                bRepeat = false;
                Enabled = true;
            }
        }

        /// <summary>
        ///     Forms the closing.
        /// </summary>
        /// <param name="sender">   The sender.</param>
        /// <param name="e">        The <see cref="FormClosingEventArgs" /> instance containing the event data.</param>
        private void dmForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The choice, thread and repeat flag are read while the DeleteMenu is still closing. A
            // failed read keeps the previous values.
            try
            {
                //now get the options we selected.
                iItem = dmForm.GetSelection();
                stCurrent = dmForm.GetThread();
                bRepeat = dmForm.Repeat();
            }
            catch (Exception EE)
            {
            }

            // Cleared so GetNextEvent takes the repeat or single-choice branch and not the
            // resume-after-edit branch.
            bWait = false;
            GetNextEvent();
        }

        /// <summary>
        ///     Gets the next event.
        /// </summary>
        /// <returns>    </returns>
        private bool GetNextEvent()
        {
            //if we were waiting on an edit, move on to the next menu
            if (bWait == true && bRepeat == false)
            {
                // Resume after an edit in single-choice mode: the editor's OK or Cancel moves
                // straight on to the next menu.
                CreateDeleteMenu();
            }
            else if (bRepeat)
            {
                //do the repeating
                switch (iItem)
                {
                    case 0:
                        break;
                        //delete the thread
                    case 1:
                        // Repeat delete covers the current thread and every later one: i runs from
                        // 0 to iTotal - iSelection, reading index iSelection - 1 + i. Before each
                        // removal, entries above the removed index drop by one. Example: [2, 5]
                        // removes thread 2, turns 5 into 4, then removes 4.
                        for (int i = 0; i < (iTotal - iSelection) + 1; i++)
                        {
                            //repeated selection
                            try
                            {
                                for (int j = 0; j < iEmptyList.Length; j++)
                                {
                                    if (iEmptyList[j] > iEmptyList[iSelection - 1 + i])
                                    {
                                        iEmptyList[j]--;
                                    }
                                }
                            }
                            catch (Exception EE)
                            {
                            }
                            try
                            {
                                sbTimeline.RemoveThreadAt(iEmptyList[iSelection - 1 + i]);
                            }
                            catch (Exception EE)
                            {
                            }
                        }

                        // The chain ends here without another menu. The tree is rebuilt, the
                        // timeline redrawn and the form re-enabled.
                        RefreshSchedule(); //refresh the list
                        try
                        {
                            sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                                //used to update the list
                        }
                        catch (Exception EE)
                        {
                        }
                        Enabled = true; //reenable the form
                        bWait = false;
                        break;
                    // Ends a repeated chain at once and re-enables the form.
                    case 2:
                        bWait = false;
                        bRepeat = false;
                        Enabled = true;
                        break;
                        //Edit selected
                    case 3:
                        //make sure that there are more threads
                        if ((iTotal - iSelection) < 0)
                        {
                            //we must be done here, cancel it all
                            bWait = false;
                            bRepeat = false;
                            Enabled = true;
                        }
                        else
                        {
                            // Repeat edit opens the next empty thread each time an editor's OK or
                            // Cancel calls back here. Example: with iTotal 2 and iSelection 1, the
                            // editors open for entries 0 and then 1. The third call sees 2 - 3 < 0
                            // and ends the chain.
                            bWait = true;
                            //show next menu
                            try
                            {
                                stCurrent = sbTimeline.GetThread(iEmptyList[iSelection - 1]);
                            }
                            catch (Exception EE)
                            {
                            }
                            iSelection++;
                            try
                            {
                                // OK saves through ScheduleOKClick and Cancel goes through
                                // btnCancel_Click. Both call back here only while bWait is true.
                                var esf = new EditThreadV2(sWorkingDirectory, stCurrent, scSigns, scSign, fTrack);
                                esf.btnScheduleOK.Click += ScheduleOKClick;
                                esf.btnCancel.Click += btnCancel_Click;
                                esf.Show();
                            }
                            catch (Exception EE)
                            {
                            }
                        }
                        break;
                }
            }
            else
            {
                //do it naturally
                switch (iItem)
                {
                    case 0:
                        break;
                        //delete the thread
                    case 1:
                        try
                        {
                            // Single-choice delete removes the chosen thread by its thread ID,
                            // after lowering every entry in iEmptyList above that ID by one.
                            for (int j = 0; j < iEmptyList.Length; j++)
                            {
                                if (iEmptyList[j] > stCurrent.GetThreadID())
                                {
                                    iEmptyList[j]--;
                                }
                            }
                        }
                        catch (Exception EE)
                        {
                        }
                        try
                        {
                            sbTimeline.RemoveThreadAt(stCurrent.GetThreadID());
                        }
                        catch (Exception EE)
                        {
                        }

                        RefreshSchedule(); //refresh the list
                        try
                        {
                            sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                                //used to update the list
                        }
                        catch (Exception EE)
                        {
                        }
                        bWait = false;
                        break;
                    // Skips this thread. The save and next-menu steps below still run.
                    case 2:
                        bWait = false;
                        break;
                        //Edit selected
                    case 3:
                        // Opens the editor and waits. The chain resumes through the
                        // resume-after-edit branch when the editor's OK or Cancel fires.
                        bWait = true;
                        //show next menu
                        try
                        {
                            var esf = new EditThreadV2(sWorkingDirectory, stCurrent, scSigns, scSign, fTrack);
                            esf.btnScheduleOK.Click += ScheduleOKClick;
                            esf.btnCancel.Click += btnCancel_Click;
                            esf.Show();
                        }
                        catch (Exception EE)
                        {
                        }
                        break;
                }

                //resave the schedule
                try
                {
                    // Single-choice mode saves after every step, whatever was chosen.
                    sbTimeline.SaveSchedule(sWorkingDirectory);
                }
                catch (Exception EE)
                {
                }
                // The next menu opens only when no editor is pending.
                if (bWait == false)
                {
                    CreateDeleteMenu();
                }
            }
            return true;
        }

        /// <summary>
        ///     Buttons the cancel_ click.
        /// </summary>
        /// <param name="sender">   The sender.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only an editor opened by the delete chain sets bWait, so Cancel elsewhere does
            // nothing here.
            if (bWait)
            {
                GetNextEvent();
            }
        }

        #endregion

        #endregion

        #region Schedule List Events

        /// <summary>
        ///     Handles the SelectedIndexChanged event of the lbSchedule control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void lbSchedule_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any open info box is disabled first. A selection in the hidden list then enables
                // Edit and Delete and moves the calendar to the thread's start day.
                sbTimeline.EnableInfoBox(-1, -1);
            }
            catch (Exception Ce)
            {
            }
            //make sure that the user selected an item in the list
            int i = lbSchedule.SelectedIndex;
            if (i >= 0)
            {
                btnDeleteSchedule.Enabled = true;
                btnEditSchedule.Enabled = true;
                var s = (string) lbSchedule.Items[i];
                //get the start date
                try
                {
                    // Example: a start of 14:30 loses 14 hours and 30 minutes and becomes 00:00
                    // that day. Seconds, if any, are kept.
                    DateTime dt = sbTimeline.GetThreadStartTime(s);
                    dt = dt.AddHours(-dt.Hour);
                    dt = dt.AddMinutes(-dt.Minute);
                    mcDates.SetDate(dt);
                }
                catch (Exception EE)
                {
                }
            }
            else
            {
                btnDeleteSchedule.Enabled = false;
                btnEditSchedule.Enabled = false;
            }
        }

        /// <summary>
        ///     Handles the DoubleClick event of the lbSchedule control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void lbSchedule_DoubleClick(object sender, EventArgs e)
        {
            //make sure that we have an item selected
            if (lbSchedule.SelectedIndex >= 0)
            {
                //get the arq schedule stuff
                try
                {
                    // Opens the editor for the thread at the same index as the list entry.
                    ScheduleThread PST = sbTimeline.GetThread(lbSchedule.SelectedIndex);
                    //show the stuff all right
                    var esf = new EditThreadV2(sWorkingDirectory, PST, scSigns, scSign, fTrack);
                    esf.btnScheduleOK.Click += ScheduleOKClick;
                    esf.Show();
                }
                catch (Exception EE)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the Click event of the btnNewSchedule control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnNewSchedule_Click(object sender, EventArgs e)
        {
            //show the new task window
            try
            {
                // This EditThreadV2 constructor creates a new thread. It receives the sign's
                // bWideTaskView flag and uses a different argument order from the edit
                // constructor.
                var esf = new EditThreadV2(sWorkingDirectory, scSign.bWideTaskView, fTrack, scSign, scSigns);
                esf.btnScheduleOK.Click += ScheduleOKClick;
                esf.Show();
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        ///     Handles the Click event of the btnEditSchedule control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnEditSchedule_Click(object sender, EventArgs e)
        {
            //see which tasks the user wants to edit
            string sTaskName = "";
            // Any node in the tree can be selected. The loop climbs to the top-level node, whose
            // text is the thread name.
            TreeNode seletedNode = tvSchedule.SelectedNode;
            if (seletedNode == null)
            {
                return;
            }

            int iSelectedIndex = -1;
            bool bFoundMyParent = false;
            while (bFoundMyParent == false)
            {
                // If treeNode has no parent, we've found our parent.
                if (seletedNode.Parent == null)
                {
                    bFoundMyParent = true;
                    
                }
                else
                {
                    seletedNode = seletedNode.Parent;
                }
            }

            sTaskName = seletedNode.Text;
            
            int i = 0;
            //loop out to connect it to a time status
            string[] temp = null;
            try
            {
                temp = sbTimeline.GetThreadNames();
            }
            catch (Exception EE)
            {
            }
            // The first thread whose name equals the node text is chosen, so duplicate names
            // always resolve to the first one.
            for (bool bFound = false; temp != null && (bFound == false && i < temp.Length); i++)
            {
                if (temp[i].Equals(sTaskName))
                {
                    iSelectedIndex = i;
                    bFound = true;
                }
            }

            //got the correct threads, now display it
            if (iSelectedIndex >= 0)
            {
                try
                {
                    // Opens the thread found by name. Its OK button saves through ScheduleOKClick.
                    ScheduleThread PST = sbTimeline.GetThread(iSelectedIndex);
                    var esf = new EditThreadV2(sWorkingDirectory, PST, scSigns, scSign, fTrack);
                    esf.btnScheduleOK.Click += ScheduleOKClick;
                    esf.Show();
                }
                catch (Exception EE)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the Click event of the btnDeleteSchedule control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnDeleteSchedule_Click(object sender, EventArgs e)
        {
            //see which tasks the user wants to edit
            string sTaskName = "";
            int iSelectedIndex = -1;
            try
            {

                // Uses the same climb-and-match lookup as btnEditSchedule_Click, but inside a try.
                // With no selected node, the climb throws and the index stays -1, so nothing is
                // deleted.
                TreeNode seletedNode = tvSchedule.SelectedNode;
                bool bFoundMyParent = false;
                while (bFoundMyParent == false)
                {
                    // If treeNode has no parent, we've found our parent.
                    if (seletedNode.Parent == null)
                    {
                        bFoundMyParent = true;

                    }
                    else
                    {
                        seletedNode = seletedNode.Parent;
                    }
                }
                sTaskName = seletedNode.Text;
                
                int i = 0;
                //loop out to connect it to a time status
                string[] tempd = sbTimeline.GetThreadNames();
                for (bool bFound = false; tempd != null && (bFound == false && i < tempd.Length); i++)
                {
                    if (tempd[i].Equals(sTaskName))
                    {
                        iSelectedIndex = i;
                        bFound = true;
                    }
                }
                
            }
            catch (Exception EE)
            {
            }
            //got the correct threads, now delete it
            if (iSelectedIndex >= 0)
            {
                try
                {
                    // Removes the thread and the top-level tree node at the same index. The
                    // redraw, rebuild and save below run even when nothing was removed.
                    sbTimeline.RemoveThreadAt(iSelectedIndex);
                    tvSchedule.Nodes.RemoveAt(iSelectedIndex);
                }
                catch (Exception EE)
                {
                }
            }

            try
            {
                sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
            }
            catch (Exception EE)
            {
            }
            RefreshSchedule();
            try
            {
                sbTimeline.SaveSchedule(sWorkingDirectory);
                sbTimeline.EnableInfoBox(-1, -1);
            }
            catch (Exception EE)
            {
            }
        }

        /// <summary>
        ///     Handles the AfterSelect event of the tvSchedule control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="TreeViewEventArgs" /> instance containing the event data.</param>
        private void tvSchedule_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Uses the same node-to-thread lookup as the edit and delete buttons. A match
                // enables Edit and Delete and moves the calendar to the thread's start day.
                sbTimeline.EnableInfoBox(-1, -1);

                int iSelectedIndex = -1;
                string sTaskName = "";

                //walk up to the task node
                TreeNode seletedNode = tvSchedule.SelectedNode;
                bool bFoundMyParent = false;
                while (bFoundMyParent == false)
                {
                    if (seletedNode.Parent == null)
                    {
                        bFoundMyParent = true;
                    }
                    else
                    {
                        seletedNode = seletedNode.Parent;
                    }
                }
                sTaskName = seletedNode.Text;

                //find the thread with this name
                int i = 0;
                string[] threadNames = sbTimeline.GetThreadNames();
                for (bool bFound = false; threadNames != null && (bFound == false && i < threadNames.Length); i++)
                {
                    if (threadNames[i].Equals(sTaskName))
                    {
                        iSelectedIndex = i;
                        bFound = true;
                    }
                }

                if (iSelectedIndex >= 0)
                {
                    btnDeleteSchedule.Enabled = true;
                    btnEditSchedule.Enabled = true;

                    //jump the calendar to the start date of the task
                    var sThreadName = (string) lbSchedule.Items[iSelectedIndex];
                    // The thread name is read back from lbSchedule at the found index, which
                    // relies on lbSchedule and sbTimeline's names being in the same order.
                    DateTime dtStart = sbTimeline.GetThreadStartTime(sThreadName);
                    dtStart = dtStart.AddHours(-dtStart.Hour);
                    dtStart = dtStart.AddMinutes(-dtStart.Minute);
                    mcDates.SetDate(dtStart);
                }
                else
                {
                    btnDeleteSchedule.Enabled = false;
                    btnEditSchedule.Enabled = false;
                }
            }
            catch (Exception EE)
            {
            }
        }

        #endregion

        #region Other Schedule Events

        /// <summary>
        /// The calendar is disabled outside schedule mode, so those date changes are ignored here.
        /// </summary>
        private void mcDates_DateChanged(object sender, DateRangeEventArgs e)
        {
            try
            {
                // Fix issue where the event is catched when the schedule tab is not selected.
                if (mcDates.Enabled == true)
                {

                    // Defaults to accepting the new date. This is what happens in week view when
                    // the week has not changed.
                    bChange = true;
                    sbTimeline.EnableInfoBox(-1, -1);
                    if (rb1Week.Checked)
                    {
                        //get the first day of the week
                        DateTime dtTest = mcDates.SelectionStart.Date;
                        DayOfWeek eDay = (dtTest).DayOfWeek;

                        // Steps back day by day until DayOfWeek is 0, which is Sunday, so both the
                        // new and the old dates are compared by the Sunday that starts their week.
                        // Example: old Wednesday the 10th and new Friday the 12th both roll back
                        // to Sunday the 7th, so ChangeDate is not called.
                        while (eDay != 0) //(Sunday) Start day
                        {
                            dtTest = dtTest.AddDays(-1);
                            eDay = dtTest.DayOfWeek;
                        }

                        DateTime dtCompare = dtOldDate.Date;
                        eDay = (dtCompare).DayOfWeek;
                        while (eDay != 0) // (Sunday) Start day
                        {
                            dtCompare = dtCompare.AddDays(-1);
                            eDay = dtCompare.DayOfWeek;
                        }

                        //only change when the week changed
                        if (dtTest != dtCompare)
                        {
                            bChange = sbTimeline.ChangeDate("Week", pMultiUse.Width, pMultiUse.Height,
                                                            mcDates.SelectionStart, dtOldDate);
                        }
                    }
                        //if its the day view, compare all the days
                    else if (rb1Day.Checked)
                    {
                        // Day view asks sbTimeline on every date change.
                        bChange = sbTimeline.ChangeDate("Day", pMultiUse.Width, pMultiUse.Height,
                                                        mcDates.SelectionStart, dtOldDate);
                    }


                    //going up or down, we should always change
                    if (bChange)
                    {
                        // Accepted, so this becomes the date later changes are compared against.
                        dtOldDate = mcDates.SelectionStart.Date;
                    }
                    else
                    {
                        //restore back to original 
                        mcDates.SetDate(dtOldDate.Date);
                    }

                    //set the mouse
                    sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                    // Moves focus onto the drawing panel after a calendar change.
                    pMultiUse.Select();
                }
            }
            catch (Exception Ce)
            {
            }
        }


        /// <summary>
        ///     Handles the CheckedChanged event of the rb1Week control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void rb1Week_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both radio buttons, and only the one now checked acts. The
            // timeline redraws only in schedule mode.
            if (rb1Week.Checked)
            {
                try
                {
                    //update to 1 week

                    sbTimeline.UpdateRenderMode("Week", mcDates.SelectionStart);

                    if (bScheduleMenuState)
                    {
                        sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                    }
                }
                catch (Exception Ce)
                {
                }
            }
        }

        /// <summary>
        ///     Handles the CheckedChanged event of the rb1Day control.
        /// </summary>
        /// <param name="sender">   The source of the event.</param>
        /// <param name="e">        The <see cref="EventArgs" /> instance containing the event data.</param>
        private void rb1Day_CheckedChanged(object sender, EventArgs e)
        {
            if (rb1Day.Checked)
            {
                //update to 1 day mode.
                try
                {
                    sbTimeline.UpdateRenderMode("Day", mcDates.SelectionStart);

                    if (bScheduleMenuState)
                    {
                        sbTimeline.MouseMove(pMultiUse.Width, pMultiUse.Height, mcDates.SelectionStart, -1, -1);
                    }
                }
                catch (Exception Ce)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Disabled at once so a second click cannot start another pack. The selected message is
        /// packed alone before the preview opens.
        /// </summary>
        private void btnPreview_Click(object sender, EventArgs e)
        {
            btnPreview.Enabled = false;
            //check for a vaild selected message
            if (lbMessages.SelectedIndex >= 0)
            {
                var selectedFile = (string)lbMessages.Items[lbMessages.SelectedIndex];

                var packer = new PackingWindow(sWorkingDirectory, scSign);
                // Carries the file name to btnPreview_Click_Callback.
                packer.Tag = selectedFile;
                packer.BeginPackSingleMessage(selectedFile, btnPreview_Click_Callback);

            }
        }

        /// <summary>
        /// Called when single-message packing ends. It closes the packer and opens the Preview
        /// unless the organizer was disposed in the meantime.
        /// </summary>
        void btnPreview_Click_Callback(object sender, EventArgs e)
        {
            PackingWindow packer = sender as PackingWindow;
            packer.Close();

            if (this.IsDisposed == false)
            {
                string sFile = packer.Tag as string;
                
                previewWindow = new Preview(sWorkingDirectory, scSign, sFile);

                // Owned by the organizer, so it stays in front of it.
                previewWindow.Owner = this;
                previewWindow.Show();

                // Clearing previewWindow on close lets a later selection enable Preview again.
                previewWindow.FormClosed += previewWindow_FormClosed;
            }
        }

        void previewWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            previewWindow = null;
            GC.Collect();//clean up some memory
        }

        /// <summary>
        /// Switch signs: the form hides, the beacon stops and fTrack switches. bDisableCloseApp is
        /// set before Close so FormClosed leaves fTrack open. FormClosing then shuts the beacon
        /// down again and nulls it.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Visible = false;
            if (Beacon != null)
            {
                try
                {
                    Beacon.Shutdown();
                }
                catch (Exception Ce)
                {
                }
            }
            try
            {
                fTrack.SwitchSigns();
            }
            catch (Exception Ee)
            {
            }
            Visible = false;
            bDisableCloseApp = true;
            Close();
        }

        #region Messages Menu

        private void packMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        #endregion

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageEditor_WPF.Dialogs.About ab1 = new MessageEditor_WPF.Dialogs.About();
            ab1.Show();
        }


        #region Sign Heartbeat
        /// <summary>
        /// The sign is shown as online only when the beacon knows exactly one device and its
        /// address equals the sign's IP. The beacon is then rebuilt and pinged again, so each tick
        /// judges the replies to the previous tick's ping. If the IP cannot be parsed, the label
        /// keeps its old text.
        /// </summary>
        private void tSignPing_Tick(object sender, EventArgs e)
        {
            try
            {
                IPAddress ip = IPAddress.Parse(scSign.GetIP());
                Color signStatus = Color.Red;

                if (Beacon != null)
                {
                    BeaconDevice[] devices = Beacon.KnownDevices;

                    if (devices != null && devices.Length == 1 && devices[0].address.Equals(ip))
                    {
                        signStatus = Color.Green;
                    }
                    Beacon.ClearDevicesList();
                    Beacon.Shutdown();
                    Beacon = null;
                    Beacon = new UDPBeacon(IPAddress.Any, false);
                    Beacon.PingForLocalDevice(ip);
                }

                // lStatus sits in statusStrip1, which InitializeComponent hides.
                lStatus.ForeColor = signStatus;
                if (signStatus.Equals(Color.Green))
                {
                    lStatus.Text = "Online";
                }
                else
                {
                    lStatus.Text = "Could not connect";
                }
            }
            catch (Exception E)
            {
            }
        }
        #endregion

        /// <summary>
        /// Items.Clear in the refresh also drops any selection each time the form is activated.
        /// </summary>
        private void MessageOrganizerV3_Activated(object sender, EventArgs e)
        {
            // If a editor window was created, changes might have been made to messages, or new message files
            // might have been created. So we refresh the message list on activation.
            RefreshMessageList();
            
        }

        private void lbMessages_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            EditMessage();
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // The live feed window opens first and then starts fetching.
            LiveFeed view = new LiveFeed(sWorkingDirectory, scSign, this);
            view.Show();
            view.GetLiveFeed();
        }

        private void updateSignFirmwareToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A firmware update needs three files in the home directory. If any is missing, the
        /// updater created first is disposed and an error is shown.
        /// </summary>
        private void DoSignFirmwareUpdate()
        {
            var signUpdater = new ServerUpdate(sWorkingDirectory, scSign, sbTimeline);
            string[] sFiles = null;
            bool bError = false;

            sFiles = new string[3];
            sFiles[0] = sHomeDirectory + "\\update.blob";
            sFiles[1] = sHomeDirectory + "\\remoteupdate.exe";
            sFiles[2] = sHomeDirectory + "\\update.cff";
            
            for (int i = 0; i < sFiles.Length; i++)
            {
                if (File.Exists(sFiles[i]) == false)
                {
                    bError = true;
                }
            }

            if (bError == false && sFiles != null)
            {
                signUpdater.SetToUpdateFirmware(sFiles);
                signUpdater.Show();
            }
            else
            {
                signUpdater.Dispose();
                new ErrorWarning(this, "Update files not found");
            }
        }

        private void updateSignFirmwareToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            DoSignFirmwareUpdate();
        }

        /// <summary>
        /// Goes through FormClosing and FormClosed, so the whole application closes too.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens an empty WPF editor with the same sign settings as the .amfx branch of
        /// EditMessage. There is no Tag path and no load timer, since there is no file to load.
        /// </summary>
        private void buttonNewPlus_Click(object sender, EventArgs e)
        {
            Size scSignSize = new Size(scSign.GetWith(), scSign.GetHeight());
            MessageEditor_WPF.MainWindow window;

            window = new MessageEditor_WPF.MainWindow(
                            scSignSize.Width,
                            scSignSize.Height,
                            sWorkingDirectory,
                            scSign.IsVP(),
                            Form1.APPLICATION_VERSION,
                            !scSign.IsColor(),
                            scSign.FavoriteFontFamilies);

            AddNewMessageEditorWindow(window);

            window.EnableMediaContent = Form1.ENABLE_MEDIA_CONTENT_FOLDER;
            window.MediaContentFolderPath = Form1.MEDIA_CONTENT_FOLDER;
            window.IsPixelPerfectShaderEnabled = scSign.PixelPerfect;
            window.IsAutoZoomEnabled = scSign.AutoZoom;
            window.DefaultSlideHoldTime = scSign.HoldTime;
            window.SignPixelPitch = scSign.PixelPitch;
            
            window.LastPathToFile = scSign.LastFilePath;
            window.LastPathToImage = scSign.LastImagePath;
            window.LastPathToVideo = scSign.LastVideoPath;
            
            window.ShowFeedbackPopup = !scSign.MyApplicationConfig.shownfeedback;
            scSign.MyApplicationConfig.shownfeedback = true;

            window.EnableModelessKeyboardInterop = new EnableModelessKeyboardInteropDelegate(ElementHost.EnableModelessKeyboardInterop);
            window.Closed += messageEditor_MainWindow_Closed;
            ElementHost.EnableModelessKeyboardInterop(window);
            window.Show();
        }

        /// <summary>
        /// Copies the editor's last-used paths back into scSign, where SaveConfig stores them, and
        /// rescans so new or renamed message files appear.
        /// </summary>
        void messageEditor_MainWindow_Closed(object sender, EventArgs e)
        {
            var window = sender as MainWindow;

            //coppy any changes
            scSign.LastFilePath = window.LastPathToFile;
            scSign.LastImagePath = window.LastPathToImage;
            scSign.LastVideoPath = window.LastPathToVideo;

            // refresh the list of messages
            RefreshMessageList();
        }

        /// <summary>
        /// Wired to the Help &gt; Feedback menu item. It passes MainWindow.URL_REPORT_FEEDBACK to
        /// Process.Start.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(MainWindow.URL_REPORT_FEEDBACK);
        }

        /// <summary>
        /// Connects over TCP and sends RELOAD. Success means a reply is ready when DataAvailable
        /// returns 2 and that reply reads "RELOADING". A port that will not convert sets bError and
        /// skips the connection.
        /// </summary>
        private void restartSignToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sMessage = "";
            bool bError = false;
            TCPComV2 comSocket = null;
            int iPort = -1;

            //try to parse the port
            try
            {
                iPort = Convert.ToInt32(scSign.GetPort());
            }
            catch (Exception E)
            {
                bError = true;
            }

            if (bError == false)
            {
                string sIP = scSign.GetIP();
                //connect to the sign
                comSocket = new TCPComV2(false, iPort, sIP, sWorkingDirectory);

                // If no valid connection exists after the timed wait, the socket is shut down and
                // no command is sent.
                comSocket.WaitForConnectionWithTimeout();

                if (comSocket.ConnectionValid() == false)
                {
                    sMessage += "Error connecting...shutting down\r\n";
                    bError = true;
                    comSocket.Shutdown();
                }
                else
                {
                    sMessage += "Connected\r\n";
                }
            }

            if (comSocket != null && comSocket.ConnectionValid() == true)
            {
                sMessage += "Sending Reload command\r\n";
                comSocket.Send("RELOAD");
                comSocket.WaitForData();
                if (comSocket.DataAvailable() == 2)
                {
                    string a = comSocket.GetMessage();
                    if (a.Equals("RELOADING"))
                    {
                        lock (sMessage)
                        {
                            sMessage += "messages reloaded\r\n";
                        }
                    }
                    else
                    {
                        sMessage += "error reloading server: " + a + "\r\n";
                        bError = true;
                    }
                }
            }

            //shutdown if the connection was good
            if (comSocket != null && comSocket.ConnectionValid() == true)
            {
                // The socket is shut down only if the connection is still valid.
                comSocket.Shutdown();
            }
           

        }

        /// <summary>
        /// Both dialogs are modal, so Pack starts only after the PackingWindow has closed.
        /// </summary>
        private void packToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PackingWindow packer = new PackingWindow(sWorkingDirectory, scSign);
            packer.ShowDialog();
            // The .amf messages are packed by Pack, started by hand.
            Pack pkMessages = new Pack(sWorkingDirectory, scSign, false, null);
            pkMessages.ShowDialog();
        }

        /// <summary>
        /// Shared by the File, Sign and Help menus: the item text turns black while its drop-down
        /// is open and white again when it closes.
        /// </summary>
        private void fileToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
            ((ToolStripMenuItem)sender).ForeColor = Color.Black;
        }

        private void fileToolStripMenuItem_DropDownClosed(object sender, EventArgs e)
        {
            ((ToolStripMenuItem)sender).ForeColor = Color.White;
        }

        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory does not exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }


            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Moves the working directory to SAVE_DIRECTORY_NAME under the chosen folder, stores the
        /// folder as ContentPath and restarts. Nothing moves if the target already equals the
        /// current path. A failure shows the error and skips the restart.
        /// </summary>
        private void moveInstallLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //user pick a directory?
            UserSelectedDirectory pickdir = new UserSelectedDirectory();
            pickdir.ShowDialog();
       
            bool bClose = false;
            string oldPath = fTrack.GetWorkingDirectory();

            try
            {
                if (oldPath != (pickdir.SelectedPath + "\\" + Form1.SAVE_DIRECTORY_NAME))
                {
                    Directory.Move(oldPath, pickdir.SelectedPath + "\\" + Form1.SAVE_DIRECTORY_NAME);
                    fTrack.ConfigManager.UpdateItem("ContentPath", pickdir.SelectedPath);
                    fTrack.ConfigManager.Save();
                    bClose = true;
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("There was an error trying to move the content folder and will not be moved.\n\nError Message:\n"+E.Message, "Error Moving Directory" );
            }

            if (bClose)
            {
                System.Windows.Forms.Application.Restart();
            }
           
            
        }


        /// <summary>
        /// Clears ContentPath and restarts, so the next start picks its content location again.
        /// </summary>
        private void moveToExistingInstallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //update the config file
            fTrack.ConfigManager.UpdateItem("ContentPath", (string)null);
            fTrack.ConfigManager.Save();
            System.Windows.Forms.Application.Restart();
        }

        private void pMultiUse_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// The dialog edits scSign directly. All of fTrack's sign configs are saved once it closes.
        /// </summary>
        private void signPreferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SignPreferences pref = new SignPreferences();
            pref.MyConfig = scSign;
            pref.ShowDialog();

            fTrack.SaveConfig(fTrack.SignConfigs);
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpdateDialog updateDial = new UpdateDialog();
            updateDial.ShowDialog();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pMessagesContainer;
        private System.Windows.Forms.Panel pMultiUse;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ListBox lbMessages;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem signToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pMessageTasks;
        private System.Windows.Forms.Button btnPreview;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnNewMessage;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Panel pSchedule;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Never visible, but its items and selection mirror sbTimeline's thread order and are used
        /// as an index source by the schedule handlers.
        /// </summary>
        private System.Windows.Forms.ListBox lbSchedule;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnDeleteSchedule;
        private System.Windows.Forms.Button btnNewSchedule;
        private System.Windows.Forms.Button btnEditSchedule;
        private System.Windows.Forms.Button btnMessages;
        private System.Windows.Forms.Button btnSchedule;
        private System.Windows.Forms.MonthCalendar mcDates;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateSignToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rb1Week;
        private System.Windows.Forms.RadioButton rb1Day;
        private System.Windows.Forms.ToolStripMenuItem packMessagesToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel lStatus;
        /// <summary>
        /// Status ping timer. InitializeComponent sets a 10-second interval and the constructor
        /// enables it.
        /// </summary>
        private System.Windows.Forms.Timer tSignPing;
        private System.Windows.Forms.TreeView tvSchedule;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem updateSignFirmwareToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateSignFirmwareToolStripMenuItem1;
        private System.Windows.Forms.Button buttonNewPlus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem restartSignToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem moveInstallLocationToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem feedbackToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem updateTimeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeToNewLocationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveToExistingInstallToolStripMenuItem;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem signPreferencesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds only the items created with it, here the ping timer and the error
            // provider.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires the event handlers. Both slide buttons get
        /// the tag "&gt;&gt;" here, the starting state that the Animate methods check.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageOrganizerV3));
            this.pMessagesContainer = new System.Windows.Forms.Panel();
            this.btnSchedule = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.pMessageTasks = new System.Windows.Forms.Panel();
            this.buttonNewPlus = new System.Windows.Forms.Button();
            this.btnPreview = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnNewMessage = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.lbMessages = new System.Windows.Forms.ListBox();
            this.pMultiUse = new System.Windows.Forms.Panel();
            this.btnMessages = new System.Windows.Forms.Button();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.moveInstallLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeToNewLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveToExistingInstallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.signToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateSignToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.packMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.updateSignFirmwareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateSignFirmwareToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.restartSignToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.signPreferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.feedbackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pSchedule = new System.Windows.Forms.Panel();
            this.tvSchedule = new System.Windows.Forms.TreeView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rb1Week = new System.Windows.Forms.RadioButton();
            this.rb1Day = new System.Windows.Forms.RadioButton();
            this.mcDates = new System.Windows.Forms.MonthCalendar();
            this.panel5 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.btnDeleteSchedule = new System.Windows.Forms.Button();
            this.btnNewSchedule = new System.Windows.Forms.Button();
            this.btnEditSchedule = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.lbSchedule = new System.Windows.Forms.ListBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tSignPing = new System.Windows.Forms.Timer(this.components);
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.pMessagesContainer.SuspendLayout();
            this.pMessageTasks.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.pSchedule.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // pMessagesContainer
            // 
            this.pMessagesContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(37)))), ((int)(((byte)(37)))));
            this.pMessagesContainer.Controls.Add(this.btnSchedule);
            this.pMessagesContainer.Controls.Add(this.label1);
            this.pMessagesContainer.Controls.Add(this.pMessageTasks);
            this.pMessagesContainer.Controls.Add(this.lbMessages);
            this.pMessagesContainer.Location = new System.Drawing.Point(0, 31);
            this.pMessagesContainer.Name = "pMessagesContainer";
            this.pMessagesContainer.Size = new System.Drawing.Size(421, 241);
            this.pMessagesContainer.TabIndex = 0;
            // 
            // btnSchedule
            // 
            this.btnSchedule.BackColor = System.Drawing.Color.CornflowerBlue;
            this.btnSchedule.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSchedule.ForeColor = System.Drawing.Color.White;
            this.btnSchedule.Location = new System.Drawing.Point(3, 5);
            this.btnSchedule.Name = "btnSchedule";
            this.btnSchedule.Size = new System.Drawing.Size(95, 23);
            this.btnSchedule.TabIndex = 1;
            this.btnSchedule.Tag = ">>";
            this.btnSchedule.Text = "Show Schedule";
            this.btnSchedule.UseVisualStyleBackColor = false;
            this.btnSchedule.Click += new System.EventHandler(this.btnSchedule_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(232, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Messages";
            // 
            // pMessageTasks
            // 
            this.pMessageTasks.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.pMessageTasks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pMessageTasks.Controls.Add(this.buttonNewPlus);
            this.pMessageTasks.Controls.Add(this.btnPreview);
            this.pMessageTasks.Controls.Add(this.label2);
            this.pMessageTasks.Controls.Add(this.btnDelete);
            this.pMessageTasks.Controls.Add(this.btnNewMessage);
            this.pMessageTasks.Controls.Add(this.btnEdit);
            this.pMessageTasks.Location = new System.Drawing.Point(298, 30);
            this.pMessageTasks.Name = "pMessageTasks";
            this.pMessageTasks.Size = new System.Drawing.Size(113, 211);
            this.pMessageTasks.TabIndex = 5;
            // 
            // buttonNewPlus
            // 
            this.buttonNewPlus.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonNewPlus.Location = new System.Drawing.Point(3, 55);
            this.buttonNewPlus.Name = "buttonNewPlus";
            this.buttonNewPlus.Size = new System.Drawing.Size(105, 23);
            this.buttonNewPlus.TabIndex = 6;
            this.buttonNewPlus.Text = "New";
            this.buttonNewPlus.UseVisualStyleBackColor = true;
            this.buttonNewPlus.Click += new System.EventHandler(this.buttonNewPlus_Click);
            // 
            // btnPreview
            // 
            this.btnPreview.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnPreview.Enabled = false;
            this.btnPreview.Location = new System.Drawing.Point(3, 26);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(105, 23);
            this.btnPreview.TabIndex = 5;
            this.btnPreview.Text = "Preview";
            this.btnPreview.UseVisualStyleBackColor = true;
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            this.btnPreview.MouseEnter += new System.EventHandler(this.btnPreview_MouseEnter);
            this.btnPreview.MouseLeave += new System.EventHandler(this.btnPreview_MouseLeave);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(11, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Message Options";
            // 
            // btnDelete
            // 
            this.btnDelete.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnDelete.Enabled = false;
            this.btnDelete.Location = new System.Drawing.Point(3, 113);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(105, 23);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnDelete.MouseEnter += new System.EventHandler(this.btnPreview_MouseEnter);
            this.btnDelete.MouseLeave += new System.EventHandler(this.btnPreview_MouseLeave);
            // 
            // btnNewMessage
            // 
            this.btnNewMessage.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnNewMessage.Location = new System.Drawing.Point(3, 55);
            this.btnNewMessage.Name = "btnNewMessage";
            this.btnNewMessage.Size = new System.Drawing.Size(50, 23);
            this.btnNewMessage.TabIndex = 1;
            this.btnNewMessage.Text = "New";
            this.btnNewMessage.UseVisualStyleBackColor = true;
            this.btnNewMessage.Visible = false;
            this.btnNewMessage.Click += new System.EventHandler(this.btnNewMessage_Click);
            this.btnNewMessage.MouseEnter += new System.EventHandler(this.btnPreview_MouseEnter);
            this.btnNewMessage.MouseLeave += new System.EventHandler(this.btnPreview_MouseLeave);
            // 
            // btnEdit
            // 
            this.btnEdit.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnEdit.Enabled = false;
            this.btnEdit.Location = new System.Drawing.Point(3, 84);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(105, 23);
            this.btnEdit.TabIndex = 3;
            this.btnEdit.Text = "Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            this.btnEdit.MouseEnter += new System.EventHandler(this.btnPreview_MouseEnter);
            this.btnEdit.MouseLeave += new System.EventHandler(this.btnPreview_MouseLeave);
            // 
            // lbMessages
            // 
            this.lbMessages.BackColor = System.Drawing.Color.LightGray;
            this.lbMessages.FormattingEnabled = true;
            this.lbMessages.Location = new System.Drawing.Point(3, 30);
            this.lbMessages.Name = "lbMessages";
            this.lbMessages.Size = new System.Drawing.Size(292, 212);
            this.lbMessages.TabIndex = 0;
            this.lbMessages.SelectedIndexChanged += new System.EventHandler(this.lbMessages_SelectedIndexChanged);
            this.lbMessages.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbMessages_MouseDoubleClick);
            // 
            // pMultiUse
            // 
            this.pMultiUse.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pMultiUse.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(37)))), ((int)(((byte)(37)))));
            this.pMultiUse.Location = new System.Drawing.Point(3, 270);
            this.pMultiUse.MinimumSize = new System.Drawing.Size(25, 26);
            this.pMultiUse.Name = "pMultiUse";
            this.pMultiUse.Size = new System.Drawing.Size(552, 181);
            this.pMultiUse.TabIndex = 1;
            this.pMultiUse.Paint += new System.Windows.Forms.PaintEventHandler(this.pMultiUse_Paint);
            this.pMultiUse.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pMultiUse_MouseClick);
            this.pMultiUse.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pMultiUse_MouseDoubleClick);
            this.pMultiUse.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pMultiUse_MouseDown);
            this.pMultiUse.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pMultiUse_MouseMove);
            this.pMultiUse.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pMultiUse_MouseUp);
            // 
            // btnMessages
            // 
            this.btnMessages.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(140)))), ((int)(((byte)(50)))));
            this.btnMessages.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMessages.ForeColor = System.Drawing.Color.White;
            this.btnMessages.Location = new System.Drawing.Point(3, 5);
            this.btnMessages.Name = "btnMessages";
            this.btnMessages.Size = new System.Drawing.Size(95, 23);
            this.btnMessages.TabIndex = 0;
            this.btnMessages.Tag = ">>";
            this.btnMessages.Text = "Show Messages";
            this.btnMessages.UseVisualStyleBackColor = false;
            this.btnMessages.Click += new System.EventHandler(this.btnMessages_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.menuStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.signToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(718, 27);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.moveInstallLocationToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fileToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(41, 23);
            this.fileToolStripMenuItem.Text = "File";
            this.fileToolStripMenuItem.DropDownClosed += new System.EventHandler(this.fileToolStripMenuItem_DropDownClosed);
            this.fileToolStripMenuItem.DropDownOpened += new System.EventHandler(this.fileToolStripMenuItem_DropDownOpened);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(170, 24);
            this.toolStripMenuItem1.Text = "Switch Signs";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // moveInstallLocationToolStripMenuItem
            // 
            this.moveInstallLocationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeToNewLocationToolStripMenuItem,
            this.moveToExistingInstallToolStripMenuItem});
            this.moveInstallLocationToolStripMenuItem.Name = "moveInstallLocationToolStripMenuItem";
            this.moveInstallLocationToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.moveInstallLocationToolStripMenuItem.Text = "Install Location";
            // 
            // changeToNewLocationToolStripMenuItem
            // 
            this.changeToNewLocationToolStripMenuItem.Name = "changeToNewLocationToolStripMenuItem";
            this.changeToNewLocationToolStripMenuItem.Size = new System.Drawing.Size(252, 24);
            this.changeToNewLocationToolStripMenuItem.Text = "Move Current...";
            this.changeToNewLocationToolStripMenuItem.Click += new System.EventHandler(this.moveInstallLocationToolStripMenuItem_Click);
            // 
            // moveToExistingInstallToolStripMenuItem
            // 
            this.moveToExistingInstallToolStripMenuItem.Name = "moveToExistingInstallToolStripMenuItem";
            this.moveToExistingInstallToolStripMenuItem.Size = new System.Drawing.Size(252, 24);
            this.moveToExistingInstallToolStripMenuItem.Text = "Create New or Use Existing...";
            this.moveToExistingInstallToolStripMenuItem.Click += new System.EventHandler(this.moveToExistingInstallToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(167, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // signToolStripMenuItem
            // 
            this.signToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateSignToolStripMenuItem,
            this.packMessagesToolStripMenuItem,
            this.toolStripMenuItem2,
            this.updateSignFirmwareToolStripMenuItem,
            this.toolStripSeparator1,
            this.restartSignToolStripMenuItem,
            this.updateTimeToolStripMenuItem,
            this.toolStripSeparator4,
            this.signPreferencesToolStripMenuItem});
            this.signToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.signToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.signToolStripMenuItem.Name = "signToolStripMenuItem";
            this.signToolStripMenuItem.Size = new System.Drawing.Size(47, 23);
            this.signToolStripMenuItem.Text = "Sign";
            this.signToolStripMenuItem.DropDownClosed += new System.EventHandler(this.fileToolStripMenuItem_DropDownClosed);
            this.signToolStripMenuItem.DropDownOpened += new System.EventHandler(this.fileToolStripMenuItem_DropDownOpened);
            // 
            // updateSignToolStripMenuItem
            // 
            this.updateSignToolStripMenuItem.Name = "updateSignToolStripMenuItem";
            this.updateSignToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.updateSignToolStripMenuItem.Text = "Update Sign";
            this.updateSignToolStripMenuItem.Click += new System.EventHandler(this.updateSignToolStripMenuItem_Click);
            // 
            // packMessagesToolStripMenuItem
            // 
            this.packMessagesToolStripMenuItem.Name = "packMessagesToolStripMenuItem";
            this.packMessagesToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.packMessagesToolStripMenuItem.Text = "Pack Messages";
            this.packMessagesToolStripMenuItem.Click += new System.EventHandler(this.packToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(170, 24);
            this.toolStripMenuItem2.Text = "Live View";
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // updateSignFirmwareToolStripMenuItem
            // 
            this.updateSignFirmwareToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateSignFirmwareToolStripMenuItem1});
            this.updateSignFirmwareToolStripMenuItem.Enabled = false;
            this.updateSignFirmwareToolStripMenuItem.Name = "updateSignFirmwareToolStripMenuItem";
            this.updateSignFirmwareToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.updateSignFirmwareToolStripMenuItem.Text = "Sign Options";
            this.updateSignFirmwareToolStripMenuItem.Visible = false;
            this.updateSignFirmwareToolStripMenuItem.Click += new System.EventHandler(this.updateSignFirmwareToolStripMenuItem_Click);
            // 
            // updateSignFirmwareToolStripMenuItem1
            // 
            this.updateSignFirmwareToolStripMenuItem1.Name = "updateSignFirmwareToolStripMenuItem1";
            this.updateSignFirmwareToolStripMenuItem1.Size = new System.Drawing.Size(213, 24);
            this.updateSignFirmwareToolStripMenuItem1.Text = "Update Sign Firmware";
            this.updateSignFirmwareToolStripMenuItem1.Click += new System.EventHandler(this.updateSignFirmwareToolStripMenuItem1_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(167, 6);
            // 
            // restartSignToolStripMenuItem
            // 
            this.restartSignToolStripMenuItem.Name = "restartSignToolStripMenuItem";
            this.restartSignToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.restartSignToolStripMenuItem.Text = "Restart Sign";
            this.restartSignToolStripMenuItem.Visible = false;
            this.restartSignToolStripMenuItem.Click += new System.EventHandler(this.restartSignToolStripMenuItem_Click);
            // 
            // updateTimeToolStripMenuItem
            // 
            this.updateTimeToolStripMenuItem.Name = "updateTimeToolStripMenuItem";
            this.updateTimeToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.updateTimeToolStripMenuItem.Text = "Update Time";
            this.updateTimeToolStripMenuItem.Click += new System.EventHandler(this.updateTimeToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(167, 6);
            // 
            // signPreferencesToolStripMenuItem
            // 
            this.signPreferencesToolStripMenuItem.Name = "signPreferencesToolStripMenuItem";
            this.signPreferencesToolStripMenuItem.Size = new System.Drawing.Size(170, 24);
            this.signPreferencesToolStripMenuItem.Text = "Preferences...";
            this.signPreferencesToolStripMenuItem.Click += new System.EventHandler(this.signPreferencesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.feedbackToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem,
            this.toolStripSeparator3,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(49, 23);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.DropDownClosed += new System.EventHandler(this.fileToolStripMenuItem_DropDownClosed);
            this.helpToolStripMenuItem.DropDownOpened += new System.EventHandler(this.fileToolStripMenuItem_DropDownOpened);
            // 
            // feedbackToolStripMenuItem
            // 
            this.feedbackToolStripMenuItem.Name = "feedbackToolStripMenuItem";
            this.feedbackToolStripMenuItem.Size = new System.Drawing.Size(200, 24);
            this.feedbackToolStripMenuItem.Text = "Feedback";
            this.feedbackToolStripMenuItem.Click += new System.EventHandler(this.button1_Click);
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(200, 24);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates...";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(197, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(200, 24);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // pSchedule
            // 
            this.pSchedule.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(37)))), ((int)(((byte)(37)))));
            this.pSchedule.Controls.Add(this.tvSchedule);
            this.pSchedule.Controls.Add(this.groupBox1);
            this.pSchedule.Controls.Add(this.btnMessages);
            this.pSchedule.Controls.Add(this.mcDates);
            this.pSchedule.Controls.Add(this.panel5);
            this.pSchedule.Controls.Add(this.label3);
            this.pSchedule.Location = new System.Drawing.Point(420, 31);
            this.pSchedule.Name = "pSchedule";
            this.pSchedule.Size = new System.Drawing.Size(582, 242);
            this.pSchedule.TabIndex = 3;
            // 
            // tvSchedule
            // 
            this.tvSchedule.BackColor = System.Drawing.Color.LightGray;
            this.tvSchedule.Location = new System.Drawing.Point(326, 34);
            this.tvSchedule.Name = "tvSchedule";
            this.tvSchedule.Size = new System.Drawing.Size(255, 207);
            this.tvSchedule.TabIndex = 10;
            this.tvSchedule.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSchedule_AfterSelect);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(37)))), ((int)(((byte)(37)))));
            this.groupBox1.Controls.Add(this.rb1Week);
            this.groupBox1.Controls.Add(this.rb1Day);
            this.groupBox1.ForeColor = System.Drawing.Color.White;
            this.groupBox1.Location = new System.Drawing.Point(95, 29);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(227, 46);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "View Period";
            // 
            // rb1Week
            // 
            this.rb1Week.AutoSize = true;
            this.rb1Week.Checked = true;
            this.rb1Week.Location = new System.Drawing.Point(73, 15);
            this.rb1Week.Name = "rb1Week";
            this.rb1Week.Size = new System.Drawing.Size(63, 17);
            this.rb1Week.TabIndex = 1;
            this.rb1Week.TabStop = true;
            this.rb1Week.Text = "1 Week";
            this.rb1Week.UseVisualStyleBackColor = true;
            this.rb1Week.CheckedChanged += new System.EventHandler(this.rb1Week_CheckedChanged);
            // 
            // rb1Day
            // 
            this.rb1Day.AutoSize = true;
            this.rb1Day.Location = new System.Drawing.Point(10, 15);
            this.rb1Day.Name = "rb1Day";
            this.rb1Day.Size = new System.Drawing.Size(53, 17);
            this.rb1Day.TabIndex = 0;
            this.rb1Day.TabStop = true;
            this.rb1Day.Text = "1 Day";
            this.rb1Day.UseVisualStyleBackColor = true;
            this.rb1Day.CheckedChanged += new System.EventHandler(this.rb1Day_CheckedChanged);
            // 
            // mcDates
            // 
            this.mcDates.Location = new System.Drawing.Point(95, 79);
            this.mcDates.Name = "mcDates";
            this.mcDates.TabIndex = 0;
            this.mcDates.DateChanged += new System.Windows.Forms.DateRangeEventHandler(this.mcDates_DateChanged);
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel5.Controls.Add(this.label4);
            this.panel5.Controls.Add(this.btnDeleteSchedule);
            this.panel5.Controls.Add(this.btnNewSchedule);
            this.panel5.Controls.Add(this.btnEditSchedule);
            this.panel5.Location = new System.Drawing.Point(3, 34);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(88, 207);
            this.panel5.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(5, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Task Options";
            // 
            // btnDeleteSchedule
            // 
            this.btnDeleteSchedule.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnDeleteSchedule.Enabled = false;
            this.btnDeleteSchedule.Location = new System.Drawing.Point(3, 84);
            this.btnDeleteSchedule.Name = "btnDeleteSchedule";
            this.btnDeleteSchedule.Size = new System.Drawing.Size(80, 23);
            this.btnDeleteSchedule.TabIndex = 2;
            this.btnDeleteSchedule.Text = "Delete";
            this.btnDeleteSchedule.UseVisualStyleBackColor = true;
            this.btnDeleteSchedule.Click += new System.EventHandler(this.btnDeleteSchedule_Click);
            // 
            // btnNewSchedule
            // 
            this.btnNewSchedule.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnNewSchedule.Location = new System.Drawing.Point(3, 26);
            this.btnNewSchedule.Name = "btnNewSchedule";
            this.btnNewSchedule.Size = new System.Drawing.Size(80, 23);
            this.btnNewSchedule.TabIndex = 1;
            this.btnNewSchedule.Text = "New";
            this.btnNewSchedule.UseVisualStyleBackColor = true;
            this.btnNewSchedule.Click += new System.EventHandler(this.btnNewSchedule_Click);
            // 
            // btnEditSchedule
            // 
            this.btnEditSchedule.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnEditSchedule.Enabled = false;
            this.btnEditSchedule.Location = new System.Drawing.Point(3, 55);
            this.btnEditSchedule.Name = "btnEditSchedule";
            this.btnEditSchedule.Size = new System.Drawing.Size(80, 23);
            this.btnEditSchedule.TabIndex = 3;
            this.btnEditSchedule.Text = "Edit";
            this.btnEditSchedule.UseVisualStyleBackColor = true;
            this.btnEditSchedule.Click += new System.EventHandler(this.btnEditSchedule_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(510, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Schedule";
            // 
            // lbSchedule
            // 
            this.lbSchedule.FormattingEnabled = true;
            this.lbSchedule.Location = new System.Drawing.Point(595, 300);
            this.lbSchedule.Name = "lbSchedule";
            this.lbSchedule.Size = new System.Drawing.Size(136, 199);
            this.lbSchedule.TabIndex = 0;
            this.lbSchedule.Visible = false;
            this.lbSchedule.SelectedIndexChanged += new System.EventHandler(this.lbSchedule_SelectedIndexChanged);
            this.lbSchedule.DoubleClick += new System.EventHandler(this.lbSchedule_DoubleClick);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.lStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 523);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1002, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(68, 17);
            this.toolStripStatusLabel1.Text = "Sign Status:";
            // 
            // lStatus
            // 
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new System.Drawing.Size(12, 17);
            this.lStatus.Text = "-";
            // 
            // tSignPing
            // 
            this.tSignPing.Interval = 10000;
            this.tSignPing.Tick += new System.EventHandler(this.tSignPing_Tick);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // MessageOrganizerV3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(37)))), ((int)(((byte)(37)))));
            this.ClientSize = new System.Drawing.Size(718, 454);
            this.Controls.Add(this.pMultiUse);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.lbSchedule);
            this.Controls.Add(this.pSchedule);
            this.Controls.Add(this.pMessagesContainer);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MessageOrganizerV3";
            this.Text = "Organizer";
            this.Activated += new System.EventHandler(this.MessageOrganizerV3_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MessageOrganizerV3_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MessageOrganizerV3_FormClosed);
            this.Load += new System.EventHandler(this.MessageOrganizerV3_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MessageOrganizerV3_Paint);
            this.pMessagesContainer.ResumeLayout(false);
            this.pMessagesContainer.PerformLayout();
            this.pMessageTasks.ResumeLayout(false);
            this.pMessageTasks.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.pSchedule.ResumeLayout(false);
            this.pSchedule.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
