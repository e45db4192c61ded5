using System.Windows;
using Microsoft.Phone.Controls;

namespace TORTimers
{
    public class App : Application
    {
        /// <summary>
        /// The frame that the phone shows, with the app's pages in it.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
