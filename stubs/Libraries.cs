// Stand-in for the libraries the page names: the Coding4Fun TimeSpanPicker, mtiks analytics, Microsoft's ad control and the YourLastAboutDialog about page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Coding4Fun.Phone.Controls.Toolkit;
using Microsoft.Phone.Controls;

namespace Coding4Fun.Phone.Controls
{
    public class TimeSpanPicker : Control
    {
        TimeSpan? value;

        public string DialogTitle { get; set; }
        public event EventHandler<ValueChangedEventArgs<TimeSpan>> ValueChanged;

        public TimeSpan? Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, new ValueChangedEventArgs<TimeSpan>());
            }
        }

        public string ValueString => (value ?? TimeSpan.Zero).ToString(@"hh\:mm\:ss");
    }
}

namespace Coding4Fun.Phone.Controls.Toolkit
{
    public class ValueChangedEventArgs<T> : RoutedEventArgs
    {
    }
}

namespace com.mtiks.winmobile
{
    /// <summary>
    /// Analytics: prints each event and its attributes on one line.
    /// </summary>
    public class mtiks
    {
        public static mtiks Instance { get; } = new mtiks();

        public void postEventAttributes(string name, Dictionary<string, string> attributes)
        {
            Console.WriteLine("analytics: " + name + " (" + string.Join(", ", attributes.Select(a => a.Key + ": " + a.Value)) + ")");
        }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>
    /// The ad, shown as "(ad)".
    /// </summary>
    public class AdControl : Control
    {
    }
}

namespace YourLastAboutDialog
{
    /// <summary>
    /// Shows the app's name and version, read from the app's assembly.
    /// </summary>
    public class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            AssemblyName app = Application.Current.GetType().Assembly.GetName();
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = app.Name });
            panel.Children.Add(new TextBlock { Text = "Version " + app.Version });
            Content = panel;
        }
    }
}
