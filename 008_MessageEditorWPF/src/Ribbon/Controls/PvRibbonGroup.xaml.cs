using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.Ribbon.Controls
{
	public class PvRibbonGroup : ItemsControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title",
			typeof(string),
			typeof(PvRibbonGroup),
			new PropertyMetadata("Group"));
		[System.ComponentModel.Category("Common")]
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public PvRibbonGroup()
		{
			// Looks up the theme style keyed by this type; without it the plain ItemsControl look
			// is used.
			this.DefaultStyleKey = typeof(PvRibbonGroup);
		}
	}
}
