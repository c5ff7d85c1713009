/*
 * Code-behind for a window that only builds its XAML-defined content and has no logic of its own.
 */
using Microsoft.Win32;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.DesignItems;
using System.Windows;
using System.Windows.Controls;
using MessageEditor_WPF.Ribbon.Controls;
using System.Windows.Media.Effects;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
	/// <summary>
	/// PvRibbonContextMenuResize.xaml の相互作用ロジック
	/// </summary>
	public partial class PvRibbonContextMenuResize : Window
	{
		public PvRibbonContextMenuResize()
		{
			// Loads the XAML layout.
			InitializeComponent();
		}
	}
}
