using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;

/*
 * Name:    ScheduleThread
 * Purpose: This thread represents a grouping of messages to be displayed.
 *          Initial "Name" is set to the "MessageType" as identified within
 *          "FrameControl.cs".
 *          The "Priority" is represented as an "int".  This is primarily
 *          used to maintain distinct priorities regardless of how many overlaps
 *          take efect to allow for a similar grouping later.
 *          "Type" is used to specify whether it is kept independent or contributes 
 *          to surrounding / overlapping schedules.
 *          "Color" represents the "Background" color of the cell assigned to this 
 *          cell.
 *          "MessageNameList" represents each message received to be part of this 
 *          grouping.
 */

namespace FrameControl
{
    /// <summary>
    /// This thread represents a grouping of messages to be displayed
    /// </summary>
    public class ScheduleThread
    {
        private DateTime StartDate;                     // Start date / time
        private DateTime StopDate;                      // End date / time
        private int iMessageNumber;                     // Current count of messages in list
        private int iMessageCapacity;                   // Total messages able to be stored in array
        private string[] sMessageNames;                 // Main list of "message names" stored in the thread
        private int iThreadID;                          // ID of a thread for "high/low" priority identification
        private int iPriorityLevel;                     // Priority grouping for schedule arrangement
        private bool bAlive;                            // Marker for elimination of schedule
        private string sThreadName;                     // Its "MessageType" denotation
        private string sType;                           // Whether it is "exclusive" or not
        private System.Drawing.Color cThreadColor;      // For coloring the background of the cell
        private bool[] bDays = null;                    // For quick reference of which days are active for a particular label
        // <summary>
        // "Visual" portion
        // </summary>
        private int iLength = 0;                        // For "painting"
        private int iXPosition = 0;                     // For "painting" too
        private int iYPosition = 0;                     // Mine as well
        private bool bVisible = false;                  // For show and remove a thread without removing it from the list
        
        // <summary>
        // This constructor initializes all the variables and arrays, except for
        // "sMessageNames" (leaves the array creation to be determined into "add"
        // process within "FrameControl.cs".
        // </summary>
        public ScheduleThread(DateTime dtStartDate, DateTime dtStopDate, string sName, int iNewThreadID)
        {
            this.StartDate = dtStartDate;
            this.StopDate = dtStopDate;
            this.iMessageNumber = 0;           
            // The capacity is set to 10 here but the message array itself is left null until
            // messages are set.
            this.iMessageCapacity = 10;
            this.sThreadName = sName;
            this.cThreadColor = Color.Blue;
            // All seven days start active, so a new thread applies every day of the week until
            // SetActiveDays changes it.
            this.bDays = new bool[7];
            this.sType = "add";
            for (int i = 0; i < 7; i++)
            {
                this.bDays[i] = true;
            }

            // <summary>
            // "Pieced"-wise thread assignment
            // </summary>
            this.iThreadID = iNewThreadID;
            this.bAlive = true;
        }

