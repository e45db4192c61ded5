/*
 * Checks the first launch on an empty store: no timers, side Both, update interval 15 and every
 * class on offer.
 */
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Xunit;

namespace TORTimers.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void AppStartsOnTheTimersPageWithTheDefaultSettings()
        {
            string[] screens = Screens(Run("pivot 2"));

            Assert.StartsWith("MainPage: [timers] add settings ==\nEmptyTextBlock: No timers yet", screens[0]);
            Assert.Contains("adBasic: (ad)", screens[0]);
            Assert.Contains("lpSide: <Both>", screens[1]);
            Assert.Contains("lpUpdateTime: <15>", screens[1]);
            // The class picker is read from the page itself, reached through the frame that is the
            // root visual, because the add pivot is not on screen.
            var page = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
            Assert.Equal(new[] { "Choose", "Sith Warrior", "Sith Inquisitor", "Imperial Agent", "Bounty Hunter", "Jedi Knight", "Jedi Consular", "Smuggler", "Trooper" },
                ((ListPicker)page.FindName("lpClass")).ItemsSource.Cast<string>());
        }
    }
}
