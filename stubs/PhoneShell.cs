// Stand-in for the phone itself: a console shell that starts the app, shows its screen as text and takes the user's taps as typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using TORTimers;

namespace PhoneStandIn
{
    public static class PhoneShell
    {
        class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }

        public static void Main()
        {
            Run(Console.In);
        }

        /// <summary>
        /// Launches the app, then carries out one command a line until quit or the end of input.
        /// </summary>
        public static void Run(TextReader input)
        {
            // A launch keeps only what the phone keeps: the isolated store and the alarms.
            IsolatedStorageSettings.Loaded = null;
            Control.Focused = null;
            DispatcherTimer.Started.Clear();
            Touch.Handlers = null;

            PhoneApplicationFrame frame = new App().RootFrame;
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Print(frame);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                try
                {
                    if (!Execute(frame, line.Trim()))
                        return;
                    Print(frame);
                }
                catch (CommandException e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        static bool Execute(PhoneApplicationFrame frame, string line)
        {
            string[] words = line.Split(' ', 3);
            var page = (FrameworkElement)frame.Content;
            switch (words[0])
            {
                case "pivot":
                    Pivot pivot = Find<Pivot>(page, null);
                    int index = Number(words);
                    if (index < 0 || index >= pivot.Items.Count)
                        throw new CommandException("no pivot page " + index);
                    pivot.Focus();
                    pivot.SelectedIndex = index;
                    break;
                case "type":
                    TextBox box = Find<TextBox>(page, Word(words, 1));
                    box.Focus();
                    box.Text = words.Length > 2 ? words[2] : "";
                    break;
                case "enter":
                    Control.Focused?.RaiseKeyDown(Key.Enter);
                    break;
                case "pick":
                    ListPicker picker = Find<ListPicker>(page, Word(words, 1));
                    string choice = Word(words, 2);
                    if (!picker.ItemList.Contains(choice))
                        throw new CommandException(picker.Name + " has no item " + choice);
                    picker.Focus();
                    picker.SelectedItem = choice;
                    break;
                case "time":
                    TimeSpanPicker timePicker = Find<TimeSpanPicker>(page, Word(words, 1));
                    if (!TimeSpan.TryParse(Word(words, 2), out TimeSpan time))
                        throw new CommandException("not a time: " + words[2]);
                    timePicker.Focus();
                    timePicker.Value = time;
                    break;
                case "tap":
                    FrameworkElement tapped = Find<FrameworkElement>(page, Word(words, 1));
                    Tap(tapped);
                    (tapped as Button)?.RaiseClick();
                    break;
                case "item":
                    // The entry is tapped through its first shown element that has Tap handlers,
                    // not at a screen position as a finger would touch it.
                    Tap(Visible(Entry(page, words)).FirstOrDefault(e => e.HandlesTap) ?? throw new CommandException("the entry takes no tap"));
                    break;
                case "menu":
                    MenuItem menuItem = Visible(Entry(page, words)).Select(ContextMenuService.GetContextMenu).Where(m => m != null)
                        .SelectMany(m => m.Items.OfType<MenuItem>()).FirstOrDefault(m => m.Header.ToString() == Word(words, 2))
                        ?? throw new CommandException("no menu item " + Word(words, 2));
                    menuItem.Focus();
                    menuItem.RaiseClick();
                    break;
                case "back":
                    if (!frame.CanGoBack)
                        return false;
                    frame.GoBack();
                    break;
                case "wait":
                    Wait(Number(words));
                    break;
                case "hold":
                    // Only Down and then Up are reported, for a single point, with no Move frames
                    // and no position, unlike a finger on the phone.
                    Touch.Report(TouchAction.Down);
                    Wait(Number(words));
                    Touch.Report(TouchAction.Up);
                    break;
                case "quit":
                    return false;
                default:
                    throw new CommandException("no such command: " + line);
            }
            return true;
        }

        static string Word(string[] words, int index) => index < words.Length && words[index] != "" ? words[index] : throw new CommandException("missing a word after " + words[index - 1]);

        static int Number(string[] words) => int.TryParse(Word(words, 1), out int number) ? number : throw new CommandException("not a number: " + words[1]);

        static T Find<T>(FrameworkElement page, string name) where T : FrameworkElement
        {
            return Visible(page).OfType<T>().FirstOrDefault(e => name == null || e.Name == name)
                ?? throw new CommandException("no " + (name ?? typeof(T).Name) + " on the screen");
        }

        static ListBoxItem Entry(FrameworkElement page, string[] words)
        {
            List<ListBoxItem> entries = Find<ListBox>(page, null).Containers;
            int index = Number(words);
            return index >= 0 && index < entries.Count ? entries[index] : throw new CommandException("no entry " + index);
        }

        /// <summary>
        /// A finger gives the focus to the control it touches, or to the control that holds it.
        /// </summary>
        static void Tap(FrameworkElement element)
        {
            DependencyObject touched = element;
            while (touched != null && !(touched is Control))
                touched = (touched as FrameworkElement)?.Parent;
            (touched as Control)?.Focus();
            element.RaiseTap();
        }

        /// <summary>
        /// Started DispatcherTimers tick, and alarms whose begin time comes ring.
        /// </summary>
        static void Wait(int seconds)
        {
            DateTime from = DateTime.Now;
            DateTime end = from.AddSeconds(seconds);
            while (true)
            {
                List<Alarm> alarms = ScheduledActionService.GetActions<Alarm>().ToList();
                DateTime next = DispatcherTimer.Started.Select(t => t.Due)
                    .Concat(alarms.Select(a => a.BeginTime).Where(b => b > from))
                    .Append(end).Min();
                TimeSpan delay = next - DateTime.Now;
                if (delay > TimeSpan.Zero)
                    Thread.Sleep(delay);
                DateTime now = DateTime.Now;
                // Alarms ring only as printed lines during a wait, and only when their begin time
                // falls inside it because from starts at the wait; on the phone, an alarm that
                // comes due between commands would still ring.
                foreach (Alarm alarm in alarms.Where(a => a.BeginTime > from && a.BeginTime <= now))
                    Console.WriteLine("ALARM: " + alarm.Content.Replace("\n", " / ") + " (sound: " + alarm.Sound + ")");
                from = now;
                // Timers tick only here, so nothing ticks while the shell sits waiting for the
                // next command.
                DispatcherTimer.TickDue(now);
                if (now >= end)
                    return;
            }
        }

        /// <summary>
        /// The elements that the screen shows: a collapsed one is skipped with all it holds, and of a
        /// pivot only the selected page.
        /// </summary>
        static IEnumerable<FrameworkElement> Visible(FrameworkElement element)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
                yield break;
            yield return element;
            IEnumerable<object> children = element switch
            {
                Pivot pivot => new[] { pivot.SelectedItem },
                Panel panel => panel.Children,
                ListBoxItem entry => new[] { entry.Tree },
                ContentControl content => new[] { content.Content },
                _ => new object[0]
            };
            foreach (FrameworkElement child in children.OfType<FrameworkElement>())
            {
                foreach (FrameworkElement shown in Visible(child))
                    yield return shown;
            }
        }

        static string Value(FrameworkElement element) => element switch
        {
            TextBlock text => text.Text,
            TextBox box => "[" + box.Text + "]",
            ListPicker picker => "<" + picker.SelectedItem + "> " + string.Join(", ", picker.ItemList),
            TimeSpanPicker time => time.ValueString,
            Button button => "[" + button.Content + "]",
            AdControl => "(ad)",
            ListBox list => string.Concat(list.Containers.Select((c, i) => "\n" + i + ": " + string.Join(" | ", Visible(c).OfType<TextBlock>().Select(t => t.Text)))),
            _ => null
        };

        static void Print(PhoneApplicationFrame frame)
        {
            var page = (FrameworkElement)frame.Content;
            string header = "== " + page.GetType().Name;
            Pivot pivot = Visible(page).OfType<Pivot>().FirstOrDefault();
            if (pivot != null)
                header += ": " + string.Join(" ", pivot.Items.Cast<PivotItem>().Select(p => p == pivot.SelectedItem ? "[" + p.Header + "]" : p.Header));
            Console.WriteLine(header + " ==");
            foreach (FrameworkElement element in Visible(page))
            {
                string value = Value(element);
                if (value != null && (element.Name != null || element is TextBlock))
                    Console.WriteLine(element.Name == null ? value : element.Name + ": " + value);
            }
        }
    }
}
