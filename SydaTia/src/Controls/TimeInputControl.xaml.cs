using System;
using System.Linq;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// A meeting's start: the day it is set to, with the hour and the minute (in steps of 15, and
    /// the minute set) the user picks. SelectedTimeChanged tells of the user's choice only.
    /// </summary>
    public partial class TimeInputControl : UserControl
    {
        private const int MinuteStep = 15;

        public event Action<DateTime> SelectedTimeChanged;

        private DateTime date = DateTime.Now.Date;
        private bool settingTime;

        public TimeInputControl()
        {
            InitializeComponent();
            hourComboBox.ItemsSource = Enumerable.Range(0, 24).ToList();
            SetTime(DateTime.Now);
        }

        public DateTime SelectedTime
        {
            get
            {
                int hour = hourComboBox.SelectedItem is int ? (int)hourComboBox.SelectedItem : 0;
                int minute = minuteComboBox.SelectedItem is int ? (int)minuteComboBox.SelectedItem : 0;
                return date.AddHours(hour).AddMinutes(minute);
            }
        }

        /// <summary>
        /// Sets the day and the time; a minute off the 15-minute steps (an edited meeting's start)
        /// is listed beside them, so it stays until the user picks another.
        /// </summary>
        public void SetTime(DateTime time)
        {
            settingTime = true;
            date = time.Date;
            hourComboBox.SelectedItem = time.Hour;
            minuteComboBox.ItemsSource = Enumerable.Range(0, 60 / MinuteStep).Select(i => i * MinuteStep)
                .Union(new[] { time.Minute }).OrderBy(minute => minute).ToList();
            minuteComboBox.SelectedItem = time.Minute;
            settingTime = false;
        }

        private void timeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var handler = SelectedTimeChanged;
            if (!settingTime && handler != null)
            {
                handler(SelectedTime);
            }
        }
    }
}
