using System;
using System.Windows;
using MessageEditor_WPF.AnimationItems;

namespace MessageEditor_WPF.Dialogs
{
    /// <summary>
    /// Shows an animation template's own option controls; they change the template directly.
    /// </summary>
    public partial class EditAnimation : Window
    {
        public StoryboardTemplate MyStoryboardTemplate { get; private set; }

        public EditAnimation(StoryboardTemplate template)
        {
            InitializeComponent();

            MyStoryboardTemplate = template;
            Title = "Edit Animation - " + template.Title;
            textBlockTitle.Text = template.Title;
            textBlockDescription.Text = template.Description;
            foreach (UIElement control in template.GetConfigurationControls())
            {
                stackPanelOptions.Children.Add(control);
            }
            // The template keeps its controls, so they are handed back for the next window.
            Closed += EditAnimation_Closed;
        }

        private void EditAnimation_Closed(object sender, EventArgs e)
        {
            stackPanelOptions.Children.Clear();
        }
    }
}
