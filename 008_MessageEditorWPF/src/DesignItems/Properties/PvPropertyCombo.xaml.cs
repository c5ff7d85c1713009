/*
 * Shows a titled combo box as a property editor and reports changes through the bubbling
 * OnValueCommit event, with this control as the source. The event fires from two paths: each
 * SelectionChanged of the combo box and each set of Value. ItemsSource and MyComboBox expose the
 * inner combo box so the caller can fill and style it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.DesignItems.Properties
{
    /// <summary>
    /// Interaction logic for PvPropertyCombo.xaml
    /// </summary>
    public partial class PvPropertyCombo : UserControl
    {
        private static readonly RoutedEvent ValueCommitedEvent =
            EventManager.RegisterRoutedEvent("OnValueCommit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PvPropertyCombo));
        public event RoutedEventHandler OnValueCommit
        {
            add { AddHandler(ValueCommitedEvent, value); }
            remove { RemoveHandler(ValueCommitedEvent, value); }
        }
        public Object Value
        {
            get { return this.comboBox.SelectedItem; }
            // Raises the commit even when the item is unchanged. When the item does change,
            // SelectionChanged raises it too, so listeners see it twice.
            set { comboBox.SelectedItem = value; RoutedEventArgs args = new RoutedEventArgs(PvPropertyCombo.ValueCommitedEvent, this); this.RaiseEvent(args); }
        }
        public string Header
        {
            get { return textBlockTitle.Text; }
            set { textBlockTitle.Text = value; }
        }
        /// <summary>
        /// Slipt the width of the item to adjust the perfrated columns
        /// </summary>
        public double SetPixelWidth
        {
            set
            {
                // Sets the first layout column to a fixed pixel width. GetHeaderWidth gives the
                // title's ActualWidth, which stays 0 until the control has been laid out.
                this.RootLayout.ColumnDefinitions[0].Width = new GridLength(value);
            }
        }
        /// <summary>
        /// Get the desired with
        /// </summary>
        public double GetHeaderWidth
        {
            get { return this.textBlockTitle.ActualWidth; }
        }
        public System.Collections.IEnumerable ItemsSource
        {
            get { return this.comboBox.ItemsSource; }
            set { this.comboBox.ItemsSource = value; }
        }
        public ComboBox MyComboBox
        {
            get { return this.comboBox; }
        }

        public UserControl Owner
        {
            get;
            protected set;
        }
        public PvPropertyCombo(UserControl Owner)
        {
            InitializeComponent();
            this.Owner = Owner;
            this.comboBox.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
        }

        void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(PvPropertyCombo.ValueCommitedEvent, this);
            this.RaiseEvent(args);
        }
    }
}
