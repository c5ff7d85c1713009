using System.Windows;
using System.Windows.Controls;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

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
			// Looks up the theme style keyed by this type (Themes/Generic.xaml), which gives the
			// group its template.
			this.DefaultStyleKey = typeof(PvRibbonGroup);
		}
	}
}
