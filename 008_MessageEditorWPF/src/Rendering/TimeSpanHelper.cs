/*
 * Represents time spans flagged as animated or static and resolves overlaps between them.
 * MergeIfOverlap compares two spans: spans of the same kind are joined into their union, while for
 * mixed kinds the animated span is kept whole and the static one is cut around it, which modifies
 * the arguments. MergeOverlap applies this across a list and replaces the list's contents with the
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MessageEditor_WPF.Rendering
{
    public class TimeSpanHelper
    {
        /// <summary>
        /// Setting EndTime keeps BeginTime and changes Duration, so BeginTime must be set first
        /// when building a span.
        /// </summary>
        public TimeSpan EndTime { get { return BeginTime + Duration; }
            set { Duration = value - BeginTime; }
        }
        public TimeSpan BeginTime;
        public TimeSpan Duration;
        public bool Animated;

        /// <summary>
        /// Returns null when the spans do not overlap (touching ends count as no overlap) and an
        /// empty list when either argument is null. Otherwise it returns one to three spans,
        /// earliest-starting piece first. Examples: static 0–10 s with animated 4–6 s gives static
        /// 0–4, animated 4–6, static 6–10; animated 0–5 s with static 3–8 s gives animated 0–5,
        /// static 5–8.
        /// </summary>
        public static List<TimeSpanHelper> MergeIfOverlap(TimeSpanHelper tsh1, TimeSpanHelper tsh2)
        {
            List<TimeSpanHelper> lNewTSHs = new List<TimeSpanHelper>();
            if (tsh1 != null && tsh2 != null)
            {
                // Is It Horizontally Oriented?
                if (tsh1.BeginTime <= tsh2.BeginTime)
                {
                    // Do they overlap?
                    if (tsh1.EndTime <= tsh2.BeginTime)
                    {
                        lNewTSHs = null;
                    }
                    else
                    {
                        // Same-kind spans become one new span from the earlier start to the later
                        // of the two ends.
                        if (tsh1.Animated && tsh2.Animated)
                        {
                            TimeSpanHelper tshNew = new TimeSpanHelper();
                            tshNew.Animated = true;
                            tshNew.BeginTime = tsh1.BeginTime;
                            if (tsh1.EndTime > tsh2.EndTime)
                            {
                                tshNew.Duration = tsh1.EndTime - tshNew.BeginTime;
                            }
                            else
                            {
                                tshNew.Duration = tsh2.EndTime - tshNew.BeginTime;
                            }
                            lNewTSHs.Add(tshNew);
                        }
                        else if(!tsh1.Animated && !tsh2.Animated)
                        {
                            TimeSpanHelper tshNew = new TimeSpanHelper();
                            tshNew.Animated = false;
                            tshNew.BeginTime = tsh1.BeginTime;
                            if (tsh1.EndTime > tsh2.EndTime)
                            {
                                tshNew.Duration = tsh1.EndTime - tshNew.BeginTime;
                            }
                            else
                            {
                                tshNew.Duration = tsh2.EndTime - tshNew.BeginTime;
                            }
                            lNewTSHs.Add(tshNew);
                        }
                        else if(tsh1.Animated)
                        {
                            tsh2.Duration = tsh2.EndTime - tsh1.EndTime;
                            tsh2.BeginTime = tsh1.EndTime;
                            lNewTSHs.Add(tsh1);
                            if (tsh2.Duration.TotalMilliseconds > 0)
                            {
                                lNewTSHs.Add(tsh2);
                            }
                        }
                        else
                        {
                            // if there is overhang on the right side, we need an extra divider.
                            if (tsh1.EndTime > tsh2.EndTime)
                            {
                                // Earlier span static: it is cut at the animated span's start, and
                                // the part beyond the animated end becomes a new static span. That
                                // part is built first because it needs tsh1's original end.
                                TimeSpanHelper CreatedHelper = new TimeSpanHelper();
                                CreatedHelper.Animated = false;
                                CreatedHelper.BeginTime = tsh2.EndTime;
                                CreatedHelper.EndTime = tsh1.EndTime;

                                tsh1.EndTime = tsh2.BeginTime;
                                if (tsh1.Duration.TotalMilliseconds > 0)
                                {
                                    lNewTSHs.Add(tsh1);
                                }

                                lNewTSHs.Add(tsh2);
                                if (CreatedHelper.Duration.TotalMilliseconds > 0)
                                {
                                    lNewTSHs.Add(CreatedHelper);
                                }
                            }
                            // otherwise we process normally.
                            else
                            {
                                // No overhang: only the static part before the animated span
                                // survives, and it is dropped if it has no length.
                                tsh1.EndTime = tsh2.BeginTime;
                                if (tsh1.Duration.TotalMilliseconds > 0)
                                {
                                    lNewTSHs.Add(tsh1);
                                }

                                lNewTSHs.Add(tsh2);
                            }
                        }
                    }
                }
                else if (tsh2.BeginTime <= tsh1.BeginTime)
                {
                    // Do they overlap?
                    if (tsh2.EndTime <= tsh1.BeginTime)
                    {
                        lNewTSHs = null;
                    }
                    else
                    {
                        // Same-kind cases start the union at tsh2, the earlier span here.
                        if (tsh1.Animated && tsh2.Animated)
                        {
                            TimeSpanHelper tshNew = new TimeSpanHelper();
                            tshNew.Animated = true;
                            tshNew.BeginTime = tsh2.BeginTime;
                            if (tsh1.EndTime > tsh2.EndTime)
                            {
                                tshNew.Duration = tsh1.EndTime - tshNew.BeginTime;
                            }
                            else
                            {
                                tshNew.Duration = tsh2.EndTime - tshNew.BeginTime;
                            }
                            lNewTSHs.Add(tshNew);
                        }
                        else if (!tsh1.Animated && !tsh2.Animated)
                        {
                            TimeSpanHelper tshNew = new TimeSpanHelper();
                            tshNew.Animated = false;
                            tshNew.BeginTime = tsh2.BeginTime;
                            if (tsh1.EndTime > tsh2.EndTime)
                            {
                                tshNew.Duration = tsh1.EndTime - tshNew.BeginTime;
                            }
                            else
                            {
                                tshNew.Duration = tsh2.EndTime - tshNew.BeginTime;
                            }
                            lNewTSHs.Add(tshNew);
                        }
                        else
                        {
                            // For mixed kinds the arguments are swapped so the code below,
                            // identical to the first branch, can treat tsh1 as the earlier span.
                            TimeSpanHelper temp = tsh1;
                            tsh1 = tsh2;
                            tsh2 = temp;

                            if (tsh1.Animated)
                            {
                                tsh2.Duration = tsh2.EndTime - tsh1.EndTime;
                                tsh2.BeginTime = tsh1.EndTime;
                                lNewTSHs.Add(tsh1);
                                if (tsh2.Duration.TotalMilliseconds > 0)
                                {
                                    lNewTSHs.Add(tsh2);
                                }
                            }
                            else
                            {
                                // if there is overhang on the right side, we need an extra divider.
                                if (tsh1.EndTime > tsh2.EndTime)
                                {
                                    TimeSpanHelper CreatedHelper = new TimeSpanHelper();
                                    CreatedHelper.Animated = false;
                                    CreatedHelper.BeginTime = tsh2.EndTime;
                                    CreatedHelper.EndTime = tsh1.EndTime;

                                    tsh1.EndTime = tsh2.BeginTime;
                                    if (tsh1.Duration.TotalMilliseconds > 0)
                                    {
                                        lNewTSHs.Add(tsh1);
                                    }

                                    lNewTSHs.Add(tsh2);
                                    if (CreatedHelper.Duration.TotalMilliseconds > 0)
                                    {
                                        lNewTSHs.Add(CreatedHelper);
                                    }
                                }
                                // otherwise we process normally.
                                else
                                {
                                    tsh1.EndTime = tsh2.BeginTime;
                                    if (tsh1.Duration.TotalMilliseconds > 0)
                                    {
                                        lNewTSHs.Add(tsh1);
                                    }

                                    lNewTSHs.Add(tsh2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lNewTSHs = null;
                }
            }

            return lNewTSHs;
        }

        /// <summary>
        /// Reworks the list in place. Its items move to a pending list, and each pass takes the
        /// first pending span as the candidate and compares it with every other pending span
        /// through MergeIfOverlap. A merge into one replaces the candidate and restarts the scan; a
        /// split keeps the first piece as the candidate and appends the rest to pending. The
        /// candidate goes back into lHelper once the scan reaches the end. Null and one-item lists
        /// are left unchanged.
        /// </summary>
        public static void MergeOverlap(List<TimeSpanHelper> lHelper)
        {
            if (lHelper != null)
            {
                if (lHelper.Count > 1)
                {
                    List<TimeSpanHelper> lTimeSpansLeftToOrder = new List<TimeSpanHelper>();
                    int x = 0;
                    while (x < lHelper.Count)
                    {
                        lTimeSpansLeftToOrder.Add(lHelper[x++]);
                    }

                    lHelper.Clear();

                    while (lTimeSpansLeftToOrder.Count > 0)
                    {
                        x = 0;
                        List<TimeSpanHelper> lTemp = null;
                        TimeSpanHelper tshToAdd = lTimeSpansLeftToOrder[0];

                        lTimeSpansLeftToOrder.RemoveAt(0);
                        if (lTimeSpansLeftToOrder.Count >= 1)
                        {
                            while (x < lTimeSpansLeftToOrder.Count)
                            {
                                TimeSpanHelper tshToMerge = lTimeSpansLeftToOrder[x];

                                lTemp = MergeIfOverlap(tshToAdd, tshToMerge);
                                // No overlap: move on to the next pending span.
                                if (lTemp == null)
                                {
                                    x++;
                                }
                                else if (lTemp.Count == 1) // If Merged into 1, remove both, replace with 1.
                                {
                                    // x goes back to the start after a merge, because the grown span
                                    // may now overlap entries that were skipped earlier.
                                    lTimeSpansLeftToOrder.RemoveAt(x);
                                    tshToAdd = lTemp[0]; // Reset the current TSH: it has not been added yet.
                                    x = 0;
                                }
                                else if (lTemp.Count == 2) // If Merged into 2, remove old from LL, replace the get new.
                                {
                                    // x stays put because RemoveAt shifted the next pending span
                                    // into that slot; the appended piece is met at the end of the
                                    // scan.
                                    tshToAdd = lTemp[0];
                                    lTimeSpansLeftToOrder.RemoveAt(x);
                                    lTimeSpansLeftToOrder.Add(lTemp[1]);
                                }
                                else if (lTemp.Count == 3) // If Merged into 3, remove old from LL, replace the get new
                                {
                                    // Three pieces come from a static span cut around an animated
                                    // one; the middle and last go back to pending.
                                    tshToAdd = lTemp[0];
                                    lTimeSpansLeftToOrder.RemoveAt(x);
                                    lTimeSpansLeftToOrder.Add(lTemp[1]);
                                    lTimeSpansLeftToOrder.Add(lTemp[2]);
                                }

                                // If its been done updating, add it to the ordered lists.
                                if (x == lTimeSpansLeftToOrder.Count)
                                {
                                    // Reached when x has passed every pending span, including
                                    // right after a merge empties the pending list, where x and
                                    // the count are both 0.
                                    lHelper.Add(tshToAdd);
                                    break;
                                }
                            }
                        }
                        else // If there is only 1, add it.
                        {
                            lHelper.Add(tshToAdd);
                        }
                    }
                }
            }
        }
    }
}
