/*
 * Contract for a control that keeps a list of storyboard templates, reports its timing, and is
 * driven to a given moment through UpdateTime; AnimationListChanged is its event for list edits.
 */
using System;
using MessageEditor_WPF.AnimationItems;
using System.Windows;

namespace MessageEditor_WPF.DesignItems
{
    public interface IPvAnimatedUserControl
    {
        void AddStoryboardTemplate(StoryboardTemplate StoryboardTemplate);
        void RemoveStoryboardTemplate(StoryboardTemplate StoryboardTemplate);
        StoryboardTemplate[] GetStoryboardTemplates();

        bool HasAnimation { get; }
        /// <summary>
        /// Nullable, so an implementer can report no begin time at all.
        /// </summary>
        TimeSpan? BeginTime { get; }
        TimeSpan Duration { get; }

        void UpdateTime(TimeSpan CurrentTime);

        event RoutedEventHandler AnimationListChanged;
    }
}
