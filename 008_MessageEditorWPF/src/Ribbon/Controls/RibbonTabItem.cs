/*
 * A TabItem with an IsContextual flag, false by default, held as a dependency property so styles
 * and bindings can react to it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MessageEditor_WPF.Ribbon.Controls
{
	public class RibbonTabItem : TabItem
	{
		public static readonly DependencyProperty IsContextualProperty = DependencyProperty.Register(
			"IsContextual",
			typeof(bool),
			typeof(RibbonTabItem),
			new PropertyMetadata(false)
		);

		[Category("Common")]
		public bool IsContextual
		{
			get { return (bool)GetValue(IsContextualProperty); }
			set { SetValue(IsContextualProperty, value); }
		}

	}

}
