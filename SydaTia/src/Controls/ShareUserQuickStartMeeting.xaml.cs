/*
 * Books and starts an instant one-hour meeting for an account without its own room. Init fills the
 * topic with the nickname plus a default meeting name, and lists the room sizes that have at least
 * one free room from now for that hour. The button handler reads the hosting MainWindow from Tag
 * for its message and loading boxes. It checks the meeting state, the topic and the chosen size,
 * then books the room and starts the conference with the number the booking returns. Init must run
 * before the button is used, because the size list is only filled there.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SydaTia.Models.Response;
using SydaTia.ViewModels;

namespace SydaTia.Controls
{
    /// <summary>
    /// The instant meeting of an account without a room of its own: a meeting of an hour is
    /// booked from now, in a room size that is free, and started.
    /// </summary>
    public partial class ShareUserQuickStartMeeting : UserControl, IControlBase
    {
        /// <summary>
        /// The same hour is used for the availability query and for the booked end time, so the
        /// listed sizes match the slot that is booked.
        /// </summary>
        private const int DurationMinutes = 60;

        public ShareUserQuickStartMeeting()
        {
            InitializeComponent();
        }

        public void Init()
        {
            txtTopic.Text = App.NickName + FindResource("appointment_defaultMeetingName").ToString();
            // Only sizes with a free room are offered. For example, rooms of 10 (2 free), 25 (0
            // free) and 50 (1 free) give the list 10, 50.
            capacityComboBox.ItemsSource = App.ConferenceService.GetMeetingRoomsAvailability(DateTime.Now, DurationMinutes, 0)
                .Where(room => room.AvailableCount > 0)
                .Select(room => room.Capacity)
                .ToList();
            // When no size is free, nothing is selected, and a click then shows the booking error.
            capacityComboBox.SelectedIndex = capacityComboBox.Items.Count > 0 ? 0 : -1;
        }

        private void btnStartMeeting_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Tag as MainWindow;
            if (App.InMeetingProcess)
            {
                mainWindow.ShowMessageBox(FindResource("AlreadyInMeeting").ToString(), "");
                return;
            }
            if (string.IsNullOrWhiteSpace(txtTopic.Text))
            {
                mainWindow.ShowMessageBox(FindResource("appointment_emptyTopic").ToString(), "");
                return;
            }
            // This also covers an empty list, because SelectedItem is then null and null is not an
            // int.
            if (!(capacityComboBox.SelectedItem is int))
            {
                mainWindow.ShowMessageBox(FindResource("ReserveRoomError").ToString(), FindResource("ReserveRoomErrorDescription").ToString());
                return;
            }

            mainWindow.ShowLoadingBox();
            try
            {
                DateTime now = DateTime.Now;
                var details = new AppointmentDetails
                {
                    AppointmentType = AppointmentTypeEnum.Selection,
                    ConfName = txtTopic.Text.Trim(),
                    StartTime = now,
                    EndTime = now.AddMinutes(DurationMinutes),
                    OptionVideoHost = (int)OptionVideoHostStatus.Yes,
                    OptionVideoParticipants = (int)OptionVideoParticipantsStatus.Yes,
                    ConfNumParties = (int)capacityComboBox.SelectedItem
                };
                // The booking call fills this with the new meeting's number.
                string meetingNumber = "";
                string message;
                if (!App.ConferenceService.ShareUserConfReservation(details, ref meetingNumber, out message))
                {
                    mainWindow.ShowMessageBox(FindResource("ReserveRoomError").ToString(), FindResource("ReserveRoomErrorDescription").ToString());
                    return;
                }

                // Starting takes an Appointment, so the booked topic, times and returned number
                // are copied into one that this account owns.
                var appointment = new Appointment
                {
                    MeetingNumber = meetingNumber,
                    ConfName = details.ConfName,
                    StartTime = details.StartTime,
                    EndTime = details.EndTime,
                    IsOwn = true
                };
                string resultResourceKey = "";
                // On failure the call may leave a resource key that names the message to show.
                if (!App.ConferenceService.StartConference(appointment, ref resultResourceKey))
                {
                    // The meeting is released whether or not there is a message to show.
                    App.ReleaseMeeting();
                    if (!string.IsNullOrEmpty(resultResourceKey))
                    {
                        mainWindow.ShowMessageBox(FindResource(resultResourceKey).ToString(), "");
                    }
                }
            }
            finally
            {
                // The loading box is hidden on every exit after it was shown, including the early
                // return after a failed booking and any exception.
                mainWindow.HideLoadingBox();
            }
        }
    }
}
