/*
 * Relays clicks from the animation buttons in the ribbon's XAML as one bubbling
 * AnimationItemClicked event.
 */
using System.Windows;

using MessageEditor_WPF.Ribbon.Controls;

namespace MessageEditor_WPF.Ribbon
{
	public partial class RibbonControl
	{
		private static readonly RoutedEvent AnimationItemClickedEvent = EventManager.RegisterRoutedEvent(
			"AnimationItemClicked",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(RibbonControl));

		public event RoutedEventHandler AnimationItemClicked
		{
			add { AddHandler(AnimationItemClickedEvent, value); }
			remove { RemoveHandler(AnimationItemClickedEvent, value); }
		}

		public RibbonControl()
		{
			this.InitializeComponent();
		}

		private void buttonAnimation_Click(object sender, RoutedEventArgs e)
		{
			// Passing sender sets the clicked button as the event's Source, so handlers can tell
			// which animation item was chosen.
			RaiseEvent(new RoutedEventArgs(RibbonControl.AnimationItemClickedEvent, sender));
		}
	}
}
