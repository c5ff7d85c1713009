/*
 * A window with no logic of its own beyond loading its XAML layout.
 */
using System.Windows;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
	public partial class PvRibbonContextMenuAlign : Window
	{
		public PvRibbonContextMenuAlign()
		{
			InitializeComponent();
		}
	}
}
