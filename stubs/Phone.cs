// Stand-in for Microsoft.Phone (pages, frame, scheduler) and the Windows Phone Toolkit controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo() => OnNavigatedTo(new NavigationEventArgs());
        internal void NavigatedFrom() => OnNavigatedFrom(new NavigationEventArgs());
    }

    /// <summary>
    /// Shows one page at a time; the pages left stay in the back stack and are shown again by
    /// GoBack.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        internal bool CanGoBack => backStack.Count > 0;

        /// <summary>
        /// "/Page.xaml" names a page of the app; "/Assembly;component/Page.xaml" names
        /// Assembly.Page.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.TrimStart('/').Split(";component/");
            string space = parts.Length > 1 ? parts[0] : Application.Current.GetType().Namespace;
            Type pageType = typeof(PhoneApplicationFrame).Assembly.GetType(space + "." + Path.GetFileNameWithoutExtension(parts.Last()));
            var page = (PhoneApplicationPage)Activator.CreateInstance(pageType);
            page.NavigationService = new NavigationService(this);
            // The old page's OnNavigatedFrom and the new page's OnNavigatedTo both run before
            // Navigate returns, while the phone's frame finishes a navigation asynchronously after
            // the call.
            if (Content is PhoneApplicationPage left)
            {
                left.NavigatedFrom();
                backStack.Push(left);
            }
            Show(page);
            return true;
        }

        public void GoBack()
        {
            ((PhoneApplicationPage)Content).NavigatedFrom();
            Show(backStack.Pop());
        }

        void Show(PhoneApplicationPage page)
        {
            Content = page;
            page.NavigatedTo();
        }
    }

    public class Pivot : Selector
    {
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ListPicker : Selector
    {
    }

    public class ContextMenu : ItemsControl
    {
    }

    /// <summary>
    /// A context menu takes the DataContext of the element that holds it.
    /// </summary>
    public static class ContextMenuService
    {
        static readonly ConditionalWeakTable<DependencyObject, ContextMenu> menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element) => menus.TryGetValue(element, out ContextMenu menu) ? menu : null;

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
            value.Parent = element;
        }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public DateTime BeginTime { get; set; }
        public DateTime ExpirationTime { get; set; }
        public bool IsScheduled => BeginTime > DateTime.Now;
    }

    public enum RecurrenceInterval
    {
        /// <summary>
        /// Only None is defined here; the phone's RecurrenceInterval also has Daily, Weekly,
        /// Monthly, EndOfMonth and Yearly.
        /// </summary>
        None
    }

    public abstract class ScheduledNotification : ScheduledAction
    {
        protected ScheduledNotification(string name) : base(name)
        {
        }

        public string Content { get; set; }
        public RecurrenceInterval RecurrenceType { get; set; }
    }

    public sealed class Alarm : ScheduledNotification
    {
        public Alarm(string name) : base(name)
        {
        }

        public Uri Sound { get; set; }
    }

    /// <summary>
    /// The phone keeps its alarms across launches of the app: here in a file of the app's
    /// isolated store.
    /// </summary>
    public static class ScheduledActionService
    {
        const string FileName = "__ScheduledActions.json";

        public static void Add(ScheduledAction action)
        {
            List<Alarm> alarms = Load();
            if (alarms.Any(a => a.Name == action.Name))
                throw new InvalidOperationException("An action named " + action.Name + " is already scheduled.");
            // Only alarms are stored, so any other scheduled action fails this cast, while the
            // phone's service also accepts reminders and background agent tasks.
            alarms.Add((Alarm)action);
            Save(alarms);
        }

        public static ScheduledAction Find(string name) => Load().FirstOrDefault(a => a.Name == name);

        public static void Remove(string name)
        {
            List<Alarm> alarms = Load();
            alarms.RemoveAll(a => a.Name == name);
            Save(alarms);
        }

        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction => Load().OfType<T>();

        static List<Alarm> Load()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName))
                return new List<Alarm>();
            using (Stream stream = store.OpenFile(FileName, FileMode.Open))
            {
                return JsonSerializer.Deserialize<List<Alarm>>(stream);
            }
        }

        static void Save(List<Alarm> alarms)
        {
            using (Stream stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileName, FileMode.Create))
            {
                JsonSerializer.Serialize(stream, alarms);
            }
        }
    }
}
