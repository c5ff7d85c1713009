/*
 * A toolbox page that exposes a bubbling routed event through which added items are reported to
 * enclosing elements.
 */
using MessageEditor_WPF.Panes.Animation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;

namespace MessageEditor_WPF.Panes
{
    /// <summary>
    /// Interaction logic for Toolbox.xaml
    /// </summary>
    public partial class Toolbox : Page
    {
        /// <summary>
        /// The event is registered as "OnAddItem" with DesignItems.PvDesignItemType as its owner
        /// type, not Toolbox.
        /// </summary>
        private static readonly RoutedEvent NewItemToAddEvent = EventManager.RegisterRoutedEvent("OnAddItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignItems.PvDesignItemType));

        public event RoutedEventHandler OnAddItem
        {
            // Handlers are stored in the page's routed-event handler store rather than in a
            // delegate field.
            add { AddHandler(NewItemToAddEvent, value); }
            remove { RemoveHandler(NewItemToAddEvent, value); }
        }
        public Toolbox()
        {
            this.InitializeComponent();
            // Called after InitializeComponent so the XAML-named elements exist when items are
            // populated.
            PopulateItems();
        }

        private void PopulateItems()
        {
        }
    }
}
