/*
 * Edits one string-valued dependency property of any object through a text box. The dialog reads
 * the value when it loads, and only Accept writes the text back; Cancel closes and leaves the
 * value as it was.
 */
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.Dialogs
{
    public partial class PvEditTextDialog : Window
    {
        public bool Canceled { get; protected set; } 
        
        private DependencyObject DependencyObject { get; set; }
        private DependencyProperty DependencyProperty { get; set; }

        public PvEditTextDialog(DependencyObject DependencyObject, DependencyProperty DependencyProperty)
        {
            InitializeComponent();

            this.DependencyObject = DependencyObject;
            this.DependencyProperty = DependencyProperty;

            this.Loaded += PvEditTextDialog_Loaded;
        }

        void PvEditTextDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unhooks itself, so a later Loaded event cannot overwrite text the user
            // has already typed.
            this.Loaded -= PvEditTextDialog_Loaded;

            // The hard cast assumes the property holds a string. Any other type throws here.
            textBox1.Text = (string)DependencyObject.GetValue(DependencyProperty);
            textBox1.SelectAll();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            // The value is written straight to the target object before closing, so the change is
            // live even if the caller ignores the dialog.
            DependencyObject.SetValue(DependencyProperty, textBox1.Text);
            Close();
        }

    }
}
