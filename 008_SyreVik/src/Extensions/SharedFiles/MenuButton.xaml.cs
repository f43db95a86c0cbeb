/*
 * A user control whose click opens its context menu below the element that raised the click.
 * Default text, menu items and arrow margin are dependency properties, so XAML can bind them. The
 * constructor loads the XAML, then gives the context menu the control's own name scope. A context
 * menu sits outside the control's visual tree, so without this, names used inside the menu would
 * not resolve against the control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Extensions.SharedFiles
{
    /// <summary>
    /// Interaction logic for MenuButton.xaml
    /// </summary>
    public partial class MenuButton : UserControl
    {
        public MenuButton()
        {
            // Must run before the name-scope call, because it creates the contextMenu field from
            // the XAML.
            InitializeComponent();

            // http://stackoverflow.com/a/272751
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
        }

        /// <summary>
        /// Registered without metadata, so the default value is null.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(MenuButton));
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(IEnumerable<Control>), typeof(MenuButton));
        public IEnumerable<Control> MenuItems
        {
            get { return (IEnumerable<Control>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        /// <summary>
        /// No metadata is given, so the default is a zero Thickness.
        /// </summary>
        public static readonly DependencyProperty ArrowMarginProperty = DependencyProperty.Register("ArrowMargin", typeof(Thickness), typeof(MenuButton));
        public Thickness ArrowMargin
        {
            get { return (Thickness)GetValue(ArrowMarginProperty); }
            set { SetValue(ArrowMarginProperty, value); }
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast uses as, so a sender that is not a UIElement leaves the target null.
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.Placement = PlacementMode.Bottom;
            // Opened last, after target and placement are set, so the first show already appears
            // below the target.
            contextMenu.IsOpen = true;
        }
    }
}
