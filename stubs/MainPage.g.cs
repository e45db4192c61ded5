// Stand-in for MainPage.g.cs, the file that the phone build generates from MainPage.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Coding4Fun.Phone.Controls;
using Microsoft.Advertising.Mobile.UI;

namespace TORTimers
{
    public partial class MainPage
    {
        internal Pivot pivot;
        internal TextBlock EmptyTextBlock;
        internal ListBox TimerListBox;
        internal TextBlock tbName;
        internal TextBox txtName;
        internal TextBlock tbClass;
        internal ListPicker lpClass;
        internal TextBlock tbCompanion;
        internal ListPicker lpCompanion;
        internal TextBlock tbSkill;
        internal ListPicker lpSkill;
        internal TextBlock tbTimer;
        internal TimeSpanPicker tspTimer;
        internal TextBlock tbServer;
        internal TextBox txtServer;
        internal Button btnSave;
        internal ListPicker lpSide;
        internal ListPicker lpUpdateTime;
        internal Button btnAbout;
        internal StackPanel AdPanel;
        internal AdControl adBasic;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/TORTimers;component/MainPage.xaml", UriKind.Relative));
            pivot = (Pivot)FindName("pivot");
            EmptyTextBlock = (TextBlock)FindName("EmptyTextBlock");
            TimerListBox = (ListBox)FindName("TimerListBox");
            tbName = (TextBlock)FindName("tbName");
            txtName = (TextBox)FindName("txtName");
            tbClass = (TextBlock)FindName("tbClass");
            lpClass = (ListPicker)FindName("lpClass");
            tbCompanion = (TextBlock)FindName("tbCompanion");
            lpCompanion = (ListPicker)FindName("lpCompanion");
            tbSkill = (TextBlock)FindName("tbSkill");
            lpSkill = (ListPicker)FindName("lpSkill");
            tbTimer = (TextBlock)FindName("tbTimer");
            tspTimer = (TimeSpanPicker)FindName("tspTimer");
            tbServer = (TextBlock)FindName("tbServer");
            txtServer = (TextBox)FindName("txtServer");
            btnSave = (Button)FindName("btnSave");
            lpSide = (ListPicker)FindName("lpSide");
            lpUpdateTime = (ListPicker)FindName("lpUpdateTime");
            btnAbout = (Button)FindName("btnAbout");
            AdPanel = (StackPanel)FindName("AdPanel");
            adBasic = (AdControl)FindName("adBasic");
        }
    }
}
