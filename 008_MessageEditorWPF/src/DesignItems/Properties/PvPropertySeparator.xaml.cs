/*
 * Shows a header text beside a rectangle and an expander, letting callers set the header, show or
 * collapse the expander, and apply one brush to the text and rectangle together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MessageEditor_WPF.DesignItems.Properties
{
	/// <summary>
	/// Interaction logic for PvPropertySeparator.xaml
	/// </summary>
	public partial class PvPropertySeparator : UserControl
	{
		public bool IsExpanderShowing
		{
			get
			{
				// Only Visible reads as true, so an expander set to Hidden elsewhere also reports
				// false.
				if( expander.Visibility == Visibility.Visible )
					return true;
				else
					return false;
			}
			set
			{
				if( value == true )
					expander.Visibility = Visibility.Visible;
				else
					expander.Visibility = Visibility.Collapsed;
			}
		}

		public String Header
		{
			get
			{
				return textBlockHeader.Text;
			}
			set
			{
				textBlockHeader.Text = value;
			}
		}

		public Brush MainForground
		{
			// The getter returns only the text's brush, even if the rectangle was recoloured
			// directly.
			get { return textBlockHeader.Foreground; }
			set {
				textBlockHeader.Foreground = value;
				rectangle1.Fill = value;
				rectangle1.Stroke = value;
			}
		}

		public PvPropertySeparator()
		{
			InitializeComponent();
		}
	}
}
