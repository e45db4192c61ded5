/*
 * Lets the user build a timer one step at a time (character name, class, companion, skill,
 * duration, server), schedules it as a system Alarm, and lists saved timers with a live countdown.
 * Timers are held in timerInfoList, which is read from a ']'-separated file in isolated storage at
 * construction and rewritten in full by SaveList after each add or delete. Alarms live separately
 * in ScheduledActionService, and each one is matched to its list entry through the shared content
 * string. A DispatcherTimer, whose interval comes from the settings picker, refreshes the
 * countdown while the list pivot (index 0) is showing and some timer is still pending; index 1 is
 * the add page, index 2 the settings page, and many handlers check that index before acting. The
 * constructor's call order matters: the settings defaults must exist before the pickers read them,
 * and the file must be loaded before the page or navigation code touches the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Coding4Fun.Phone.Controls;
using Coding4Fun.Phone.Controls.Toolkit;
using System.Windows.Threading;
using Microsoft.Phone.Scheduler;
using System.IO.IsolatedStorage;
using System.IO;

using com.mtiks.winmobile;

namespace TORTimers
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Form state for the timer being built. The matching picker or text box handler fills each
        /// field, ScheduleReminder reads them, and ResetPageToStart clears them again.
        /// </summary>
        string classSelected = "";
        string companionSelected = "";
        string characterName = "";
        string skillSelected = "";
        TimeSpan timeSelected;
        string serverName = "";

        /// <summary>
        /// Snapshot taken by ResetTimersList. It decides whether the empty-list message shows and
        /// is what CheckForExpiredReminders walks.
        /// </summary>
        IEnumerable<ScheduledNotification> notifications;
        /// <summary>
        /// Backing list for TimerListBox. LoadTimerInfoFromFile always assigns a new list, so it is
        /// non-null once the constructor has run.
        /// </summary>
        List<TimerInfo> timerInfoList;
        /// <summary>
        /// True when no entry in the list has a fire time still ahead. UpdateTimeLeftOnTimers
        /// recomputes it, and it decides whether the refresh timer may run.
        /// </summary>
        bool isAllComplete = true;

        /// <summary>
        /// Set by TextBlock_Tap. The next lpCompanion selection change only clears it and returns,
        /// leaving companionSelected and the skill list as they are.
        /// </summary>
        bool loadingFromExistingTimer = false;

        //for analytics
        bool AnalyticsLoadingFromExistingTimer = false;

        public MainPage()
        {
            InitializeComponent();
            // The defaults must be written before the next two calls read them. Both keys default
            // to index 2, which means "Both" factions and a 15-second refresh, given the picker
            // item orders set up in LoadSettingsPageListBoxes.
            SetFirstTimeSettings();
            LoadSettingsPageListBoxes();
            LoadAddPageClassListBox();
            // This has to run before ResetPageToStart and before OnNavigatedTo, because both paths
            // end up reading timerInfoList.
            LoadTimerInfoFromFile();
            ResetPageToStart();

            // Tracks whether a finger is on the screen, so dt_Tick can skip redrawing the list
            // during a touch.
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
        }


        /// <summary>
        /// Refresh timer. It stays null until SetUpTimer first runs, and each later SetUpTimer call
        /// replaces it with a new instance.
        /// </summary>
        DispatcherTimer dt;
        /// <summary>
        /// Sets up timer interval(time between checks for new timer times)
        /// </summary>
        private void SetUpTimer()
        {
            dt = new DispatcherTimer();
            // The picker items are the strings "1" through "60", so the selected item parses to a
            // number of seconds. At the default index 2 it parses to "15", which gives a 15-second
            // interval.
            int seconds = int.Parse((string)lpUpdateTime.SelectedItem);
            dt.Interval = new TimeSpan(0, 0, 0, seconds);
            dt.Tick += new EventHandler(dt_Tick);
        }
        bool isTouched = false;
        /// <summary>
        /// Only the primary touch point's Down and Up actions change isTouched. Move, and any other
        /// action, leaves it unchanged.
        /// </summary>
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            TouchPoint p = e.GetPrimaryTouchPoint(null);

            if (p == null)
                return;

            switch (p.Action)
            {
                case TouchAction.Move:
                    {
                        break;
                    }
                case TouchAction.Down:
                {
                    isTouched = true;
                    break;
                }
                case TouchAction.Up:
                    {
                        isTouched = false;
                        break;
                    }
            }
        }


        /// <summary>
        /// Rebuilds the list and countdown text each time the page is shown, then creates a fresh
        /// refresh timer from the current setting. That timer is started only under the condition
        /// below.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ResetTimersList();
            UpdateTimeLeftOnTimers();

            SetUpTimer();
            // As in pivot_SelectionChanged, the refresh runs while the list page shows a running
            // timer.
            if (pivot.SelectedIndex == 0 && timerInfoList.Count > 0 && !isAllComplete)
                dt.Start();

            // The ad control is removed in OnNavigatedFrom and added back here. The Contains check
            // keeps it from being added to the panel twice.
            if (!AdPanel.Children.Contains(adBasic))
                AdPanel.Children.Add(adBasic);
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            StopTimer();

            AdPanel.Children.Remove(adBasic);
        }
        /// <summary>
        /// While isTouched is true the refresh is skipped. Nothing is lost, because the next tick
        /// after the finger lifts recomputes every remaining time from fireTime.
        /// </summary>
        void dt_Tick(object sender, EventArgs e)
        {
            if(!isTouched)
                UpdateTimeLeftOnTimers();
        }


        private void StopTimer()
        {
            dt.Stop();
        }
        /// <summary>
        /// Each entry's timeLeft is fireTime minus the current time, so the shown value does not
        /// drift however often ticks arrive. For example, a fire time 1 h 2 min 5 s ahead gives
        /// "1h:2m:5s", and any fire time at or before now gives "Complete".
        /// </summary>
        private void UpdateTimeLeftOnTimers()
        {
            // Starts true and flips to false at the first entry with time remaining. An empty list
            // leaves it true, which stops the refresh timer.
            isAllComplete = true;
            for (int i = 0; i < timerInfoList.Count; i++)
            {
                TimeSpan timeLeftTill = timerInfoList[i].fireTime - DateTime.Now;
                if (timeLeftTill.TotalSeconds > 0)
                {
                    timerInfoList[i].timeLeft = timeLeftTill.Hours + "h:" + timeLeftTill.Minutes + "m:" + timeLeftTill.Seconds + "s";
                    isAllComplete = false;
                }
                else
                {
                    timerInfoList[i].timeLeft = "Complete";
                }

            }

            // The null check covers the call from OnNavigatedTo, which comes before SetUpTimer has
            // ever created dt.
            if (isAllComplete == true && dt != null)
                dt.Stop();

            // Clearing ItemsSource first forces the ListBox to rebind. TimerInfo raises no change
            // notifications, so assigning the same list again would not redraw the new timeLeft
            // text.
            TimerListBox.ItemsSource = null;
            TimerListBox.ItemsSource = timerInfoList;
        }
        /// <summary>
        /// Defaults are written only when a key is missing, so a choice already stored survives
        /// later launches. The stored values are picker indexes, not labels.
        /// </summary>
        private void SetFirstTimeSettings()
        {
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;

            if (!appSettings.Contains("FactionName"))
            appSettings.Add("FactionName", 2);

            if(!appSettings.Contains("UpdateTime"))
            appSettings.Add("UpdateTime", 2);
        }
        /// <summary>
        /// The item orders fix what the stored indexes mean. FactionName 0/1/2 is
        /// Imperial/Republic/Both, and UpdateTime 0 to 4 is 1/5/15/30/60 seconds.
        /// </summary>
        private void LoadSettingsPageListBoxes()
        {
            lpSide.ItemsSource = new List<string>()
            {
                "Imperial",
                "Republic",
                "Both"
            };
            lpUpdateTime.ItemsSource = new List<string>()
            {
                "1",
                "5",
                "15",
                "30",
                "60"
            };

            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;

            //set selected indexes on faction and update
            if (appSettings.Contains("FactionName"))
            {
                // Setting SelectedIndex here can raise lpSide_SelectionChanged. That handler
                // ignores the change unless the settings pivot is showing.
                lpSide.SelectedIndex = (int)appSettings["FactionName"];
            }

            if (appSettings.Contains("UpdateTime"))
            {
                lpUpdateTime.SelectedIndex = (int)appSettings["UpdateTime"];
            }
        }
        /// <summary>
        /// Fills the class picker for the stored faction, and each list starts with "Choose", which
        /// CheckIfCanSave treats as no class. Any stored value other than 0, 1 or 2 leaves the
        /// picker's items unchanged.
        /// </summary>
        private void LoadAddPageClassListBox()
        {
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
            if (appSettings.Contains("FactionName"))
            {
                if ((int)appSettings["FactionName"] == 0)//imperial
                {
                    lpClass.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Sith Warrior",
                        "Sith Inquisitor",
                        "Imperial Agent",
                        "Bounty Hunter"
                    };
                }
                else if ((int)appSettings["FactionName"] == 1)//republic
                {
                    lpClass.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Jedi Knight",
                        "Jedi Consular",
                        "Smuggler",
                        "Trooper"
                    };
                }
                else if ((int)appSettings["FactionName"] == 2)//both
                {
                    lpClass.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Sith Warrior",
                        "Sith Inquisitor",
                        "Imperial Agent",
                        "Bounty Hunter",
                        "Jedi Knight",
                        "Jedi Consular",
                        "Smuggler",
                        "Trooper"
                    };
                }
            }
        }
        /// <summary>
        /// One saved timer. The first six properties mirror the form fields, content is the alarm
        /// name used to find it in ScheduledActionService, fireTime is the absolute due time, and
        /// timeLeft is display text that UpdateTimeLeftOnTimers rewrites.
        /// </summary>
        public class TimerInfo
        {
            public string classSelected { get; set; }
            public string companionSelected { get; set; }
            public string characterName { get; set; }
            public string skillSelected { get; set;}
            public TimeSpan timeSelected { get; set; }
            public string serverName { get; set; }

            public string content { get; set; }
            public DateTime fireTime { get; set; }
            public string timeLeft { get; set; }
        }
        public class TimeLeftForTimer
        {
            public string TimeLeft { get; set; }
        }
        public class ListInfo
        {
            public string companionSelected { get; set; }
            public string characterName { get; set; }
            public string skillSelected { get; set; }
            public string serverName { get; set; }
            public string timeLeftTillFire { get; set; }
            public string content { get; set; }
        }
        /// <summary>
        /// Each line holds nine fields split by ']', in the order written by SaveList, with "%5D"
        /// and "%25" read back as ']' and '%'.
        /// </summary>
        private void LoadTimerInfoFromFile()
        {
            // The list is rebuilt from scratch on every call, so any entries already in memory are
            // dropped.
            timerInfoList = new List<TimerInfo>();

            var file = IsolatedStorageFile.GetUserStoreForApplication();
            // Must match the file name that SaveList writes.
            var filename = "saved-timers.txt";
            if (file.FileExists(filename))
            {
                var isfs = file.OpenFile(filename, System.IO.FileMode.Open, FileAccess.Read);
                using (var reader = new StreamReader(isfs))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The line is split on ']' first and unescaped afterwards, so an escaped
                        // "%5D" can never split a field. Replacing "%5D" before "%25" keeps a
                        // typed "%5D" intact: it is saved as "%255D", which contains no "%5D", and
                        // then "%25" turns back into "%" to give "%5D" again.
                        string[] splitted = line.Split(']');
                        for (int j = 0; j < splitted.Length; j++)
                            splitted[j] = splitted[j].Replace("%5D", "]").Replace("%25", "%");
                        // Index 7 is the fire time. It is written in the round-trip format, which
                        // parses the same in every culture.
                        DateTime fireTime = DateTime.Parse(splitted[7]);
                        // Each pending timer is inserted at index 0 and each finished one is
                        // appended. After loading, pending timers therefore come first, in reverse
                        // of their file order, while finished ones keep file order.
                        if (fireTime > DateTime.Now)//in the future
                        {
                            // timeLeft comes back as whatever text was saved, and stays that way
                            // until UpdateTimeLeftOnTimers recomputes it.
                            timerInfoList.Insert(0, new TimerInfo
                            {
                                characterName = splitted[0],
                                classSelected = splitted[1],
                                companionSelected = splitted[2],
                                skillSelected = splitted[3],
                                timeSelected = TimeSpan.Parse(splitted[4]),
                                serverName = splitted[5],
                                content = splitted[6],
                                fireTime = DateTime.Parse(splitted[7]),
                                timeLeft = splitted[8]
                            });
                        }
                        else//old, just insert throw it in the new list
                        {
                            timerInfoList.Add(new TimerInfo
                            {
                                characterName = splitted[0],
                                classSelected = splitted[1],
                                companionSelected = splitted[2],
                                skillSelected = splitted[3],
                                timeSelected = TimeSpan.Parse(splitted[4]),
                                serverName = splitted[5],
                                content = splitted[6],
                                fireTime = DateTime.Parse(splitted[7]),
                                timeLeft = splitted[8]
                            });
                        }
                    }
                }
            }
        }
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Returns the add page to its first step. All fields are cleared, and only the name box
        /// and its label are visible; each later step is revealed by the handler of the step before
        /// it.
        /// </summary>
        private void ResetPageToStart()
        {
            //AddPageElements
            tspTimer.Value = new TimeSpan(0,0,0);
            tspTimer.DialogTitle = "Set your Timer";
            classSelected = "";
            companionSelected = "";
            characterName = "";
            skillSelected = "";
            timeSelected = new TimeSpan(0, 0, 0);
            serverName = "";
            txtName.Text = "";
            txtServer.Text = "";

            // Moving to index 0 ("Choose") raises lpClass_SelectionChanged when the index actually
            // changes. That handler collapses the companion step and replaces its items with a
            // single empty string.
            lpClass.SelectedIndex = 0;

            //visibility
            txtName.Visibility = System.Windows.Visibility.Visible;
            lpClass.Visibility = System.Windows.Visibility.Collapsed;
            lpCompanion.Visibility = System.Windows.Visibility.Collapsed;
            lpSkill.Visibility = System.Windows.Visibility.Collapsed;            
            tspTimer.Visibility = System.Windows.Visibility.Collapsed;            
            txtServer.Visibility = System.Windows.Visibility.Collapsed;

            tbName.Visibility = System.Windows.Visibility.Visible;
            tbClass.Visibility = System.Windows.Visibility.Collapsed;
            tbCompanion.Visibility = System.Windows.Visibility.Collapsed;
            tbSkill.Visibility = System.Windows.Visibility.Collapsed;
            tbTimer.Visibility = System.Windows.Visibility.Collapsed;
            tbServer.Visibility = System.Windows.Visibility.Collapsed;

            btnSave.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Changes are ignored unless the settings pivot is showing, which filters out the change
        /// raised when LoadSettingsPageListBoxes sets SelectedIndex at startup. A real change is
        /// stored, and the class picker is rebuilt so the add page shows the new faction right
        /// away.
        /// </summary>
        private void lpSide_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (pivot.SelectedIndex != 2)
                return;

            ListPicker lp = (ListPicker)sender;
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
            if (appSettings.Contains("FactionName"))
            {
                appSettings["FactionName"] = lp.SelectedIndex;
                appSettings.Save();

                LoadAddPageClassListBox();
            }
        }
        /// <summary>
        /// Uses the same settings-pivot guard as lpSide. SetUpTimer then swaps in a timer with the
        /// new interval; it is not started here, and pivot_SelectionChanged starts it when the user
        /// returns to the list page.
        /// </summary>
        private void lpUpdateTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (pivot.SelectedIndex != 2)
                return;
            ListPicker lp = (ListPicker)sender;
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
            if (appSettings.Contains("UpdateTime"))
            {
                appSettings["UpdateTime"] = lp.SelectedIndex;
                appSettings.Save();
            }


            SetUpTimer();
        }


        /// <summary>
        /// Hides the save button first, and shows it again only if every step has a value. Any
        /// early return leaves it hidden. A name or server of "" or a single space counts as empty,
        /// but two spaces do not.
        /// </summary>
        private void CheckIfCanSave()
        {
            btnSave.Visibility = System.Windows.Visibility.Collapsed;
            if (txtName.Text == "" || txtName.Text == " " || txtName == null)
            {
                return;
            }

            // The lists built in the selection handlers all begin with "Choose", so this string
            // marks a step the user has not yet answered.
            if (lpClass.SelectedItem.ToString() == "Choose")
            {
                return;
            }

            if (lpCompanion.SelectedItem.ToString() == "Choose")
            {
                return;
            }

            if (lpSkill.SelectedItem.ToString() == "Choose")
            {
                return;
            }

            // A duration whose display string is "00:00:00" counts as not set.
            if (tspTimer.ValueString == "00:00:00")
            {
                return;
            }
            if (txtServer.Text == "" || txtServer.Text == " " || txtServer == null)
            {
                return;
            }
            
            btnSave.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Each class gets its own companion list, starting with "Choose", and the companion step
        /// is revealed. Picking "Choose" collapses the companion step and replaces its items with a
        /// single empty string. A class string not matched by any case leaves the companion picker
        /// unchanged.
        /// </summary>
        private void lpClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPicker lp = (ListPicker)sender;
            classSelected = lp.SelectedItem.ToString();
            switch (classSelected)
            {
                case "Sith Warrior":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Broonmark",
                        "Jaesa Willsaam",
                        "Lt. Pierce",
                        "Malavai Quinn",
                        "Vette",
                        "2V-R8"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Sith Inquisitor":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Andronikos Revel",
                        "Ashara Zavros",
                        "Khem Val",
                        "Talos Drellik",
                        "Xalex",
                        "2V-R8"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Imperial Agent":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Doctor Lokin",
                        "Ensign Temple",
                        "Kaliyo",
                        "SCORPIO",
                        "Vector",
                        "2V-R8"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Bounty Hunter":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Blizz",
                        "Gault",
                        "Mako",
                        "Skadge",
                        "Torian Cadera",
                        "2V-R8"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Jedi Knight":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Doc",
                        "Kira Carsen",
                        "Lord Scourge",
                        "Sergeant Rusk",
                        "T7-O1",
                        "C2-N2"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Jedi Consular":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Lt. Iresso",
                        "Nadia Grell",
                        "Qyzen Fess",
                        "Tharan Cedrax",
                        "Zenith",
                        "C2-N2"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Smuggler":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Akaavi Spar",
                        "Bowdaar",
                        "Corso Riggs",
                        "Guss Tuno",
                        "Risha",
                        "C2-N2"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Trooper":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Aric Jorgan",
                        "Elara Dorne",
                        "M1-4X",
                        "Tanno Vik",          
                        "Yuun",
                        "C2-N2"
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Visible;
                    tbCompanion.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "Choose":
                    lpCompanion.ItemsSource = new List<string>()
                    {
                        ""
                    };
                    lpCompanion.Visibility = System.Windows.Visibility.Collapsed;
                    tbCompanion.Visibility = System.Windows.Visibility.Collapsed;
                    break;

            }
            CheckIfCanSave();
        }
        /// <summary>
        /// Every real companion gets the same full skill list, while "Choose" collapses the skill
        /// step. Replacing lpSkill's items lets its selection handler hide or show the duration
        /// step in turn.
        /// </summary>
        private void lpCompanion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first change after TextBlock_Tap is skipped. The flag is cleared here, so
            // later changes are handled normally.
            if (loadingFromExistingTimer == true)
            {
                loadingFromExistingTimer = false;
                return;
            }
            ListPicker lp = (ListPicker)sender;
            companionSelected = lp.SelectedItem.ToString();
            switch (companionSelected)
            {
                case "Choose":
                    lpSkill.ItemsSource = new List<string>()
                    {
                        ""
                    };
                    lpSkill.Visibility = System.Windows.Visibility.Collapsed;
                    tbSkill.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    lpSkill.ItemsSource = new List<string>()
                    {
                        "Choose",
                        "Armormech",
                        "Armstech",
                        "Artifice",
                        "Biochem",
                        "Cybertech",
                        "Synthweaving",
                        "Archaeology",
                        "Bioanalysis",
                        "Diplomacy",
                        "Investigation",
                        "Scavenging",
                        "Slicing",
                        "Treasure Hunting",
                        "Underworld Trading"
                    };
                    lpSkill.Visibility = System.Windows.Visibility.Visible;
                    tbSkill.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
            CheckIfCanSave();
        }
        /// <summary>
        /// Enter moves focus to the page. txtName then loses focus, and txtName_LostFocus runs and
        /// reveals the class step.
        /// </summary>
        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Focus();
            }
        }
        /// <summary>
        /// The character name and the class step are updated only on the add page (pivot index 1).
        /// CheckIfCanSave runs either way.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (pivot.SelectedIndex == 1)//check if addpage
            {
                if (txtName.Text != "" && txtName.Text != " " && txtName != null)
                {
                    characterName = txtName.Text;
                    lpClass.Visibility = System.Windows.Visibility.Visible;
                    tbClass.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    characterName = "";
                    lpClass.Visibility = System.Windows.Visibility.Collapsed;
                    tbClass.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            CheckIfCanSave();
        }

        /// <summary>
        /// Stores the picked duration and reveals the server step, but only on the add page.
        /// tsp.Value is a nullable TimeSpan, and .Value reads the chosen span.
        /// </summary>
        private void tspTimer_ValueChanged(object sender, Coding4Fun.Phone.Controls.Toolkit.ValueChangedEventArgs<TimeSpan> e)
        {
            if (pivot.SelectedIndex == 1)//check if addpage
            {
                TimeSpanPicker tsp = (TimeSpanPicker)sender;
                timeSelected = tsp.Value.Value;

                tbServer.Visibility = Visibility.Visible;
                txtServer.Visibility = Visibility.Visible;
            }

            CheckIfCanSave();
        }

        /// <summary>
        /// Both "Choose" and the lone "" item placed by the companion handler count as no skill,
        /// and both hide the duration step.
        /// </summary>
        private void lpSkill_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPicker lp = (ListPicker) sender;
            skillSelected = lp.SelectedItem.ToString();
            switch (skillSelected)
            {
                case "Choose":
                    tspTimer.Visibility = System.Windows.Visibility.Collapsed;
                    tbTimer.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case "":
                    tspTimer.Visibility = System.Windows.Visibility.Collapsed;
                    tbTimer.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    tspTimer.Visibility = System.Windows.Visibility.Visible;
                    tbTimer.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
            CheckIfCanSave();
        }


        /// <summary>
        /// Stores the server name and shows the save button. CheckIfCanSave runs right after and
        /// re-checks every step, so it decides the button's final visibility.
        /// </summary>
        private void txtServer_LostFocus(object sender, RoutedEventArgs e)
        {
            if (pivot.SelectedIndex == 1)//check if addpage
            {
                if (txtServer.Text != "" || txtServer.Text != " ")
                {
                    serverName = txtServer.Text;
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                }
            }
            CheckIfCanSave();
        }
        /// <summary>
        /// As with txtName, Enter moves focus away so the LostFocus handler stores the server name.
        /// </summary>
        private void txtServer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Saves the timer, then posts a "Timer Saved" analytics event. Its "Existing Timer"
        /// attribute is the string "True" or "False", depending on whether the form was filled by
        /// tapping a saved timer.
        /// </summary>
        private void btnSave_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            SaveTimer();

            var eventAttributes = new Dictionary<string, string>();

            eventAttributes.Add("Existing Timer", AnalyticsLoadingFromExistingTimer.ToString());
            mtiks.Instance.postEventAttributes("Timer Saved", eventAttributes);

            // Both flags are cleared, so the next timer built from scratch is not reported as an
            // existing one or skipped in lpCompanion_SelectionChanged.
            loadingFromExistingTimer = false;
            AnalyticsLoadingFromExistingTimer = false;
        }
        /// <summary>
        /// The order matters. ScheduleReminder adds the alarm and the list entry, SaveList writes
        /// the list with the new entry, and only then does ResetPageToStart clear the form fields
        /// that ScheduleReminder read.
        /// </summary>
        private void SaveTimer()
        {
            ScheduleReminder();
            SaveList();
            ResetPageToStart();
            
        }
        /// <summary>
        /// The fire time is now plus the chosen hours, minutes and seconds, so a duration of
        /// 0:45:30 chosen at 10:00:00 fires at 10:45:30. The alarm name joins server, character,
        /// companion and skill. It is both the key in ScheduledActionService and the entry's
        /// content, so a second timer with the same four values replaces the first.
        /// </summary>
        private void ScheduleReminder()
        {
            RecurrenceInterval reoccur = RecurrenceInterval.None;
            DateTime fireTime = DateTime.Now;
            fireTime = fireTime.AddHours(timeSelected.Hours);
            fireTime = fireTime.AddMinutes(timeSelected.Minutes);
            fireTime = fireTime.AddSeconds(timeSelected.Seconds);
            string reminderName = "@Server: " + serverName
                + "@Character: " + characterName
                + "@Companion: " + companionSelected
                + "@Skill: " + skillSelected;

            Alarm reminder = new Alarm(reminderName);
            reminder.Content = "Server: " + serverName
                + "\nCharacter: " + characterName
                + "\nCompanion: " + companionSelected
                + "\nSkill: " + skillSelected;
            reminder.BeginTime = fireTime;
            reminder.Sound = new Uri("/Resources/r2d2.wav", UriKind.Relative);

            reminder.RecurrenceType = reoccur;
            // With no recurrence and an expiration one second after BeginTime, the alarm fires a
            // single time.
            reminder.ExpirationTime = fireTime.AddSeconds(1);

            // An alarm already using this name (a tapped timer saved again, or identical fields)
            // is removed along with its list entry, and the file is rewritten before the new alarm
            // is added. ScheduledActionService.Add rejects a name that is already in use.
            var existingReminder = ScheduledActionService.Find(reminderName);

            if (existingReminder != null)
            {
                ScheduledActionService.Remove(reminderName);

                // Finds the entry's index by matching content, and the loop stops at the first
                // match.
                int intPos = 0;
                foreach (var ti in timerInfoList)
                {
                    if (ti.content == reminderName)
                        break;
                    intPos++;
                }
                timerInfoList.RemoveAt(intPos);
                SaveList();
            }
            ScheduledActionService.Add(reminder);

            // This is computed after the alarm is added, so the first shown value can be a second
            // short of the chosen duration, for example "0h:45m:29s" for 45:30.
            TimeSpan timeLeftOnTimer = fireTime - DateTime.Now;
            
            string strTimeLeftFormatted = timeLeftOnTimer.Hours + "h:" + timeLeftOnTimer.Minutes + "m:" + timeLeftOnTimer.Seconds + "s" ; 
            // The new timer goes to the top, which is the same place LoadTimerInfoFromFile puts
            // pending timers.
            timerInfoList.Insert(0, new TimerInfo
            {
                characterName = characterName,
                classSelected = classSelected,
                companionSelected = companionSelected,
                skillSelected = skillSelected,
                timeSelected = timeSelected,
                serverName = serverName,
                content = reminderName,
                fireTime = fireTime,
                timeLeft = strTimeLeftFormatted
            });
            
            ResetTimersList();

            // Starts the refresh and switches to the list page. pivot_SelectionChanged also starts
            // dt there whenever a timer is pending.
            dt.Start();
            pivot.SelectedIndex = 0;
        }
        /// <summary>
        /// Whether the empty message shows depends on the number of scheduled notifications in
        /// ScheduledActionService, not on timerInfoList's count. The list box is then rebound to
        /// timerInfoList.
        /// </summary>
        private void ResetTimersList()
        {
            notifications = ScheduledActionService.GetActions<ScheduledNotification>();

            
            if (notifications.Count() > 0)
            {
                EmptyTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                EmptyTextBlock.Visibility = Visibility.Visible;
            }
            TimerListBox.ItemsSource = null;
            TimerListBox.ItemsSource = timerInfoList;
        }

        /// <summary>
        /// Removes from the service each notification whose IsScheduled is false, and refreshes the
        /// list after each removal. It returns at once if ResetTimersList has never filled
        /// notifications.
        /// </summary>
        private void CheckForExpiredReminders()
        {
            if (notifications == null)
                return;

            for (int i = 0; i < notifications.Count(); i++)
            {
                if (!notifications.ElementAt(i).IsScheduled)
                {
                    ScheduledActionService.Remove(notifications.ElementAt(i).Name);
                    ResetTimersList();
                }
            }
        }
        /// <summary>
        /// The menu item's DataContext is the TimerInfo of its row, and that object is used to find
        /// the row's ListBoxItem. The method returns if no container is found, and only a "Delete"
        /// header does anything.
        /// </summary>
        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)// selection as item container control
        {
            var menuItem = sender as Microsoft.Phone.Controls.MenuItem;
            string clickedText = menuItem.Header.ToString();

            ListBoxItem listBoxClickedItem = TimerListBox.ItemContainerGenerator.ContainerFromItem(menuItem.DataContext) as ListBoxItem;

            if (listBoxClickedItem == null)
                return;

            if (clickedText == "Delete")
            {
                // content is the alarm name, so the same string removes the alarm and then finds
                // the list entry.
                string clickedContent = ((TimerInfo)listBoxClickedItem.Content).content;
                ScheduledActionService.Remove(clickedContent);

                int intPos = 0;
                foreach (var ti in timerInfoList)
                {
                    if (ti.content == clickedContent)
                        break;
                    intPos++;
                }
                timerInfoList.RemoveAt(intPos);
                
                // The file is rewritten so the deletion survives a restart. The refresh timer
                // stops once no entries remain.
                SaveList();

                ResetTimersList();

                if (timerInfoList.Count <= 0)
                    dt.Stop();
            }
        }
        /// <summary>
        /// Writes the whole list again from scratch, one line per timer with ']' between fields, in
        /// the order LoadTimerInfoFromFile reads. A '%' or ']' typed into a name is written as
        /// "%25" or "%5D".
        /// </summary>
        private void SaveList()
        {
            var file = IsolatedStorageFile.GetUserStoreForApplication();
            var filename = "saved-timers.txt";

            // FileMode.Create truncates any existing file, so the file always matches the current
            // list exactly. An empty list leaves an empty file.
            var isfs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Create, file);
            using (var writer = new StreamWriter(isfs))
            {
                foreach (TimerInfo ti in timerInfoList)
                {
                    string line = "";
                    // '%' is escaped before ']', so the '%' in an inserted "%5D" is not escaped a
                    // second time. Class, companion and skill come from fixed picker lists and are
                    // written as they are.
                    line += ti.characterName.Replace("%", "%25").Replace("]", "%5D") + "]";
                    line += ti.classSelected + "]";
                    line += ti.companionSelected + "]";
                    line += ti.skillSelected + "]";
                    // TimeSpan.ToString gives the invariant "[d.]hh:mm:ss" form that
                    // TimeSpan.Parse reads back in LoadTimerInfoFromFile.
                    line += ti.timeSelected.ToString() + "]";
                    line += ti.serverName.Replace("%", "%25").Replace("]", "%5D") + "]";
                    line += ti.content.Replace("%", "%25").Replace("]", "%5D") + "]";
                    // The round-trip format does not depend on the culture.
                    line += ti.fireTime.ToString("o") + "]";
                    // timeLeft is the last field and is not escaped. It is built only from numbers
                    // and fixed text, so it holds no ']'.
                    line += ti.timeLeft;
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Copies the tapped timer into the form and shows every step already filled in on the add
        /// page. Saving it again reschedules it from now with the same duration, and the matching
        /// alarm name makes ScheduleReminder replace the old alarm and list entry.
        /// </summary>
        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var tappedTimer = (TimerInfo)((FrameworkElement)sender).DataContext;
            loadingFromExistingTimer = true;
            AnalyticsLoadingFromExistingTimer = true;

            serverName = tappedTimer.serverName;
            characterName = tappedTimer.characterName;
            companionSelected = tappedTimer.companionSelected;
            classSelected = tappedTimer.classSelected;
            skillSelected = tappedTimer.skillSelected;
            timeSelected = tappedTimer.timeSelected;

            txtName.Visibility = System.Windows.Visibility.Visible;
            txtName.Text = characterName;

            lpClass.Visibility = System.Windows.Visibility.Visible;
            // The class must be selected before the companion, because lpClass_SelectionChanged
            // supplies the companion list that the next selection picks from.
            lpClass.SelectedItem = classSelected;

            lpCompanion.Visibility = System.Windows.Visibility.Visible;
            lpCompanion.SelectedItem = companionSelected;
            
            lpSkill.SelectedItem = skillSelected;
            lpSkill.Visibility = System.Windows.Visibility.Visible;

            tspTimer.Visibility = System.Windows.Visibility.Visible;
            tspTimer.Value = timeSelected;

            txtServer.Visibility = System.Windows.Visibility.Visible;
            txtServer.Text = serverName;

            btnSave.Visibility = System.Windows.Visibility.Visible;

            tbClass.Visibility = System.Windows.Visibility.Visible;
            tbCompanion.Visibility = System.Windows.Visibility.Visible;
            tbName.Visibility = System.Windows.Visibility.Visible;
            tbServer.Visibility = System.Windows.Visibility.Visible;
            tbTimer.Visibility = System.Windows.Visibility.Visible;
            tbSkill.Visibility = System.Windows.Visibility.Visible;

            pivot.SelectedIndex = 1;
        }

        /// <summary>
        /// Moving focus to the page ends any text box edit, so its LostFocus handler runs. The
        /// refresh timer runs only on the list page, and only while some timer is pending.
        /// </summary>
        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(pivot.SelectedIndex != 0)
            {
                this.Focus();
                dt.Stop();
            }
            else
            {
                this.Focus();
                if(timerInfoList.Count > 0 && !isAllComplete)
                    dt.Start();
            }
        }

        /// <summary>
        /// The ";component" path loads AboutPage.xaml from the referenced assembly named before it.
        /// </summary>
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/YourLastAboutDialog;component/AboutPage.xaml", UriKind.Relative));
        }
    }
}
