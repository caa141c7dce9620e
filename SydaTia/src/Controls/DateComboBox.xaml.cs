using System;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// Picks a day from the start date on; SelectedDateChanged tells of the user's choice only.
    /// </summary>
    public partial class DateComboBox : UserControl
    {
        public event Action<DateTime> SelectedDateChanged;

        private bool settingDate;

        public DateComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The earliest day that can be picked.
        /// </summary>
        public void SetStartDate(DateTime startDate)
        {
            settingDate = true;
            datePicker.DisplayDateStart = startDate.Date;
            settingDate = false;
        }

        public void SetDate(DateTime date)
        {
            settingDate = true;
            datePicker.SelectedDate = date.Date;
            datePicker.DisplayDate = date.Date;
            settingDate = false;
        }

        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var handler = SelectedDateChanged;
            if (!settingDate && datePicker.SelectedDate.HasValue && handler != null)
            {
                handler(datePicker.SelectedDate.Value);
            }
        }
    }
}
