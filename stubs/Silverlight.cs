// Stand-in for the Silverlight runtime of Windows Phone 7.1: elements, focus, selection, input, navigation, DispatcherTimer and the isolated-store settings.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows.Documents
{
}

namespace System.Windows.Ink
{
}

namespace System.Windows.Media.Animation
{
}

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }

        /// <summary>
        /// Builds the XAML resource "/Assembly;component/File.xaml" onto the given root.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using (Stream stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
            {
                XamlLoader.Fill(component, XElement.Load(stream), component, null);
            }
        }
    }

    public class DependencyObject
    {
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event EventHandler<GestureEventArgs> Tap;
        public event KeyEventHandler KeyDown;
        public event RoutedEventHandler LostFocus;

        internal bool HandlesTap => Tap != null;
        /// <summary>
        /// Tap and KeyDown reach only the element they are raised on; in Silverlight for Windows
        /// Phone both are routed events that bubble up to the parents.
        /// </summary>
        internal void RaiseTap() => Tap?.Invoke(this, new GestureEventArgs());
        internal void RaiseKeyDown(Key key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
        internal void RaiseLostFocus() => LostFocus?.Invoke(this, new RoutedEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        object dataContext;

        public string Name { get; set; }
        public DependencyObject Parent { get; internal set; }

        /// <summary>
        /// Inherited from the parent while not set on the element itself.
        /// </summary>
        public object DataContext
        {
            get { return dataContext ?? (Parent as FrameworkElement)?.DataContext; }
            set { dataContext = value; }
        }

        public object FindName(string name) => names.TryGetValue(name, out object element) ? element : null;
        internal void RegisterName(string name, object element) => names[name] = element;
    }

    /// <summary>
    /// Keeps its XAML and builds a fresh tree for each item, with events wired to the page that
    /// loaded it.
    /// </summary>
    public class DataTemplate
    {
        internal XElement Xml;
        internal object Root;

        internal FrameworkElement LoadContent(object item) => (FrameworkElement)XamlLoader.Build(Xml.Elements().First(), Root, item);
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// The children of a panel or the items of an items control; an element added takes the owner
    /// as its parent.
    /// </summary>
    public class UIElementCollection : Collection<object>
    {
        readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, object item)
        {
            if (item is FrameworkElement element)
                element.Parent = owner;
            // A selector filled from XAML starts on its first item, without an event.
            if (owner is Selector selector && selector.selectedItem == null)
                selector.selectedItem = item;
            base.InsertItem(index, item);
        }
    }

    public class Control : FrameworkElement
    {
        internal static Control Focused;

        /// <summary>
        /// Takes the focus; the element that had it raises LostFocus.
        /// </summary>
        public bool Focus()
        {
            Control left = Focused;
            Focused = this;
            if (left != null && left != this)
                left.RaiseLostFocus();
            // Always true, and the new control gets no GotFocus, unlike Silverlight, where Focus
            // returns false when the control cannot take focus.
            return true;
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                if (value is FrameworkElement element)
                    element.Parent = this;
            }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class ItemsControl : Control
    {
        IEnumerable itemsSource;

        public ItemsControl()
        {
            Items = new UIElementCollection(this);
        }

        public UIElementCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                // Items are rebuilt only when the property is assigned; later changes to the same
                // collection are not followed, unlike Silverlight, which tracks a source that
                // implements INotifyCollectionChanged.
                ItemsChanged();
            }
        }

        /// <summary>
        /// The items shown: those of ItemsSource when it is set, else those added in XAML.
        /// </summary>
        internal IList<object> ItemList => itemsSource == null ? Items : itemsSource.Cast<object>().ToList();

        internal virtual void ItemsChanged()
        {
        }
    }

    /// <summary>
    /// This ListBox is no Selector, so it has no SelectedItem or SelectionChanged, which
    /// Silverlight's ListBox inherits from Selector.
    /// </summary>
    public class ListBox : ItemsControl
    {
        internal readonly List<ListBoxItem> Containers = new List<ListBoxItem>();

        public ListBox()
        {
            ItemContainerGenerator = new ItemContainerGenerator(Containers);
        }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        /// <summary>
        /// One container per item, holding the template's tree for that item.
        /// </summary>
        internal override void ItemsChanged()
        {
            Containers.Clear();
            foreach (object item in ItemList)
            {
                var container = new ListBoxItem { Content = item, DataContext = item, Parent = this };
                // A ListBox without an ItemTemplate throws a NullReferenceException here, whereas
                // Silverlight shows each item by its ToString.
                container.Tree = ItemTemplate.LoadContent(item);
                container.Tree.Parent = container;
                Containers.Add(container);
            }
        }
    }

    public class ListBoxItem : ContentControl
    {
        internal FrameworkElement Tree;
    }

    public class ItemContainerGenerator
    {
        readonly List<ListBoxItem> containers;

        internal ItemContainerGenerator(List<ListBoxItem> containers)
        {
            this.containers = containers;
        }

        public DependencyObject ContainerFromItem(object item) => containers.FirstOrDefault(c => Equals(c.Content, item));
    }

    /// <summary>
    /// Carries no AddedItems or RemovedItems, which Silverlight's SelectionChangedEventArgs
    /// provides.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// The selection that ListPicker and Pivot share. SelectionChanged is raised whenever the
    /// selected item changes, never when it stays the same.
    /// </summary>
    public class Selector : ItemsControl
    {
        internal object selectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return ItemList.IndexOf(selectedItem); }
            set
            {
                if (value >= 0 && value < ItemList.Count)
                    Select(ItemList[value]);
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (ItemList.Contains(value))
                    Select(value);
            }
        }

        /// <summary>
        /// Keeps the selected item when the new list holds an equal one, else selects the first.
        /// </summary>
        internal override void ItemsChanged()
        {
            IList<object> items = ItemList;
            Select(items.Contains(selectedItem) ? selectedItem : items.FirstOrDefault());
        }

        void Select(object item)
        {
            object old = selectedItem;
            selectedItem = item;
            if (!Equals(old, item))
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Enter
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public enum TouchAction
    {
        Down,
        Move,
        Up
    }

    public class TouchPoint
    {
        internal TouchPoint(TouchAction action)
        {
            Action = action;
        }

        public TouchAction Action { get; private set; }
    }

    public class TouchFrameEventArgs : EventArgs
    {
        readonly TouchPoint primary;

        internal TouchFrameEventArgs(TouchPoint primary)
        {
            this.primary = primary;
        }

        /// <summary>
        /// The element is ignored and the point carries only its action, with no Position, unlike
        /// Silverlight, which gives the position relative to the element.
        /// </summary>
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo) => primary;
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        internal static TouchFrameEventHandler Handlers;

        public static event TouchFrameEventHandler FrameReported
        {
            add { Handlers += value; }
            remove { Handlers -= value; }
        }

        internal static void Report(TouchAction action) => Handlers?.Invoke(null, new TouchFrameEventArgs(new TouchPoint(action)));
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// A started timer ticks every Interval while the phone waits, until stopped.
    /// </summary>
    public class DispatcherTimer
    {
        internal static readonly List<DispatcherTimer> Started = new List<DispatcherTimer>();
        internal DateTime Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            if (Started.Contains(this))
                return;
            Due = DateTime.Now + Interval;
            Started.Add(this);
        }

        public void Stop() => Started.Remove(this);

        /// <summary>
        /// Timers tick only when this is called, by the shell's Wait, and at most once each per
        /// call; a Silverlight DispatcherTimer ticks on the UI thread as time passes.
        /// </summary>
        internal static void TickDue(DateTime now)
        {
            foreach (DispatcherTimer timer in Started.Where(t => t.Due <= now).ToList())
            {
                // A handler before it may have stopped it.
                if (!Started.Contains(timer))
                    continue;
                timer.Due += timer.Interval;
                timer.Tick?.Invoke(timer, EventArgs.Empty);
            }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Values live in a file of the app's isolated store, written by Save and read on first use.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        internal static IsolatedStorageSettings Loaded;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => Loaded ?? (Loaded = Load());

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) => values.ContainsKey(key);
        public void Add(string key, object value) => values.Add(key, value);

        /// <summary>
        /// Only this call writes the file; on the phone the settings are also saved when the app
        /// closes, so here values set without Save are gone after the next launch.
        /// </summary>
        public void Save()
        {
            using (var writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileName, FileMode.Create)))
            {
                foreach (KeyValuePair<string, object> pair in values)
                    writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName))
            {
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split('\t');
                        // Values come back by Convert.ChangeType from invariant text, so only
                        // simple convertible types survive, while the phone's settings serialize
                        // any data contract type.
                        settings.values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
                    }
                }
            }
            return settings;
        }
    }
}
