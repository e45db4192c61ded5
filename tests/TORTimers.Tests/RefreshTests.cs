/*
 * Checks how the timers list counts down and what a relaunch restores. With the update interval
 * picked as 1, each waited second takes one second off the time left, but only while the timers
 * pivot shows and no finger is held. An alarm rings once, and saved timers come back whatever
 * their names hold and whatever culture saved them.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace TORTimers.Tests
{
    public class RefreshTests : PhoneTest
    {
        /// <summary>
        /// Expected row text up to the time left: name, companion, skill and server, each followed
        /// by " | "; the class is not shown.
        /// </summary>
        const string Bob = "Bob | Risha | Slicing | Harbinger | ";
        const string Ann = "Ann | Yuun | Diplomacy | Harbinger | ";

        [Fact]
        public void TimeLeftIsRefreshedOnlyWhileTheTimersPageShows()
        {
            string[] screens = Screens(Run("pivot 2", "pick lpUpdateTime 1", Add("Bob", "Smuggler", "Risha", "Slicing", "0:00:03", "Harbinger"),
                Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger"), "wait 1", "pivot 1", "wait 3", "pivot 0", "wait 1"));

            // From the end: ^6 follows Ann's save, ^5 the first wait, ^2 the return to the timers
            // pivot, ^1 the last wait. The three seconds on the add pivot change nothing, so ^2
            // still reads 9:58; the next refresh counts all five seconds, 9:59 - 5 = 9:54, and
            // Bob's 2 seconds run out to Complete.
            Assert.Contains("0: " + Ann + "0h:9m:59s\n1: " + Bob + "0h:0m:2s\n", screens[^6]);
            Assert.Contains("0: " + Ann + "0h:9m:58s\n1: " + Bob + "0h:0m:1s\n", screens[^5]);
            Assert.Contains("0: " + Ann + "0h:9m:58s\n1: " + Bob + "0h:0m:1s\n", screens[^2]);
            Assert.Contains("0: " + Ann + "0h:9m:54s\n1: " + Bob + "Complete\n", screens[^1]);
        }

        [Fact]
        public void TimeLeftIsRefreshedFromTheLaunch()
        {
            Run("pivot 2", "pick lpUpdateTime 1", Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger"));
            string[] screens = Screens(Run("wait 2"));

            // Two seconds into the relaunch Ann reads 9:57, so the saved one-second interval
            // drives the refresh from the start.
            Assert.Contains("0: " + Ann + "0h:9m:57s\n", screens[^1]);
        }

        [Fact]
        public void AHeldFingerSkipsTheRefreshUntilItIsLifted()
        {
            string[] screens = Screens(Run("pivot 2", "pick lpUpdateTime 1", Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger"), "hold 2", "wait 1"));

            // Held for two seconds, the row keeps 9:59; once lifted, the next refresh counts all
            // three seconds, 9:59 - 3 = 9:56.
            Assert.Contains("0: " + Ann + "0h:9m:59s\n", screens[^2]);
            Assert.Contains("0: " + Ann + "0h:9m:56s\n", screens[^1]);
        }

        [Fact]
        public void AnAlarmRingsOnceWhenItsTimeComes()
        {
            string output = Run(Add("Bob", "Smuggler", "Risha", "Slicing", "0:00:02", "Harbinger"),
                Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger"), "wait 3", "wait 1");

            // Bob's alarm falls due after two seconds and both waits pass it, yet one ALARM line
            // is printed; Ann's ten minutes never come.
            Assert.Equal(new[] { "ALARM: Server: Harbinger / Character: Bob / Companion: Risha / Skill: Slicing (sound: /Resources/r2d2.wav)" },
                Regex.Matches(output, "ALARM.*").Select(m => m.Value));
        }

        [Fact]
        public void ARelaunchBringsBackTheTimersTheirAlarmsAndTheSettings()
        {
            Run("pivot 2", "pick lpSide Republic", Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger"),
                Add("Bob", "Smuggler", "Risha", "Slicing", "0:00:01", "Harbinger"), "wait 2");
            // screens[0] is the relaunch screen, then one per command: settings, timers, the list
            // after Bob at index 1 is deleted, and Ann loaded into the add pivot, whose class list
            // holds only Republic classes.
            string[] screens = Screens(Run("pivot 2", "pivot 0", "menu 1 Delete", "item 0"));

            Assert.Equal("MainPage: [timers] add settings ==\nTimerListBox: \n0: " + Ann + "0h:9m:57s\n1: " + Bob + "Complete\nadBasic: (ad)\n", screens[0]);
            Assert.Contains("lpSide: <Republic>", screens[1]);
            Assert.Contains("TimerListBox: \n0: " + Ann + "0h:9m:57s\nadBasic", screens[3]);
            Assert.Contains("txtName: [Ann]\ntbClass: Class\nlpClass: <Trooper> Choose, Jedi Knight, Jedi Consular, Smuggler, Trooper\n", screens[4]);
            Assert.Equal("@Server: Harbinger@Character: Ann@Companion: Yuun@Skill: Diplomacy", ScheduledActionService.GetActions<Alarm>().Single().Name);
        }

        [Fact]
        public void ARelaunchReadsTheTimersWhateverTheirNamesAndTheLanguageTheyWereSavedIn()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Ann's timer is saved under th-TH and read under en-US; her name holds ']', the
                // field separator of the saved file, the server adds "%5D", and both must come
                // back as typed.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                Run(Add("R2]D2", "Trooper", "Yuun", "Diplomacy", "0:10:00", "Harbinger]%5D"));
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                string[] screens = Screens(Run());

                Assert.Contains("0: R2]D2 | Yuun | Diplomacy | Harbinger]%5D | 0h:9m:59s\n", screens[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
