/*
 * Checks adding, validating, replacing, reloading and deleting timers through the add form, the
 * scheduled alarms and saved-timers.txt. The shell prints the launch screen as screens[0] and one
 * screen per command after it; output a command causes, such as the analytics line, ends up at the
 * end of the screen before it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace TORTimers.Tests
{
    public class TimerTests : PhoneTest
    {
        const string BobName = "@Server: Harbinger@Character: Bob@Companion: Risha@Skill: Slicing";

        [Fact]
        public void AddingATimerShowsEachStepSchedulesItsAlarmAndSavesIt()
        {
            DateTime before = DateTime.Now;
            string[] screens = Screens(Run(Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:30:00", "Harbinger"),
                Add("Bob", "Smuggler", "Risha", "Slicing", "1:02:03", "Harbinger"), "pivot 1"));

            // Each Add issues ten commands, so Ann's steps are screens 1 to 10 and Bob's 11 to 20:
            // 12 shows only the name step, 13 adds the class step without companions, 18 still
            // hides Save with the server typed, 19 shows it after enter, and 20 follows the save
            // with the newer timer first.
            Assert.Contains("txtName: [Bob]\nadBasic", screens[12]);
            Assert.Contains("lpClass: <Choose>", screens[13]);
            Assert.DoesNotContain("lpCompanion", screens[13]);
            Assert.DoesNotContain("btnSave", screens[18]);
            Assert.Contains("btnSave: [Save]", screens[19]);
            Assert.Contains("TimerListBox: \n0: Bob | Risha | Slicing | Harbinger | 1h:2m:2s\n1: Ann | Yuun | Diplomacy | Harbinger | 0h:29m:59s\nadBasic", screens[20]);
            Assert.Contains("analytics: Timer Saved (Existing Timer: False)\n", screens[19]);
            // Substring(10) drops "MainPage: "; after a save the add pivot is back to an empty
            // name step.
            Assert.Equal("timers [add] settings ==\ntbName: Character name\ntxtName: []\nadBasic: (ad)\n", screens[21].Substring(10));

            var alarm = (Alarm)ScheduledActionService.Find(BobName);
            Assert.Equal("Server: Harbinger\nCharacter: Bob\nCompanion: Risha\nSkill: Slicing", alarm.Content);
            // 1:02:03 is 3600 + 120 + 3 = 3723 seconds, so the alarm begins that long after a
            // moment between the start and the end of the run.
            Assert.InRange(alarm.BeginTime, before.AddSeconds(3723), DateTime.Now.AddSeconds(3723));
            Assert.Equal(alarm.BeginTime.AddSeconds(1), alarm.ExpirationTime);
            Assert.Equal("/Resources/r2d2.wav", alarm.Sound.ToString());
            string[] lines = ReadStore("saved-timers.txt").Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            // Bob's line comes first, its fields split by ']', the duration written as 01:02:03
            // and the alarm name seventh.
            Assert.Equal(new[] { "Bob", "Smuggler", "Risha", "Slicing", "01:02:03", "Harbinger", BobName }, lines[0].Split(']').Take(7));
        }

        [Fact]
        public void SaveStaysHiddenUntilEveryStepIsFilled()
        {
            // Three taps find no Save: with an empty server, after a zero duration, and after the
            // class goes back to Choose, which also hides the companion step; the empty name at
            // the start leaves no class picker.
            string output = Run("pivot 1", "type txtName ", "enter", "pick lpClass Smuggler",
                Add("Bob", "Smuggler", "Risha", "Slicing", "0:10:00", ""), "type txtServer Harbinger", "time tspTimer 0:00:00", "tap btnSave",
                "time tspTimer 0:10:00", "pick lpClass Choose", "tap btnSave");

            Assert.Contains("error: no lpClass on the screen", output);
            Assert.Equal(3, Regex.Matches(output, "error: no btnSave on the screen").Count);
            Assert.DoesNotContain("lpCompanion", Screens(output).Last());
            Assert.Empty(ScheduledActionService.GetActions<Alarm>());
            // ReadStore gives "" for a missing file as well as an empty one.
            Assert.Equal("", ReadStore("saved-timers.txt"));
        }

        [Fact]
        public void SavingTheSameTimerAgainReplacesIt()
        {
            string[] screens = Screens(Run(Add("Bob", "Smuggler", "Risha", "Slicing", "0:10:00", "Harbinger"),
                Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:30:00", "Harbinger"),
                Add("Bob", "Smuggler", "Risha", "Slicing", "0:20:00", "Harbinger")));

            // The same character, companion, skill and server replace the first Bob timer: it
            // moves to the top with its new 20 minutes, leaving two alarms and two lines.
            Assert.Contains("TimerListBox: \n0: Bob | Risha | Slicing | Harbinger | 0h:19m:59s\n1: Ann | Yuun | Diplomacy | Harbinger | 0h:29m:59s\nadBasic", screens.Last());
            Assert.Equal(2, ScheduledActionService.GetActions<Alarm>().Count());
            Assert.Equal(2, ReadStore("saved-timers.txt").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void TappingATimerLoadsItIntoTheAddPageAndSavingReplacesIt()
        {
            string output = Run(Add("Bob", "Smuggler", "Risha", "Slicing", "0:10:00", "Harbinger"),
                Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:30:00", "Harbinger"), "item 1", "time tspTimer 0:40:00", "tap btnSave");
            string[] screens = Screens(output);

            // Bob sits at index 1 under the newer Ann; ^3 is the form he loads into, showing his
            // set duration 00:10:00 rather than the time left.
            Assert.Contains("timers [add] settings ==\ntbName: Character name\ntxtName: [Bob]\ntbClass: Class\nlpClass: <Smuggler>", screens[^3]);
            Assert.Contains("lpCompanion: <Risha>", screens[^3]);
            Assert.Contains("lpSkill: <Slicing>", screens[^3]);
            Assert.Contains("tspTimer: 00:10:00\ntbServer: Server\ntxtServer: [Harbinger]\nbtnSave: [Save]", screens[^3]);
            Assert.EndsWith("analytics: Timer Saved (Existing Timer: True)\n", screens[^2]);
            Assert.Contains("0: Bob | Risha | Slicing | Harbinger | 0h:39m:59s\n1: Ann | Yuun | Diplomacy | Harbinger | 0h:29m:59s\nadBasic", screens[^1]);
            Assert.Equal(2, ScheduledActionService.GetActions<Alarm>().Count());
        }

        [Fact]
        public void DeletingATimerRemovesItsAlarmEntryAndLine()
        {
            string[] screens = Screens(Run(Add("Bob", "Smuggler", "Risha", "Slicing", "0:10:00", "Harbinger"),
                Add("Ann", "Trooper", "Yuun", "Diplomacy", "0:30:00", "Harbinger"), "menu 0 Delete", "quit"));

            // Deleting index 0 removes Ann, the newer timer, along with her alarm and line.
            Assert.Contains("TimerListBox: \n0: Bob | Risha | Slicing | Harbinger | 0h:9m:59s\nadBasic", screens[^1]);
            Assert.Equal(BobName, ScheduledActionService.GetActions<Alarm>().Single().Name);
            Assert.StartsWith("Bob]", ReadStore("saved-timers.txt"));
            Assert.Single(ReadStore("saved-timers.txt").Split('\n', StringSplitOptions.RemoveEmptyEntries));

            // After a relaunch, deleting the last timer brings back the empty-list text and leaves
            // no alarm.
            screens = Screens(Run("menu 0 Delete"));
            Assert.StartsWith("MainPage: [timers] add settings ==\nEmptyTextBlock: No timers yet", screens[^1]);
            Assert.Empty(ScheduledActionService.GetActions<Alarm>());
        }
    }
}
