/*
 * A storyboard template that does nothing. It initializes with a null target control, and its
 * save, load, build and clear overrides are all empty, so it never adds animations or writes tags.
 */
using FileInterface;
using MessageEditor_WPF.DesignItems;
using System.Windows;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    internal class Empty : StoryboardTemplate
    {
        public Empty()
        {
            InitializeStoryboardTemplate(null);
        }

        #region SaveLoad
        public override void SaveToConfigStream(TagReader Reader) { }
        protected override void LoadStoryboardFromConfigStream(TagReaderDataTypes Reader) { }
        #endregion

        #region Override Methods
        protected override void CreateAnimation() { }
        protected override void ClearAnimation() { }
        #endregion
    }
}
