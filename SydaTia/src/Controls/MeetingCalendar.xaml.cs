using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// A month calendar that shows the days with meetings in bold. SelectedDateChanged tells of a
    /// day picked, CalendarDateChanged of another month paged to, CalendarDateChangedByOther of a
    /// day set by another control.
    /// </summary>
    public partial class MeetingCalendar : UserControl
    {
        public static readonly DependencyProperty AppointmentDatesProperty =
            DependencyProperty.Register("AppointmentDates", typeof(ObservableCollection<DateTime>), typeof(MeetingCalendar), new PropertyMetadata(null));

        public event Action<DateTime> SelectedDateChanged;
        public event Action CalendarDateChanged;
        public event Action CalendarDateChangedByOther;

        /// <summary>
        /// Set while the code moves the calendar, so only the user's paging raises
        /// CalendarDateChanged.
        /// </summary>
        private bool settingDate;

        public MeetingCalendar()
        {
            InitializeComponent();
            calendar.SelectedDate = DateTime.Now.Date;
        }

        public DateTime SelectedDate
        {
            get { return calendar.SelectedDate ?? calendar.DisplayDate.Date; }
        }

        public ObservableCollection<DateTime> AppointmentDates
        {
            get { return (ObservableCollection<DateTime>)GetValue(AppointmentDatesProperty); }
            set { SetValue(AppointmentDatesProperty, value); }
        }

        /// <summary>
        /// Picks the day as if the user had clicked it.
        /// </summary>
        public void SetSelectedDate(DateTime date)
        {
            Select(date);
            RaiseSelectedDateChanged();
        }

        /// <summary>
        /// Picks the day for another control; CalendarDateChangedByOther is raised when asked.
        /// </summary>
        public void SetSelectedDateByOtherEvent(DateTime date, bool raiseEvent)
        {
            Select(date);
            var handler = CalendarDateChangedByOther;
            if (raiseEvent && handler != null)
            {
                handler();
            }
        }

        private void Select(DateTime date)
        {
            settingDate = true;
            try
            {
                calendar.DisplayDate = date.Date;
                calendar.SelectedDate = date.Date;
            }
            finally
            {
                settingDate = false;
            }
        }

        private void RaiseSelectedDateChanged()
        {
            var handler = SelectedDateChanged;
            if (handler != null)
            {
                handler(SelectedDate);
            }
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!settingDate && calendar.SelectedDate.HasValue)
            {
                RaiseSelectedDateChanged();
            }
        }

        private void calendar_DisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
        {
            bool otherMonth = e.RemovedDate.HasValue && e.AddedDate.HasValue
                && (e.RemovedDate.Value.Year != e.AddedDate.Value.Year || e.RemovedDate.Value.Month != e.AddedDate.Value.Month);
            if (settingDate || !otherMonth)
            {
                return;
            }
            // The selected day follows the user's paging into the month now shown, so that month
            // is the one loaded.
            DateTime shown = e.AddedDate.Value;
            if (SelectedDate.Year != shown.Year || SelectedDate.Month != shown.Month)
            {
                Select(new DateTime(shown.Year, shown.Month, 1));
            }
            var handler = CalendarDateChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
