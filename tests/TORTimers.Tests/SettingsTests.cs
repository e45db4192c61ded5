/*
 * Checks that the side and update interval picked on the settings pivot outlive a relaunch and
 * steer the add form and the refresh, and that back from About returns to the pivot left.
 */
using Xunit;

namespace TORTimers.Tests
{
    public class SettingsTests : PhoneTest
    {
        [Fact]
        public void TheFactionIsSavedAndSetsTheClassesOffered()
        {
            string[] screens = Screens(Run("pivot 2", "pick lpSide Imperial", "pivot 1", "type txtName Bob", "enter", "pick lpClass Imperial Agent"));

            // ^2 is the class step after the name is entered: the Imperial side leaves four
            // classes, and ^1 lists the companions of the class picked.
            Assert.Contains("lpClass: <Choose> Choose, Sith Warrior, Sith Inquisitor, Imperial Agent, Bounty Hunter\n", screens[^2]);
            Assert.Contains("lpCompanion: <Choose> Choose, Doctor Lokin, Ensign Temple, Kaliyo, SCORPIO, Vector, 2V-R8\n", screens[^1]);
            Assert.Contains("lpSide: <Imperial>", Screens(Run("pivot 2"))[1]);
        }

        [Fact]
        public void TheUpdateIntervalIsSavedAndUsedByTheNextRefresh()
        {
            string[] screens = Screens(Run("pivot 2", "pick lpUpdateTime 1", Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger"), "wait 1"));

            Assert.Contains("0: Ann | Yuun | Diplomacy | Harbinger | 0h:9m:58s\n", screens[^1]);
            Assert.Contains("lpUpdateTime: <1>", Screens(Run("pivot 2"))[1]);
        }

        [Fact]
        public void AboutShowsTheAppAndBackReturnsToTheSamePage()
        {
            string[] screens = Screens(Run(Add("Bob", "Smuggler", "Risha", "Slicing", "0:00:02", "Harbinger"), "pivot 1", "type txtName Zed",
                "pivot 2", "tap btnAbout", "wait 3", "back", "pivot 1", "pivot 0", "back", "pivot 1"));

            // From the end: ^5 is the About page, ^3 the settings pivot after back, ^2 the add
            // pivot still holding the typed Zed, and ^1 the timers pivot, where Bob's two seconds
            // are over.
            Assert.StartsWith("AboutPage ==\nTORTimers\nVersion 1.0.0.0\n", screens[^5]);
            Assert.EndsWith("btnAbout: [About]\nadBasic: (ad)\n", screens[^3]);
            Assert.Contains("txtName: [Zed]", screens[^2]);
            Assert.StartsWith("MainPage: [timers] add settings ==\nTimerListBox: \n0: Bob | Risha | Slicing | Harbinger | Complete\nadBasic: (ad)\n", screens[^1]);
        }
    }
}
