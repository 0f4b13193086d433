// Stand-in for Silverlight's System.Windows.Controls on Windows Phone 7: the controls that the app's XAML
// and code use, holding their values; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        internal string State;
        // Each visual state's storyboard: the Visibility it gives named elements; and the base values of those it set.
        internal Dictionary<string, List<(string Target, Visibility Value)>> States;
        internal readonly Dictionary<UIElement, Visibility> Animated = new Dictionary<UIElement, Visibility>();
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void PerformClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; WriteBack(nameof(IsChecked), value); }
        }
    }

    public class ScrollViewer : ContentControl { }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        /// <summary>
        /// A TwoWay binding on Text never writes back to its source in this stub. Silverlight's
        /// TextBox updates the source when it loses focus.
        /// </summary>
        public string Text { get; set; } = "";
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    // Holds the XAML of its content, made anew for each item.
    public class DataTemplate
    {
        internal XElement Content;

        /// <summary>
        /// LoadContent takes the item here and sets it as the DataContext. Silverlight's
        /// LoadContent takes no argument and leaves the DataContext to the items control.
        /// </summary>
        internal FrameworkElement LoadContent(object item)
        {
            var element = (FrameworkElement)Xaml.Create(Content, null);
            element.DataContext = item;
            return element;
        }
    }

    public class ItemsControl : Control
    {
        public List<object> Items { get; } = new List<object>();
        public virtual IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        internal List<object> Shown => (ItemsSource ?? Items).Cast<object>().ToList();
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ListBox : ItemsControl
    {
        object selectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(value, selectedItem)) return;
                selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public int SelectedIndex
        {
            get { return selectedItem == null ? -1 : Shown.IndexOf(selectedItem); }
            set { SelectedItem = value < 0 ? null : Shown[value]; }
        }

        public override IEnumerable ItemsSource
        {
            get { return base.ItemsSource; }
            set { base.ItemsSource = value; selectedItem = null; }
        }
    }
}
