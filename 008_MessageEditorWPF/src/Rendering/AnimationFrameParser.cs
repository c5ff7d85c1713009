using System;
using System.Collections.Generic;
using System.Linq;

namespace MessageEditor_WPF.Rendering
{
    /// <summary>
    /// Builds the per-frame hold-time list that a render steps through. FPS is 1000/33, about 30.3
    /// frames per second, so one frame lasts 33 ms.
    /// </summary>
    internal static class AnimationFrameParser
    {
        public const double FPS = 1000d / 33d;
        
        /// <summary>
        /// Clamps animations to RenderTime duration
        /// </summary>
        /// <param name="lAnimations"></param>
        /// <param name="RenderTime"></param>
        /// <returns></returns>
        private static List<TimeSpanHelper> ClampAnimations(List<TimeSpanHelper> lAnimations, TimeSpanHelper RenderTime)
        {
            // Only spans that overlap RenderTime by a nonzero amount are kept. A span that only
            // touches an edge, such as one ending exactly at RenderTime.BeginTime, is dropped. A
            // null list gives an empty result.
            List<TimeSpanHelper> frames = new List<TimeSpanHelper>();

            if (lAnimations != null)
            {
                for (int i = 0; i < lAnimations.Count; i++) //animations overhumping the RenderTime are clamped
                {
                    TimeSpanHelper animation = lAnimations[i];

                    if (animation.EndTime > RenderTime.BeginTime && animation.BeginTime < RenderTime.EndTime) //handle clamps
                    {
                        if (animation.BeginTime < RenderTime.BeginTime) //if animation begin time is outbound, clamp inbound
                        {
                            animation.BeginTime = RenderTime.BeginTime;
                        }

                        if (animation.EndTime > RenderTime.EndTime) //if animation end time is outbound, clamp inbound
                        {
                            animation.EndTime = RenderTime.EndTime;
                        }

                        frames.Add(animation);
                    }
                }
            }
            return frames;
        }

        /// <summary>
        /// Generates a working frame timeline from layer animation start and end times
        /// </summary>
        /// <param name="RenderTime"></param>
        /// <param name="animations"></param>
        /// <returns></returns>
        public static List<FrameHoldTimeHelper> GenerateFrameTimeLine(
            TimeSpanHelper RenderTime,
            List<TimeSpanHelper> animations)
        {
            List<FrameHoldTimeHelper> frameTimeline = new List<FrameHoldTimeHelper>();
            // The backdrop is inserted at index 0 of the caller's own list, so that list must not
            // be null and this call changes it.
            List<TimeSpanHelper> safeFrameRateList = new List<TimeSpanHelper>();

            //Insert a backdrop for the entire render time, so that if there are only static image layers we still have a frame to hold each image for
            animations.Insert(0, new TimeSpanHelper
            {
                Animated = false,
                BeginTime = RenderTime.BeginTime,
                Duration = RenderTime.Duration,
            });

            //Clamp animations
            animations = ClampAnimations(animations, RenderTime);

            //Merge any overlap with animations and static images
            TimeSpanHelper.MergeOverlap(animations);

            //Step I: Produce timeline entries for each animated frame and hold times for static images (that are not supposed to animate)
            var frameRate = TimeSpan.FromTicks(Convert.ToInt64(10000000 / FPS));
            if (animations.Count > 0)
            {
                for (int i = 0; i < animations.Count; i++)
                {
                    TimeSpanHelper anim = animations[i];   

                    if (anim.Animated)
                    {
                        TimeSpan TL = anim.BeginTime;

                        // The end is inclusive. A span from 0 to 100 ms gives frames at 0, 33, 66
                        // and 99 ms, and a zero-length animated span still gives one frame.
                        while (TL <= anim.EndTime)
                        {
                            var frames = new FrameHoldTimeHelper();

                            frames.BeginTime = TL;
                            // This matches frameRate: 10,000,000 ticks / (1000/33) = 330,000
                            // ticks, or 33 ms per step.
                            frames.HoldTime = 33;
                            frameTimeline.Add(frames);

                            TL = TL.Add(frameRate);                            
                        }
                    }
                    else
                    {
                        var frame = new FrameHoldTimeHelper();
                            frame.BeginTime = anim.BeginTime;
                            // A static span becomes one frame held for its whole length, with
                            // fractional milliseconds truncated.
                            frame.HoldTime = (int)anim.Duration.TotalMilliseconds;
                            frameTimeline.Add(frame);
                    }
                }
            }
            else
            {
                // Reached only when clamping discarded every span, the backdrop included. The
                // whole render time then becomes one held frame.
                var frame = new FrameHoldTimeHelper();
                frame.BeginTime = RenderTime.BeginTime;
                frame.HoldTime = (int)RenderTime.Duration.TotalMilliseconds;
                frameTimeline.Add(frame);
            }
            return frameTimeline;
        }

    }
}
