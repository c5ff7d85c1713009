using System.Windows;

namespace MessageEditor_WPF.Ribbon.ContextMenus
{
	/// <summary>
	/// Interaction logic for PvRibbonContextMenuLiveDataTypes.xaml
	/// </summary>
	public partial class PvRibbonContextMenuLiveDataTypes : Window
	{
		/// <summary>
		/// Borderless, taskbar-less pop-up that sizes to its time, date and temperature buttons.
		/// </summary>
		public PvRibbonContextMenuLiveDataTypes()
		{
			InitializeComponent();
		}
	}
}
