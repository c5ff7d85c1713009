using MessageEditor_WPF.DesignItems;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Scrolling text editor helper.  Basically the same as the text editor, except it asks for scrolling info.
    /// </summary>
    public class PvPropertyScrollingTextEditorHelper : IisProperty
    {
        /// <summary>
        /// The scrolling-text item whose text the dialog edits.
        /// </summary>
        public PvScrollingText MyParent
        {
            get;
            protected set;
        }

        public PvPropertyScrollingTextEditorHelper(PvScrollingText Parent)
        {
            this.MyParent = Parent;
        }
        #region IisProperty Members
        public void FocusProperty()
        {
            // Opens a modal dialog bound to MyTextProperty of the parent. The call blocks until
            // the dialog closes.
            MessageEditor_WPF.Dialogs.PvEditTextDialog MyDialog = new MessageEditor_WPF.Dialogs.PvEditTextDialog(this.MyParent, PvScrollingText.MyTextProperty);
            MyDialog.ShowDialog();
        }
        #endregion
    }
}
