using Microsoft.Win32;
using MessageEditor_WPF.Dialogs;
using MessageEditor_WPF.DesignItems;
using MessageEditor_WPF.DesignItems.Buttons;
using MessageEditor_WPF.DesignItems.Shapes;
using MessageEditor_WPF.DesignItems.Texts;
using MessageEditor_WPF.DesignItems.Tables;
using MessageEditor_WPF.DesignItems.Pictures;
using MessageEditor_WPF.DesignItems.Voices;
using MessageEditor_WPF.DesignItems.Flash;
using MessageEditor_WPF.DesignItems.Movie;
using MessageEditor_WPF.PvLib;
using System.Windows;
using System.Windows.Controls;
using MessageEditor_WPF.Ribbon.Bitmaps;
using MessageEditor_WPF.Ribbon.Controls;
using System.Windows.Media.Effects;
using MessageEditor_WPF.Language;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
	/// <summary>
	/// PvRibbonContextMenuResize.xaml の相互作用ロジック
	/// </summary>
	public partial class PvRibbonContextMenuResize : Window
	{
		/// <summary>
		/// Only loads the XAML layout; the three stretch buttons get no Click handlers in this
		/// class.
		/// </summary>
		public PvRibbonContextMenuResize()
		{
			InitializeComponent();
		}
	}
}
