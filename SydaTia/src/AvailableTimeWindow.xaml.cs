/*
 * Lists the start times that work for the chosen room size and returns the one the user confirms.
 * InitUI, called after the properties are set, fills the size box and the list, and changing the
 * size rebuilds the list. Pressing OK with a time picked sets SelectedStartTime and Confirmed,
 * which the caller reads after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SydaTia.Models.Response;

namespace SydaTia
{
    /// <summary>
    /// The times, in steps of 15 minutes over the scheduled day and the next, at which a room of
    /// the chosen size is free for the whole meeting, its start-ahead time included.
    /// </summary>
    public partial class AvailableTimeWindow : Window
    {
        private const int StepMinutes = 15;

        public int StartAhead { get; set; }

        public DateTime ScheduleDate { get; set; }

        public TimeSpan MeetingDuration { get; set; }

        public int SelectedRoomCapacity { get; set; }

        public List<RoomBasicMeetingListDataModel> RoomList { get; set; }

        public ObservableCollection<int> RoomCapacityList { get; set; }

        public bool Confirmed { get; private set; }

        public DateTime SelectedStartTime { get; private set; }

        public AvailableTimeWindow()
        {
            InitializeComponent();
        }

        public void InitUI()
        {
            capacityComboBox.ItemsSource = RoomCapacityList;
            capacityComboBox.SelectedItem = SelectedRoomCapacity;
            ShowFreeTimes();
        }

        private void ShowFreeTimes()
        {
            // Only rooms of exactly the chosen size are tried; a null RoomList gives no times at
            // all.
            var rooms = (RoomList ?? new List<RoomBasicMeetingListDataModel>()).Where(room => room.RoomParties == SelectedRoomCapacity).ToList();
            DateTime time = ScheduleDate.Date;
            DateTime earliest = DateTime.Now.AddMinutes(StartAhead);
            var freeTimes = new List<DateTime>();
            // Runs from midnight of the scheduled day to midnight two days later, 192 steps of 15
            // minutes, and skips any slot earlier than now plus StartAhead.
            for (; time < ScheduleDate.Date.AddDays(2); time = time.AddMinutes(StepMinutes))
            {
                // A slot counts if any one room is free from StartAhead before it to the meeting's
                // end: with StartAhead 10 and a 60-minute meeting at 9:00, 8:50 to 10:00 must be
                // free.
                if (time >= earliest && rooms.Any(room => IsFree(room, time.AddMinutes(-StartAhead), time + MeetingDuration)))
                {
                    freeTimes.Add(time);
                }
            }
            startTimeListBox.ItemsSource = freeTimes;
            // The scheduled time stays selected only if it falls exactly on a free slot.
            startTimeListBox.SelectedItem = freeTimes.Contains(ScheduleDate) ? (object)ScheduleDate : null;
        }

        /// <summary>
        /// A room's meeting holds it from its start-ahead time to its end.
        /// </summary>
        private static bool IsFree(RoomBasicMeetingListDataModel room, DateTime from, DateTime to)
        {
            // A room is free when each of its meetings ends by from, or only holds the room from
            // to onward. Touching ends count as free, so a meeting held from 10:00 does not block
            // one ending at 10:00; a room with no meetings is free.
            return (room.Meetings ?? new List<RoomConfDataModel>()).All(meeting =>
                meeting.StartTime.AddMinutes(meeting.Duration) <= from || meeting.StartTime.AddMinutes(-meeting.BeforeTime) >= to);
        }

        private void capacityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (capacityComboBox.SelectedItem is int)
            {
                SelectedRoomCapacity = (int)capacityComboBox.SelectedItem;
                ShowFreeTimes();
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Without a picked time, OK does nothing and the window stays open.
            if (!(startTimeListBox.SelectedItem is DateTime))
            {
                return;
            }
            SelectedStartTime = (DateTime)startTimeListBox.SelectedItem;
            Confirmed = true;
            Close();
        }
    }
}