        // <summary>
        // This constructor is more comprehensive than the first constructor, but is used
        // primarily in the "Message Editor" dialog to initialize a schedule thread to the
        // particulars of a message's information.
        // </summary>
        public ScheduleThread(DateTime dtStartDate, DateTime dtStopDate, string sName, int iNewThreadID,
            int Priority, string NewType, System.Drawing.Color NewColor, string[] NewMessageList)
        {
            this.StartDate = dtStartDate;
            this.StopDate = dtStopDate;            
            this.iMessageNumber = 0;
            // The passed message array is stored by reference, not copied, so later changes by the
            // caller show in this thread.
            this.iMessageCapacity = 0;
            this.sMessageNames = NewMessageList;
            this.sThreadName = sName;
            this.cThreadColor = NewColor;
            this.bDays = new bool[7];
            this.sType = NewType;
            for (int i = 0; i < 7; i++)
            {
                this.bDays[i] = true;
            }
            this.iThreadID = iNewThreadID;
            this.iPriorityLevel = Priority;
            this.bAlive = true;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>        
        public ScheduleThread(ScheduleThread stSource)
        {
            // A null source leaves every field at its default, so bDays and sMessageNames stay
            // null.
            if (stSource != null)
            {
                // Publicly available variables
                this.StartDate = Convert.ToDateTime(stSource.GetStartDate().ToString());
                this.StopDate = Convert.ToDateTime(stSource.GetStopDate().ToString());
                this.sThreadName = stSource.sThreadName;
                this.iThreadID = stSource.iThreadID;
                this.iPriorityLevel = stSource.iPriorityLevel;
                this.sType = stSource.sType;
                this.cThreadColor = stSource.GetThreadColor();

                // The below check should not be necessary, but is merely a safeguard
                if (stSource.GetMessageNameList() != null)
                {
                    this.sMessageNames = new string[stSource.GetMessageNameList().Length];
                    for (int i = 0; i < stSource.GetMessageNameList().Length; i++)
                    {
                        // ToString is called on each element, so a null entry in the source list
                        // throws here.
                        this.sMessageNames[i] = stSource.GetMessageNameList()[i].ToString();
                    }
                }

                // Private variables in the class
                this.bDays = new bool[7];
                // Assumes the source day array has at least 7 entries; SetActiveDays only ever
                // accepts length 7.
                Array.Copy(stSource.bDays, this.bDays, 7);
                this.bAlive = stSource.bAlive;
            }
        }

        // <summary>
        // This constructor takes a schedule thread, and additional date and time elements and creates
        // a schedule thread from it.  It was primarily created for "rebreaking" the start and
        // stop times in a way that would allow a call to the constructor with the arguments set
        // up before the top of the call (extra parameters are not allowed).
        // </summary>
        public ScheduleThread(ScheduleThread stSource, DateTime dtStartDateTemp, DateTime dtStopDateTemp)
        {
            // Publicly available variables
            this.StartDate = Convert.ToDateTime(dtStartDateTemp.ToString());
            this.StopDate = Convert.ToDateTime(dtStopDateTemp.ToString());
            this.sThreadName = stSource.sThreadName;
            this.iThreadID = stSource.iThreadID;
            this.iPriorityLevel = stSource.iPriorityLevel;
            this.sType = stSource.sType;
            this.cThreadColor = stSource.GetThreadColor();

            // Unlike the copy constructor, stSource is not null-checked here and a null source
            // throws.
            if (stSource.GetMessageNameList() != null)
            {
                this.sMessageNames = new string[stSource.GetMessageNameList().Length];
                for (int i = 0; i < stSource.GetMessageNameList().Length; i++)
                {
                    this.sMessageNames[i] = stSource.GetMessageNameList()[i].ToString();
                }
            }

            // Private variables in the class
            this.bDays = new bool[7];
            Array.Copy(stSource.bDays, this.bDays, 7);
            this.bAlive = stSource.bAlive;
        }

        // <summary>
        // Getter for "bAlive", which represents if the schedule thread
        // is still alive (not deleted).
        // </summary>
        public bool GetStatus()
        {
            return this.bAlive;
        }

        // <summary>
        // Setter for "bAlive", which represents if the schedule thread
        // is still alive (not deleted).
        // </summary>
        public void SetStatus(bool newStatus)
        {
            this.bAlive = newStatus;
        }

        // <summary>
        // Getter for schedule thread's "sThreadName", which represents
        // basically it's "MessageType" denotation.
        // </summary>
        public string GetName()
        {
            return this.sThreadName;
        }

        // <summary>
        // Getter for the schedule thread's "iThreadID", which represents
        // the initial "placement"/"insertion" ordering of the schedules.
        // </summary>
        public int GetThreadID()
        {
            return this.iThreadID;
        }

        // <summary>
        // Setter for the schedule thread's "sThreadName", which represents
        // basically it's "MessageType" denotation.
        // </summary>
        public void Setname(string sName)
        {
            this.sThreadName = sName;
        }

        // <summary>
        // Setter for the schedule thread's "iThreadID", which represents
        // the initial "placement"/"insertion" ordering of the schedules.
        // </summary>
        public void SetThreadID(int iNewThreadID)
        {
            this.iThreadID = iNewThreadID;
        }

        // <summary>
        // Getter for the schedule thread's "StartDate", which represents
        // the "Start Date/Time" of the schedule.
        // </summary>
        public DateTime GetStartDate()
        {
            return this.StartDate;
        }

        // <summary>
        // Getter for the schedule thread's "StopDate", which represents
        // the "Stop Date/Time" of the schedule.
        // </summary>
        public DateTime GetStopDate()
        {
            return this.StopDate;
        }

        // <summary>
        // Setter for the schedule thread's "StartDate", which represents
        // the "Start Date/Time" of the schedule.
        // </summary>
        public void SetStartDate(DateTime NewStartDate)
        {
            this.StartDate = NewStartDate;
        }

        // <summary>
        // Setter for the schedule thread's "StopDate", which represents
        // the "Stop Date/Time" of the schedule.
        // </summary>
        public void SetStopDate(DateTime NewStopDate)
        {
            this.StopDate = NewStopDate;
        }

        // <summary>
        // Getter for the schedule thread's "iPriorityLevel", which represents
        // the weighted priority of a schedule.
        // </summary>
        public int GetPriroity()
        {
            return this.iPriorityLevel;
        }

        // <summary>
        // Setter for the schedule thread's "iPriorityLevel", which represents
        // the weighted priority of a schedule.
        // </summary>
        public void SetPriority(int NewPriority)
        {
            this.iPriorityLevel = NewPriority;
        }

        // <summary>
        // Setter for the schedule thread's "cThreadColor", which represents
        // the "background" color of the cell.
        // </summary>
        public void SetThreadColor(Color cNewColor)
        {
            this.cThreadColor = cNewColor;
        }

        // <summary>
        // Getter for the schedule thread's "cThreadColor", which represents
        // the "background" color of the cell.
        // </summary>
        public Color GetThreadColor()
        {
            return this.cThreadColor;
        }

        // <summary>
        // Sets the schedule thread's entire group of message strings.
        // </summary>
        public void setMessages(string[] sNewMessageNames)
        {
            this.sMessageNames = sNewMessageNames;                        
        }

        // <summary>
        // Getter for the schedule thread's "sMessageNames", which represents
        // the entire group of message strings for a certain "cell".
        // </summary>
        public string[] GetMessageNameList()
        {
            return this.sMessageNames;
        }

        // <summary>
        // Setter for the schedule thread's "sMessageNames", which represents
        // the entire group of message strings for a certain "cell".
        // </summary>
        private void SetMessageNameList(string[] NewNameList)
        {
            this.sMessageNames = NewNameList;
        }

        // <summary>
        // Getter for the schedule thread's "sType", which represents the type
        // of thread whether its "exclusive" or "additive".
        // </summary>
        public string GetThreadType()
        {
            return this.sType;
        }

        // <summary>
        // Setter for the schedule thread's "sType", which represents the type
        // of thread whether its "exclusive" or "additive".
        // </summary>
        public void SetThreadType(string sNewType)
        {
            this.sType = sNewType;
        }

        // <summary>
        // Getter for the schedule thread's "bDays", which represents weekdays that
        // the particular thread (by "MessageType") is active.
        // </summary>
        public bool[] GetActiveDays()
        {
            return this.bDays;
        }

        // <summary>
        // Setter for the schedule thread's "bDays", which represents weekdays that
        // the particular thread (by "MessageType") is active.
        // </summary>
        public void SetActiveDays(bool[] bNewActiveDays)
        {
            // Safety check
            if (bNewActiveDays != null)
            {
                // Safety check
                if (bNewActiveDays.Length == 7)
                {
                    // The array is stored by reference; the caller still shares it.
                    this.bDays = bNewActiveDays;
                }
            }
        }

        // <summary>
        // Helper function to have a readable string (display to the user)
        // on whether the schedule is "additive" or "exclusive".
        // </summary>
        internal string GetThreadTypeString()
        {
            string sTemp = "";

            // Any value other than "add", including "ex", is shown as exclusive; a null type
            // throws here.
            if (this.sType.Equals("add"))
            {
                sTemp = "Additive";
            }
            else
            {
                sTemp = "Exclusive";
            }

            return sTemp;
        }

        // <summary>
        // Combines two overlapping schedule threads.  The overlapping time span receives
        // the combined name, type, color and message list of both threads, while the
        // start/stop dates of stHigher and stLower are adjusted to the remaining time.
        // Depending on the overlap case, the combined portion (or null) is returned.
        // </summary>
        public static ScheduleThread operator +(ScheduleThread stHigher, ScheduleThread stLower)
        {
            // <summary>
            // The "MessageName" strings of both threads are gathered in a list and
            // copied into a single string[] afterwards.
            // </summary>
            List<string> temp_MessageNameList = new List<string>();
            // These defaults remain in place for cases that never assign them, so a returned
            // thread can carry DateTime.MinValue dates.
            string[] sReturn_MessageList = null;
            ScheduleThread stRemainder = null;
            Color cReturn_ThreadColor = new Color();
            string sReturn_MessageName = "";
            string sReturn_Type = "";
            DateTime dtReturn_StartDateTime = new DateTime();
            DateTime dtReturn_StopDateTime = new DateTime();
            
            // <summary>
            // The boolean variables identify which overlap case applies.
            // </summary>
            bool all_is_well = false;
            bool no_joy_event_case = false;
            bool startingThreadHigh = false;
            bool happy_event_case = false;
            bool equal_stop_case = false;
            bool equal_start_case = false;
            bool remainder_reassignable_to_low = false;

            // <summary>
            // Identical start and stop times.
            // </summary>
            if (stHigher.GetStartDate() == stLower.GetStartDate() && 
                stHigher.GetStopDate() == stLower.GetStopDate())
            {
                happy_event_case = true;
            }
            // <summary>
            // Equal start times.
            // </summary>
            else if (stHigher.GetStartDate() == stLower.GetStartDate())
            {
                // With equal starts, the thread that ends first is the combined span; the longer
                // one keeps only the tail after that stop, e.g. higher 9:00-10:00 and lower
                // 9:00-11:00 leave the lower at 10:00-11:00.
                if (stHigher.GetStopDate() < stLower.GetStopDate())
                {
                    // Combined values
                    dtReturn_StartDateTime = stHigher.GetStartDate();
                    dtReturn_StopDateTime = stHigher.GetStopDate();
                    // Remainder
                    stLower.SetStartDate(stHigher.GetStopDate());
                    remainder_reassignable_to_low = true;
                }
                else
                {
                    // Basically flip the start date
                    stHigher.SetStartDate(stLower.GetStopDate());
                    remainder_reassignable_to_low = false;
                }
                happy_event_case = true;
                equal_start_case = true;
            }
            // <summary>
            // Equal stop times.
            // </summary>
            else if (stHigher.GetStopDate() == stLower.GetStopDate())
            {
                // With equal stops, the thread that starts later is the combined span and the
                // other keeps the head, e.g. higher 10:00-11:00 and lower 9:00-11:00 leave the
                // lower at 9:00-10:00.
                if (stHigher.GetStartDate() > stLower.GetStartDate())
                {
                    // Combined values
                    dtReturn_StartDateTime = stHigher.GetStartDate();
                    dtReturn_StopDateTime = stHigher.GetStopDate();
                    // Remainder
                    stLower.SetStopDate(stHigher.GetStartDate());
                    remainder_reassignable_to_low = true;
                }
                else
                {
                    // Flip the start date
                    dtReturn_StartDateTime = stLower.GetStartDate();
                    dtReturn_StopDateTime = stLower.GetStopDate();

                    // Order matters: the stop must take the old start before the start is
                    // overwritten with stHigher's start, so the lower thread ends up spanning from
                    // the higher start to the lower start.
                    stLower.SetStopDate(stLower.GetStartDate());
                    stLower.SetStartDate(stHigher.GetStartDate());
                    remainder_reassignable_to_low = false;
                }
                happy_event_case = true;
                equal_stop_case = true;
            }
            // <summary>
            // stHigher lies completely inside stLower.
            // </summary>
            else if ((stHigher.GetStartDate() > stLower.GetStartDate()) &&
                (stHigher.GetStartDate() < stLower.GetStopDate()) &&
                (stHigher.GetStopDate() > stLower.GetStartDate()) &&
                (stHigher.GetStopDate() < stLower.GetStopDate()) &&
                !all_is_well)
            {
                // Return values
                dtReturn_StartDateTime = stHigher.GetStartDate();
                dtReturn_StopDateTime = stHigher.GetStopDate();

                // Flip the start and the stop date times -- back to front, stowing stLower stop date in the extra DateTime variable
                DateTime tempHolder = stLower.GetStopDate();

                stLower.SetStopDate(stHigher.GetStartDate());
                stHigher.SetStartDate(stHigher.GetStopDate());
                stHigher.SetStopDate(tempHolder);

                // Conditionally maintained values
                no_joy_event_case = true;
                startingThreadHigh = true;
            }
            // <summary>
            // stLower lies completely inside stHigher.
            // </summary>
            else if ((stLower.GetStartDate() > stHigher.GetStartDate()) &&
                (stLower.GetStartDate() < stHigher.GetStopDate()) &&
                (stLower.GetStopDate() > stHigher.GetStartDate()) &&
                (stLower.GetStopDate() < stHigher.GetStopDate()) &&
                !all_is_well)
            {
                // Return values
                dtReturn_StartDateTime = stLower.GetStartDate();
                dtReturn_StopDateTime = stLower.GetStopDate();

                // Flip the start and the stop date times -- back to front, stowing stLower stop date in the extra DateTime variable
                DateTime tempHolder = stLower.GetStopDate();

                stLower.SetStopDate(stLower.GetStartDate());
                stLower.SetStartDate(stHigher.GetStartDate());
                stHigher.SetStartDate(tempHolder);

                // Conditionally maintained values
                no_joy_event_case = true;
            }
            // <summary>
            // stHigher starts inside stLower and ends after it.
            // </summary>
            else if ((stHigher.GetStartDate() > stLower.GetStartDate()) &&
                (stHigher.GetStartDate() < stLower.GetStopDate()) &&
                !all_is_well)
            {
                // Return values
                dtReturn_StartDateTime = stHigher.GetStartDate();
                dtReturn_StopDateTime = stLower.GetStopDate();
                
                // The higher start is saved before being replaced, because it becomes the new stop
                // of stLower; the overlap is from the higher start to the lower stop.
                DateTime tempHolder = stHigher.GetStartDate();

                stHigher.SetStartDate(stLower.GetStopDate());
                stLower.SetStopDate(tempHolder);
            } 
            // <summary>
            // stLower starts inside stHigher and ends after it.
            // </summary>
            else if ((stHigher.GetStartDate() < stLower.GetStartDate()) &&
                (stLower.GetStartDate() < stHigher.GetStopDate()) &&
                !all_is_well)
            {
                // Return values
                dtReturn_StartDateTime = stLower.GetStartDate();
                dtReturn_StopDateTime = stHigher.GetStopDate();

                // Mirror of the previous case: the overlap runs from the lower start to the higher
                // stop, and each thread is trimmed back to its own non-overlapping part.
                DateTime tempHolder = stLower.GetStartDate();

                stLower.SetStartDate(stHigher.GetStopDate());
                stHigher.SetStopDate(tempHolder);
            }
            // <summary>
            // No overlap
            // </summary>
            else
            {
                all_is_well = true;
            }
            // <summary>
            // Combined color of both threads
            // </summary>
            cReturn_ThreadColor = Color.FromArgb(((stLower.GetThreadColor().A / 2) + (stHigher.GetThreadColor().A / 2)),
                    ((stLower.GetThreadColor().R / 2) + (stHigher.GetThreadColor().R / 2)),
                    ((stLower.GetThreadColor().G / 2) + (stHigher.GetThreadColor().G / 2)),
                    ((stLower.GetThreadColor().B / 2) + (stHigher.GetThreadColor().B / 2)));

            if (!all_is_well)
            {
                // Set up the message strings in the proper order: the thread with the
                // lower thread ID contributes its messages first.

                // Msgs for business case
                if (stLower.GetMessageNameList() == null)
                {
                    stLower.sMessageNames = new string[0];
                }

                if (stHigher.GetMessageNameList() == null)
                {
                    stHigher.sMessageNames = new string[0];
                }

                // Message order follows the thread ID, not the operator's argument order: the
                // smaller ID contributes its messages first.
                if (stHigher.GetThreadID() < stLower.GetThreadID())
                {
                    // Plop in Higher priority thread message list items
                    for (int i = 0; i < stHigher.GetMessageNameList().Length; i++)
                    {
                        temp_MessageNameList.Add(stHigher.GetMessageNameList()[i]);
                    }
                    // Plop in the Lower priority thread messages
                    for (int i = 0; i < stLower.GetMessageNameList().Length; i++)
                    {
                        temp_MessageNameList.Add(stLower.GetMessageNameList()[i]);
                    }             
                }
                else
                {
                    // Plop in the Lower priority thread messages
                    for (int i = 0; i < stLower.GetMessageNameList().Length; i++)
                    {
                        temp_MessageNameList.Add(stLower.GetMessageNameList()[i]);
                    }
                    // Plop in Higher priority thread message list items
                    for (int i = 0; i < stHigher.GetMessageNameList().Length; i++)
                    {
                        temp_MessageNameList.Add(stHigher.GetMessageNameList()[i]);
                    }
                }

                // Allocate and assign items to the returnable message name list
                sReturn_MessageList = new string[temp_MessageNameList.Count];

                for (int i = 0; i < temp_MessageNameList.Count; i++)
                {
                    sReturn_MessageList[i] = temp_MessageNameList[i];
                }
            }

            // <summary>
            // Setting the thread name
            // </summary>
            if (!all_is_well)
            {
                if (stHigher.GetThreadID() < stLower.GetThreadID())
                {
                    sReturn_MessageName = stHigher.GetName() + " - " + stLower.GetName();
                }
                else
                {
                    sReturn_MessageName = stLower.GetName() + " - " + stHigher.GetName();
                }

                // The names are joined before this check, so an empty or null name still throws
                // here; setting all_is_well just before the throw has no further effect.
                if (stHigher.GetName() == "" || stHigher.GetName() == null ||
                    stLower.GetName() == "" || stLower.GetName() == null)
                {
                    all_is_well = true;                

                    throw new Exception("3. stHigher.GetName() == \"\" || stHigher.GetName() == null || " +
                        "stLower.GetName() == \"\" || stLower.GetName() == null");
                }
            }
            
            // <summary>
            // Setting the type
            // </summary>
            if (!all_is_well)
            {
                // Exclusive wins: the combined span is "ex" if either thread is, otherwise "add".
                // Any other type string counts as additive.
                if (stHigher.GetThreadType() == "ex" || stLower.GetThreadType() == "ex")
                {
                    sReturn_Type = "ex";
                }
                else
                {
                    sReturn_Type = "add";
                }

                if (stHigher.GetThreadType() == "" || stHigher.GetThreadType() == null ||
                    stLower.GetThreadType() == "" || stLower.GetThreadType() == null)
                {
                    all_is_well = true;
                    throw new Exception("NO TYPE");
                }
            }

            if (all_is_well)
            {                
                stRemainder = null;

                // -------------------------------------------------------------------------------------
                // No overlap: if the higher thread ends before the lower thread starts,
                // both threads swap all of their properties.
                // -------------------------------------------------------------------------------------
                if (stHigher.GetStopDate() <= stLower.GetStartDate())
                {
                    // A full copy is taken first because stHigher's fields are overwritten before
                    // they are handed to stLower.
                    ScheduleThread stTempHigher = new ScheduleThread(stHigher, stHigher.StartDate, stHigher.StopDate);

                    // Set up the higher thread to Get the lower thread properties
                    stHigher.StartDate = Convert.ToDateTime(stLower.StartDate.ToString());
                    stHigher.StopDate = Convert.ToDateTime(stLower.StopDate.ToString());
                    stHigher.sThreadName = stLower.sThreadName;
                    stHigher.sType = stLower.sType;
                    stHigher.bDays = new bool[7];
                    for (int i = 0; i < stHigher.GetActiveDays().Length; i++)
                    {
                        stHigher.bDays[i] = stLower.bDays[i];
                    }
                    stHigher.cThreadColor = stLower.cThreadColor;
                    stHigher.iMessageCapacity = stLower.iMessageCapacity;
                    stHigher.iMessageNumber = stLower.iMessageNumber;
                    stHigher.iPriorityLevel = stLower.iPriorityLevel;
                    stHigher.iThreadID = stLower.iThreadID;
                    stHigher.bAlive = stLower.bAlive;

                    if (stLower.sMessageNames != null)
                    {
                        stHigher.sMessageNames = new string[stLower.sMessageNames.Length];
                        for (int i = 0; i < stLower.sMessageNames.Length; i++)
                        {
                            stHigher.sMessageNames[i] = stLower.sMessageNames[i];
                        }
                    }
                    // Set up the lower thread to Get the former higher thread properties
                    stLower.StartDate = Convert.ToDateTime(stTempHigher.StartDate.ToString());
                    stLower.StopDate = Convert.ToDateTime(stTempHigher.StopDate.ToString());
                    stLower.sThreadName = stTempHigher.sThreadName;
                    stLower.sType = stTempHigher.sType;
                    stLower.bDays = new bool[7];
                    for (int i = 0; i < stLower.GetActiveDays().Length; i++)
                    {
                        stLower.bDays[i] = stTempHigher.bDays[i];
                    }
                    stLower.cThreadColor = stTempHigher.cThreadColor;
                    stLower.iMessageCapacity = stTempHigher.iMessageCapacity;
                    stLower.iMessageNumber = stTempHigher.iMessageNumber;
                    stLower.iPriorityLevel = stTempHigher.iPriorityLevel;
                    stLower.iThreadID = stTempHigher.iThreadID;
                    stLower.bAlive = stTempHigher.bAlive;

                    if (stTempHigher.sMessageNames != null)
                    {
                        stLower.sMessageNames = new string[stTempHigher.sMessageNames.Length];
                        for (int i = 0; i < stTempHigher.sMessageNames.Length; i++)
                        {
                            stLower.sMessageNames[i] = stTempHigher.sMessageNames[i];
                        }
                    }
                }
            }
            else if (no_joy_event_case)
            {
                // -------------------------------------------------------------------------------------
                // One thread lies completely inside the other: the outer remainder takes over the
                // properties of the other thread, and the combined span is returned.
                // -------------------------------------------------------------------------------------
                if (startingThreadHigh)
                {
                    // Here the outer remainder pieces take the other thread's attributes by
                    // reference, so bDays and sMessageNames arrays become shared between both
                    // threads and a later change to one shows in the other.
                    stHigher.sThreadName = stLower.sThreadName;
                    stHigher.sType = stLower.sType;
                    stHigher.bDays = stLower.bDays;
                    stHigher.cThreadColor = stLower.cThreadColor;
                    stHigher.iMessageCapacity = stLower.iMessageCapacity;
                    stHigher.iMessageNumber = stLower.iMessageNumber;
                    stHigher.iPriorityLevel = stLower.iPriorityLevel;
                    stHigher.iThreadID = stLower.iThreadID;
                    stHigher.sMessageNames = stLower.sMessageNames;
                    // The returned combined thread gets ID 0 and priority 0, as do all combined
                    // spans built by this operator.
                    stRemainder = new ScheduleThread(dtReturn_StartDateTime, dtReturn_StopDateTime, sReturn_MessageName, 0,
                        0, sReturn_Type, cReturn_ThreadColor, sReturn_MessageList);
                }
                else
                {
                    stLower.sThreadName = stHigher.sThreadName;
                    stLower.sType = stHigher.sType;
                    stLower.bDays = stHigher.bDays;
                    stLower.cThreadColor = stHigher.cThreadColor;
                    stLower.iMessageCapacity = stHigher.iMessageCapacity;
                    stLower.iMessageNumber = stHigher.iMessageNumber;
                    stLower.iPriorityLevel = stHigher.iPriorityLevel;
                    stLower.iThreadID = stHigher.iThreadID;
                    stLower.sMessageNames = stHigher.sMessageNames;
                    stRemainder = new ScheduleThread(dtReturn_StartDateTime, dtReturn_StopDateTime, sReturn_MessageName, 0,
                        0, sReturn_Type, cReturn_ThreadColor, sReturn_MessageList);
                }
            }
            else if (happy_event_case)
            {
                // Identical spans: nothing is returned, the combined data is written into stLower
                // and stHigher is marked dead.
                if (!equal_start_case && !equal_stop_case)
                {
                    // Set the lower thread with MessageName of: stHigher + sep + stLower
                    stLower.sThreadName = sReturn_MessageName;
                    // Set the lower thread with .EX if either thread is exclusive priority - set this thread to added, otherwise
                    stLower.sType = sReturn_Type;
                    // Set the lower thread to the color combined from the higher and lower priority threads
                    stLower.cThreadColor = cReturn_ThreadColor;
                    stLower.iPriorityLevel = 0;
                    stLower.iThreadID = 0;
                    // Set up the combined names array
                    stLower.sMessageNames = sReturn_MessageList;

                    // No other return ScheduleThread
                    stRemainder = null;

                    // Disable the higher thread, as it is fully merged into the lower thread
                    stHigher.bAlive = false;
                }
                else if (equal_start_case)
                {
                    if (remainder_reassignable_to_low)
                    {
                        // The higher thread covered exactly the combined span, so it is retired
                        // and the new combined thread replaces it; stLower already holds the
                        // remainder.
                        stRemainder = new ScheduleThread(dtReturn_StartDateTime, dtReturn_StopDateTime, sReturn_MessageName, 0,
                            0, sReturn_Type, cReturn_ThreadColor, sReturn_MessageList);
                        stHigher.bAlive = false;
                    }
                    else
                    {
                        // stHigher is the trimmed remainder and stays alive, while stLower (the
                        // shorter span) is turned into the combined one in place.
                        stLower.sThreadName = sReturn_MessageName;
                        stLower.sType = sReturn_Type;
                        stLower.cThreadColor = cReturn_ThreadColor;
                        stLower.iPriorityLevel = 0;
                        stLower.iThreadID = 0;
                        stLower.sMessageNames = sReturn_MessageList;
                        stHigher.bAlive = true;
                        stRemainder = null;
                    }
                }
                else if (equal_stop_case)
                {
                    if (remainder_reassignable_to_low)
                    {
                        stRemainder = new ScheduleThread(dtReturn_StartDateTime, dtReturn_StopDateTime, sReturn_MessageName, 0,
                            0, sReturn_Type, cReturn_ThreadColor, sReturn_MessageList);
                        stHigher.bAlive = false;
                    }
                    else
                    {
                        // stLower now covers the head piece and takes stHigher's attributes by
                        // reference; stHigher is retired and the combined span is returned
                        // instead.
                        stLower.sThreadName = stHigher.sThreadName;
                        stLower.sType = stHigher.sType;
                        stLower.bDays = stHigher.bDays;
                        stLower.cThreadColor = stHigher.cThreadColor;
                        stLower.iMessageCapacity = stHigher.iMessageCapacity;
                        stLower.iMessageNumber = stHigher.iMessageNumber;
                        stLower.iPriorityLevel = stHigher.iPriorityLevel;
                        stLower.iThreadID = stHigher.iThreadID;
                        stLower.sMessageNames = stHigher.sMessageNames;
                        stRemainder = new ScheduleThread(dtReturn_StartDateTime, dtReturn_StopDateTime, sReturn_MessageName, 0,
                            0, sReturn_Type, cReturn_ThreadColor, sReturn_MessageList);
                        stHigher.bAlive = false;
                    }
                }
            }
            else
            {
                // Partial overlap: return the combined span
                stRemainder = new ScheduleThread(dtReturn_StartDateTime, dtReturn_StopDateTime, sReturn_MessageName, 0,
                    0, sReturn_Type, cReturn_ThreadColor, sReturn_MessageList);
            }

            return stRemainder;
        }

        // <summary>
        // The swap portion, in a more abstract way ("canned" as a method) performing schedule thread 
        // reassignments.
        // </summary>
        public static void Swap(ScheduleThread stLower, ScheduleThread stHigherExclusive)
        {
            // The copy must come first because stHigherExclusive is overwritten before its old
            // values are written into stLower.
            ScheduleThread stTempExclusive = new ScheduleThread(stHigherExclusive,
                        stHigherExclusive.StartDate, stHigherExclusive.StopDate);

            stHigherExclusive.StartDate = Convert.ToDateTime(stLower.StartDate.ToString());
            stHigherExclusive.StopDate = Convert.ToDateTime(stLower.StopDate.ToString());
            stHigherExclusive.sThreadName = stLower.sThreadName;
            stHigherExclusive.sType = stLower.sType;
            stHigherExclusive.bDays = new bool[7];
            for (int i = 0; i < stHigherExclusive.GetActiveDays().Length; i++)
            {
                stHigherExclusive.bDays[i] = stLower.bDays[i];
            }
            stHigherExclusive.cThreadColor = stLower.cThreadColor;
            stHigherExclusive.iMessageCapacity = stLower.iMessageCapacity;
            stHigherExclusive.iMessageNumber = stLower.iMessageNumber;
            stHigherExclusive.iPriorityLevel = stLower.iPriorityLevel;
            stHigherExclusive.iThreadID = stLower.iThreadID;
            stHigherExclusive.bAlive = stLower.bAlive;

            if (stLower.sMessageNames == null)
            {
                stLower.sMessageNames = new string[0];
            }

            stHigherExclusive.sMessageNames = new string[stLower.sMessageNames.Length];
            for (int i = 0; i < stLower.sMessageNames.Length; i++)
            {
                stHigherExclusive.sMessageNames[i] = stLower.sMessageNames[i];
            }

            stLower.StartDate = Convert.ToDateTime(stTempExclusive.StartDate.ToString());
            stLower.StopDate = Convert.ToDateTime(stTempExclusive.StopDate.ToString());
            stLower.sThreadName = stTempExclusive.sThreadName;
            stLower.sType = stTempExclusive.sType;
            stLower.bDays = new bool[7];
            for (int i = 0; i < stLower.GetActiveDays().Length; i++)
            {
                stLower.bDays[i] = stTempExclusive.bDays[i];
            }
            stLower.cThreadColor = stTempExclusive.cThreadColor;
            stLower.iMessageCapacity = stTempExclusive.iMessageCapacity;
            stLower.iMessageNumber = stTempExclusive.iMessageNumber;
            stLower.iPriorityLevel = stTempExclusive.iPriorityLevel;
            stLower.iThreadID = stTempExclusive.iThreadID;
            stLower.bAlive = stTempExclusive.bAlive;

            if (stTempExclusive.sMessageNames == null)
            {
                stTempExclusive.sMessageNames = new string[0];
            }

            stLower.sMessageNames = new string[stTempExclusive.sMessageNames.Length];
            for (int i = 0; i < stTempExclusive.sMessageNames.Length; i++)
            {
                stLower.sMessageNames[i] = stTempExclusive.sMessageNames[i];
            }
        }
		
        // <summary>
        // Setter for the painted length of the schedule thread.
        // </summary>
        public void SetLength(int NewLength)
        {
            iLength = NewLength;
        }
        
        // <summary>
        // and the quick getter too.
        // </summary>
        public int GetLength()
        {
            return this.iLength;
        }

        // <summary>
        // And also the x/y maintentained for the schedule thread -- in this way, there
        // is no need to pass a panel object of any kind.
        // </summary>
        public void SetXPosition(int NewXPos)
        {
            this.iXPosition = NewXPos;
        }

        // <summary>
        // Getter set for x/y positioning
        // </summary>
        public int GetXPosition()
        {
            return this.iXPosition;
        }

        // <summary>
        // Setter set for x/y positioning
        // </summary>
        public void SetYPosition(int NewYPos)
        {
            this.iYPosition = NewYPos;
        }
		
        // <summary>
        // Getter complement for x/y positioning
        // </summary>
        public int GetYPosition()
        {
            return this.iYPosition;
        }
		
        // <summary>
        // Whether the schedule thread is shown or hidden without removing it from the list.
        // </summary>
        public bool Visible()
        {
            return this.bVisible;
        }

        public void Visible(bool SetVisibility)
        {
            this.bVisible = SetVisibility;
        }
    }
}
