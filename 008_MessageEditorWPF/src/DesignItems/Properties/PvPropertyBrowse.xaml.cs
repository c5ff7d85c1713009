using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

//Other References
using System.IO;
using Microsoft.Win32;
using GUIElements;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyBrowse.xaml
    /// </summary>
    public partial class PvPropertyBrowse : UserControl, IisProperty
    {
        /// <summary>
        /// This uses the same event name as the sibling controls; the owner type keeps the
        /// registration distinct.
        /// </summary>
        private static readonly RoutedEvent ValueCommitedEvent = EventManager.RegisterRoutedEvent("OnValueCommit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyBrowse));

        /// <summary>
        /// Event that is Fired when the value has been locked in
        /// </summary>
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }

        /// <summary>
        /// Header
        /// </summary>
        public string Header
        {
            get
            {
                return textBlockTitle.Text;
            }
            set
            {
                textBlockTitle.Text = value;
            }
        }

        /// <summary>
        /// Value should be a string path
        /// </summary>
        public object Value
        {
            get
            {
                // The displayed text is the value, so after a rejected set this keeps returning
                // the last accepted path.
                return textBoxValue.Text;
            }
            set
            {
                //Quickly checks if the opbject is a string that is a file.
                if (
                        (value as string != null) &&      //Determines if the object is a string.
                        (File.Exists(value as string))    //Determines if a file exists at that path.
                    )
                {
                    // Only a string naming an existing file is accepted. Null, other types,
                    // directories and missing paths leave the text unchanged without an error.
                    textBoxValue.Text = (string)value;
                    textBoxValue.ToolTip = "Full Path: '" + (string)value + "'";
                }

                // This runs even when the set was rejected, so the end of a long path (the file
                // name) stays in view behind the hidden scrollbar.
                scrollViewer.ScrollToRightEnd();
            }
        }

        /// <summary>
        /// This behaves the same as assigning Value: bad input is dropped silently and no commit
        /// event is raised.
        /// </summary>
        public void SafeSet(object obj)
        {
            //No error trapping.
            Value = obj;
        }

        /// <summary>
        /// How much width for Header / Viewer
        /// </summary>
        public double SetPixelWidth { set { RootLayout.ColumnDefinitions[0].Width = new GridLength(value); } }

        /// <summary>
        /// Returns the amount of pixels the text block requires to view.
        /// </summary>
        public double GetHeaderWidth { get { return textBlockTitle.ActualWidth; } }

        /// <summary>
        /// Gets/Sets the owner User Control
        /// </summary>
        public UserControl MyOwner
        {
            get;
            protected set;
        }

        /// <summary>
        /// Directory where to open file dialog
        /// </summary>
        public string InitialDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// File filter to use open file dialog with
        /// </summary>
        public string FileFilter
        {
            get;
            set;
        }

        /// <summary>
        /// Default value wether to allow multiple selection
        /// </summary>
        public Boolean Multiselect
        {
            get;
            set;
        }

        /// <summary>
        /// Filter index to use for dialog
        /// </summary>
        public int FilterIndex
        {
            get;
            set;
        }
        /// <summary>
        /// Dialog title
        /// </summary>
        public string DialogTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="MyControl">Parent User Control</param>
        public PvPropertyBrowse(UserControl MyControl)
        {
            InitializeComponent();

            this.MyOwner = MyControl;
        }

        /// <summary>
        /// Clicked to open the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set directory, filter and title of the dialog 
            dlg.InitialDirectory = this.InitialDirectory;
            // OpenFileDialog needs the filter as "Description|pattern" pairs and throws on a
            // malformed string.
            dlg.Filter = this.FileFilter;
            // OpenFileDialog counts FilterIndex from 1.
            dlg.FilterIndex = this.FilterIndex;
            // Even with multiselect on, only FileName, the first chosen file, is taken below.
            dlg.Multiselect = this.Multiselect;
            dlg.Title = DialogTitle;

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name and display in a TextBox 
            if (result.Value == true)
            {
                // Take the selected path 
                Value = dlg.FileName;

                //Notify listeners of the new value
                RoutedEventArgs newEventArgs = new RoutedEventArgs(PvPropertyBrowse.ValueCommitedEvent, Value);
                // This is raised only when the dialog returns true. The args carry the chosen path
                // rather than the control as their source object.
                this.RaiseEvent(newEventArgs); 
            }
        }

        /// <summary>
        /// Auto initalizes a File Dialog forcing the use to pick their text value
        /// </summary>
        public void FocusProperty()
        {
            // button1_Click reads neither argument, so nulls are passed. The modal dialog blocks
            // until it is closed.
            button1_Click(null, null);
        }
    }

    /// <summary>
    /// This class is a basic file browser where you can always count on a File Selection.
    /// </summary>
    public class PvPropertyFileBrowser : IisProperty
    {
        /// <summary>
        /// This is only ever written by FocusProperty; assigning Value is ignored.
        /// </summary>
        private Object _value;
        /// <summary>
        /// The caller configures this dialog and it is reused on every FocusProperty call, so it
        /// keeps its previous selection and settings.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog MyDialog;

        /// <summary>
        /// Event is when the value of the control for user has been customized
        /// </summary>
        public event EventHandler OnValueCommited;

        /// <summary>
        /// Returns what has been selected in the dialog.
        /// </summary>
        public Object Value
        {
            get { return _value; }
            set { }
        }

        /// <summary>
        /// These members exist only to satisfy IisProperty. This class is not a visual element, so
        /// nothing lays them out.
        /// </summary>
        public string Header { get; set; }

        public double SetPixelWidth { protected get; set; }
        public double GetHeaderWidth { get; protected set; }

        public UserControl MyOwner
        {
            get;
            protected set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myDialog">This is the Microsoft Open File Dialog</param>
        public PvPropertyFileBrowser(Microsoft.Win32.OpenFileDialog myDialog)
        {
            //Save for calling latrer
            this.MyDialog = myDialog;
        }

        /// <summary>
        /// SafeSet doesn't do anything
        /// </summary>
        /// <param name="SafeObject">Does not matter what is passed in since we don't do anything</param>
        public void SafeSet(object SafeObject) { }

        /// <summary>
        /// Auto initalizes a File Dialog forcing the use to pick their text value
        /// </summary>
        public void FocusProperty()
        {
            if (MyDialog.ShowDialog().Value)
            {
                // Value holds the dialog object itself, not a path; callers read FileName or
                // FileNames from it.
                _value = MyDialog;
                // With no subscribers, a successful pick only updates Value.
                if (OnValueCommited != null)
                {
                    OnValueCommited.Invoke(this, new EventArgs());
                }
            }
        }

    }
}
