/*
 * Schedules a new meeting or edits an existing one in a WPF form, with the behaviour set by
 * OperateMode and by App.AccountType (Shared, Exclusive or Concurrent). Init puts the form in
 * Schedule mode with an empty AppointmentDetails. SetAppointmentInfo puts it in Edit mode and
 * fills the controls from a stored appointment. Setting OperateMode runs UpdateChildControlsState,
 * which shows, hides and enables controls for that mode and account type. Changes to time,
 * duration or start-ahead call UpdateMeetingRoomsCapacityInfo, unless the
 * UpdateRoomsAvailabilityWhenSelectionChange flag is off while several combo boxes are set
 * together. okBtn_Click checks the form, reserves or modifies through App.ConferenceService, then
 * shows a result window or returns to the my-meetings view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using SydaTia.Models.Response;
using SydaTia.ViewModels;

namespace SydaTia
{
    public partial class AppointmentControl : UserControl, Controls.IControlBase
    {
        public static readonly DependencyProperty SelectedMeetingRoomProperty = DependencyProperty.Register("SelectedMeetingRoom", typeof(MeetingRoom), typeof(AppointmentControl), new PropertyMetadata(null));
        /// <summary>
        /// The default AppointmentDetails object is created once, when the property is registered,
        /// and every instance returns it until ConfInfo is set. Init and SetAppointmentInfo both
        /// assign their own object.
        /// </summary>
        public static readonly DependencyProperty confInfoProperty = DependencyProperty.Register("ConfInfo", typeof(AppointmentDetails), typeof(AppointmentControl), new PropertyMetadata(new AppointmentDetails()));
        /// <summary>
        /// DateTime.Now is read once, when the property is registered. The default is therefore the
        /// time the type was first used, not the time an instance is created. Init and the calendar
        /// handlers overwrite it.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(AppointmentControl), new PropertyMetadata(DateTime.Now));

        public static string MeetingTheme = null;

        /// <summary>
        /// Schedule creates a meeting and Edit modifies the one loaded by SetAppointmentInfo. The
        /// numeric values 0 and 1 are not used for anything in this code.
        /// </summary>
        public enum AppointmentControlOperateMode
        {
            Schedule = 0,
            Edit = 1,
        }

        /// <summary>
        /// When false, the hour and start-ahead selection handlers skip
        /// UpdateMeetingRoomsCapacityInfo. Callers clear it before setting several combo boxes in a
        /// row, set it again, then make one explicit refresh, so the service is queried once
        /// instead of once per change.
        /// </summary>
        private bool UpdateRoomsAvailabilityWhenSelectionChange;
        /// <summary>
        /// Start time of the appointment loaded for editing. A failed Shared or Exclusive
        /// modification in okBtn_Click puts timeInput back to this value.
        /// </summary>
        private DateTime meetingStartTime;
        private DispatcherTimer timerHidePswdPrompt;
        /// <summary>
        /// Last availability list returned for Shared accounts. Its order matches the items
        /// UpdateAvailableRooms adds to CapacityWithAvailabilityComboBox, so that combo's
        /// SelectedIndex is used directly as an index into this list. It is null until
        /// UpdateAvailableRooms first runs.
        /// </summary>
        private List<RoomCapacityModel> RoomsCapacityList;
        private DispatcherTimer timerHideTopicPrompt;
        /// <summary>
        /// Remaining concurrent count from the last UpdateLeftConcurrentCount call. It is formatted
        /// into the prompt text there.
        /// </summary>
        private int LeftConcurrentCount;

        /// <summary>
        /// Shows the current local time zone name. A resource keyed by the zone's Id is used if one
        /// exists; otherwise TimeZoneInfo's DisplayName is used. It runs on the UI thread and is
        /// invoked about once a second by the watcher thread that AutoRefreshTimeZone starts.
        /// </summary>
        private void RefreshTimeZone()
        {
            // update system timezone info
            TimeZoneInfo.ClearCachedData();
            object localizedZoneName = System.Windows.Application.Current.TryFindResource(TimeZoneInfo.Local.Id);
            string currentTmZoneDisplayName = TimeZoneInfo.Local.DisplayName;
            if (localizedZoneName != null)
            {
                currentTmZoneDisplayName = localizedZoneName.ToString();
            }
            // The text is written only when it differs, so the once-a-second call does not reset
            // the TextBlock when nothing has changed.
            if (currentTmZoneDisplayName != timeZoneInfo.Text)
            {
                timeZoneInfo.Text = currentTmZoneDisplayName;
            }
        }

        /// <summary>
        /// Handles pastes into txtTopic, which the typed-input handlers never see. A paste that
        /// would push the topic past 128 characters is cancelled and the length prompt is shown.
        /// Otherwise the pasted text is replaced by a copy in which each of the nine characters
        /// blocked for typing is turned into a space.
        /// </summary>
        private void OnPasteToMeetingTopic(object sender, DataObjectPastingEventArgs e)
        {
            string textData = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            // Data with no text, such as an image, cannot go into the topic.
            if (textData == null)
            {
                e.CancelCommand();
                return;
            }

            // The resulting length is the current length, minus the selection the paste replaces,
            // plus the pasted length. For example, 120 characters with 5 selected and 14 pasted
            // gives 129, so the paste is cancelled.
            if (txtTopic.Text.Length - txtTopic.SelectionLength + textData.Length > 128)
            {

                e.CancelCommand();
                //出现超长提示
                MeetingTopicPromptTextBlock.Text = FindResource("appointment_MeetingTopicLengthPrompt").ToString();
                MeetingTopicPrompt.Visibility = System.Windows.Visibility.Visible;
                // Any earlier hide timer is stopped first so that an older countdown cannot hide
                // this new prompt early. The prompt then collapses three seconds after the latest
                // rejection.
                if (timerHideTopicPrompt != null)
                {
                    timerHideTopicPrompt.Stop();
                    timerHideTopicPrompt = null;
                }
                timerHideTopicPrompt = new DispatcherTimer();
                timerHideTopicPrompt.Interval = new TimeSpan(0, 0, 3);//Set time
                timerHideTopicPrompt.Tick += TimerHideTopicPrompt_Tick;
                timerHideTopicPrompt.Start();

            }
            else
            {
                // Each replacement swaps one character for one space, so the length stays the
                // value just checked against 128.
                textData = textData.Replace("\\", " ");
                textData = textData.Replace("/", " ");
                textData = textData.Replace(":", " ");
                textData = textData.Replace("\"", " ");
                textData = textData.Replace("*", " ");
                textData = textData.Replace("?", " ");
                textData = textData.Replace("<", " ");
                textData = textData.Replace(">", " ");
                textData = textData.Replace("|", " ");

                // A new DataObject holding only the cleaned text replaces the pasted data for this
                // paste alone.
                DataObject d = new DataObject();
                d.SetText(textData);
                e.DataObject = d;
            }
        }

        /// <summary>
        /// Start-ahead spans in minutes, filled by the constructor.
        /// StartMeetingAheadComboBox.SelectedIndex is used directly as an index into this list
        /// throughout the file.
        /// </summary>
        List<int> StartAheadSpanList = new List<int>();
        /// <summary>
        /// Holds 0 to 23, so each index equals its hour value. SetAppointmentInfo and okBtn_Click
        /// rely on this when they convert between hours and indexes.
        /// </summary>
        private ObservableCollection<int> HourSelectList = new ObservableCollection<int>();
        /// <summary>
        /// Schedule-mode minute choices: 0, 15, 30 and 45.
        /// </summary>
        private ObservableCollection<int> MinuteSelectList = new ObservableCollection<int>();
        /// <summary>
        /// Holds every minute from 0 to 59, so an edited meeting whose duration minutes are not on
        /// the 15-minute grid can still be shown. Here too the index equals the value.
        /// </summary>
        private ObservableCollection<int> MinuteSelectListForEditMeeting = new ObservableCollection<int>();
        /// <summary>
        /// In Shared edit mode this holds one item only: the loaded appointment's party count,
        /// which is shown but cannot be chosen from a list.
        /// </summary>
        private ObservableCollection<int> RoomCapacityListForEditMeeting = new ObservableCollection<int>();
        /// <summary>
        /// Step of the schedule-mode minute list: 60 / 15 gives 4 entries.
        /// hourInput_SelectedNumberChanged also uses it as an index into the 0–59 list, where index
        /// 15 holds the value 15.
        /// </summary>
        private const int kMinuteStep = 15;

        /// <summary>
        /// Builds the fixed selection lists and wires the topic and password input filters. Meeting
        /// data is filled in later by Init or SetAppointmentInfo.
        /// </summary>
        public AppointmentControl()
        {
            BizDebugger.Instance.Debug("Start init AppointmentControl");
            InitializeComponent();

            AutoRefreshTimeZone();

            // block invalid char for meeting topic
            DataObject.AddPastingHandler(txtTopic, this.OnPasteToMeetingTopic);
            // Both the in-progress IME composition and the committed text go through
            // PreviewMeetingTopicTextInput, so blocked characters are stopped while composing as
            // well as on commit.
            TextCompositionManager.AddPreviewTextInputUpdateHandler(txtTopic, txtTopic_PreviewTextInputUpdate);
            TextCompositionManager.AddPreviewTextInputHandler(txtTopic, txtTopic_PreviewTextInput);

            //init hour/minute list
            for (int i = 0; i < 24; i++)
            {
                HourSelectList.Add(i);
            }
            this.hourSelectComboBox.ItemsSource = HourSelectList;

            for (int i = 0; i < 60 / kMinuteStep; i++)
            {
                MinuteSelectList.Add(i * kMinuteStep);
            }
            this.minuteSelectComboBox.ItemsSource = MinuteSelectList;

            for (int i = 0; i < 60; i++)
            {
                MinuteSelectListForEditMeeting.Add(i);
            }
            this.minuteSelectComboBoxForEditMeeting.ItemsSource = MinuteSelectListForEditMeeting;

            //Block invalid character for MeetingPassword
            DataObject.AddPastingHandler(this.txtHostPassword, this.PasteMeetingPswdHandler);

            // Spans of 0, 30 and 60 minutes, in the order the start-ahead combo's indexes map to
            // them.
            StartAheadSpanList.Add(0);
            StartAheadSpanList.Add(30);
            StartAheadSpanList.Add(60);

            // The recurring-meeting tip stays hidden until cbxIsCycle is checked.
            this.cycleMeetingTip.Visibility = Visibility.Collapsed;

            CapacityComboxBoxForEditMeeting.ItemsSource = RoomCapacityListForEditMeeting;
        }

        /// <summary>
        /// 系统时区手动设置
        /// </summary>
        private void timeZoneInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the system time-zone dialog through the conference service. A zone change made
            // there is picked up by the next RefreshTimeZone pass.
            App.ConferenceService.DisplaySystemTimeZoneDialog();
        }

        /// <summary>
        /// Starts a thread that loops without end. On each pass it runs RefreshTimeZone on the UI
        /// thread, then sleeps one second.
        /// </summary>
        private void AutoRefreshTimeZone()
        {
            Thread watchTimeZoneThread = new Thread(() =>
            {
                while (true)
                {
                    // Dispatcher.Invoke is synchronous, so the thread waits for each refresh to
                    // finish and refreshes cannot pile up. SystemIdle priority makes the refresh
                    // wait until the dispatcher has no other work.
                    this.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new DelegateSetNewestTimeZone(() =>
                    {
                        RefreshTimeZone();
                    }));

                    System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(1));
                }
            });

            watchTimeZoneThread.Name = "TimeZoneWatcherThread";
            // A background thread does not keep the process alive once the foreground threads have
            // ended.
            watchTimeZoneThread.IsBackground = true;
            watchTimeZoneThread.Start();
        }

        /// <summary>
        /// Resets the form to Schedule mode with a fresh AppointmentDetails. If ignoreInit is set,
        /// that one call leaves the form as it is and clears the flag. The live-streaming
        /// container's visibility is updated in both cases.
        /// </summary>
        public void Init()
        {
            var watch = new BizDebugger("AppointmentControl.Init");

            // update live streaming container visibility
            if (App.SupportLiveStreaming)
            {
                LiveStreamingContainer.Visibility = Visibility.Visible;
            }
            else
            {
                LiveStreamingContainer.Visibility = Visibility.Collapsed;
            }

            // ignoreInit is one-shot: it makes exactly one Init call skip the reset.
            if (ignoreInit == true)
            {
                ignoreInit = false;
            }
            else
            {
                watch.Debug("Finished the 1st step");
                OperateMode = AppointmentControlOperateMode.Schedule;
                //init conf info
                ConfInfo = new AppointmentDetails();
                // The start is the next whole hour: at 14:20, adding one hour gives 15:20, which
                // is truncated to 15:00. At 23:30, AddHours moves into the next day, so the date
                // advances too.
                DateTime now = DateTime.Now.AddHours(1);
                DateTime sdateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                timeInput.SetTime(sdateTime);
                SelectedDate = sdateTime;

                watch.Debug("Finished room list loading");

                //update calender
                GetMeetingList(meetingCalendar.SelectedDate, true);
                watch.Debug("Finished GetMeetingList");

                // With the flag off, the three SelectedIndex changes do not each query
                // availability; one explicit refresh follows. Hour index 1 with minute index 0
                // gives a default duration of 1 h 0 min, and start-ahead index 0 is 0 minutes.
                UpdateRoomsAvailabilityWhenSelectionChange = false;
                hourSelectComboBox.SelectedIndex = 1;
                minuteSelectComboBox.SelectedIndex = 0;
                StartMeetingAheadComboBox.SelectedIndex = 0;
                UpdateRoomsAvailabilityWhenSelectionChange = true;
                UpdateMeetingRoomsCapacityInfo();

                scrollView.ScrollToTop();
            }

            watch.Debug("Finished All");
        }

        private AppointmentControlOperateMode OperateMode_;
        /// <summary>
        /// Every set, even to the same value, reruns UpdateChildControlsState. In Schedule mode
        /// that also clears the host password, live streaming and concurrent count inputs.
        /// </summary>
        public AppointmentControl.AppointmentControlOperateMode OperateMode
        {
            get
            {
                return OperateMode_;
            }
            set
            {
                OperateMode_ = value;
                UpdateChildControlsState();
            }
        }

        /// <summary>
        /// Calls the service synchronously for the user's meetings across the whole calendar month
        /// that contains date, from the first day at 00:00:00 to the last day at 23:59:59.
        /// DaysInMonth gives the last day, so a leap-year February ends on the 29th. Each item
        /// becomes an Appointment whose EndTime is StartTime plus Duration minutes.
        /// </summary>
        private List<ViewModels.Appointment> GetAppointmentListForCurrentUser(DateTime date)
        {
            List<ViewModels.Appointment> appointments = new List<Appointment>();

            var monthBeginTime = new DateTime(date.Year, date.Month, 1);
            var monthEndTime = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month), 23, 59, 59);

            var meetingList = App.ConferenceService.GetConfsByLoginNameAndTime(monthBeginTime, monthEndTime, false);
            foreach (var item in meetingList)
            {
                ViewModels.Appointment app = new Appointment()
                {
                    StartTime = item.StartTime,
                    EndTime = item.StartTime.AddMinutes(item.Duration),
                    MeetingNumber = item.MeetingNumber,
                    ConfName = item.ConfName,
                    HostName = item.HostName,
                    TToken = item.TToken,
                    TUserID = item.TUserID
                };

                appointments.Add(app);
            }

            return appointments;
        }

        /// <summary>
        /// Runs the month query on a thread-pool task so the service call does not block the UI.
        /// BeginInvoke then passes the results back to the UI thread, because meetingCalendar can
        /// only be touched there.
        /// </summary>
        private void GetMeetingList(DateTime date, bool clearTimePicker = true)
        {
            Action task = new Action(() =>
            {
                var appointments = GetAppointmentListForCurrentUser(date);
                this.Dispatcher.BeginInvoke(new Action<List<Appointment>>((List<Appointment> appointsForCalender) =>
                {

                    // Grouping by StartTime.Date gives one key per day, so a day with several
                    // meetings is marked once.
                    var query = appointsForCalender.GroupBy(a => a.StartTime.Date);
                    this.meetingCalendar.AppointmentDates = new ObservableCollection<DateTime>(query.Select(g => g.Key));

                }), appointments);
            });

            Task.Factory.StartNew(task);
        }

        /// <summary>
        /// Returns the details panel to its starting look: scrolled to the top, both expanders
        /// open, and datePicker's start date set to now.
        /// </summary>
        private void ResetDetailsUI()
        {
            scrollView.ScrollToTop();
            meetingExpander.IsExpanded = true;
            videoExpander.IsExpanded = true;
            datePicker.SetStartDate(DateTime.Now);
        }

        /// <summary>
        /// Moves the form to the day picked in the calendar. It reloads the month's marks, sets the
        /// start to that date, resets duration to 1 h and start-ahead to 0, then makes one
        /// availability refresh while the loading box is shown.
        /// </summary>
        private void meetingCalendar_SelectedDateChanged(DateTime selectedDate)
        {
            // Tag holds the owning MainWindow, which provides the loading box.
            MainWindow mainWindow = Tag as MainWindow;
            mainWindow.ShowLoadingBox();
            GetMeetingList(meetingCalendar.SelectedDate, true);
            //update right
            DateTime sdateTime = selectedDate;
            // A picked date at or before now, such as today at 00:00, is replaced by the next
            // whole hour, so the suggested start is not in the past.
            if (sdateTime <= DateTime.Now)
            {
                DateTime now = DateTime.Now.AddHours(1);
                sdateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            }
            SelectedDate = sdateTime;
            timeInput.SetTime(sdateTime);

            UpdateRoomsAvailabilityWhenSelectionChange = false;
            hourSelectComboBox.SelectedIndex = 1;
            minuteSelectComboBox.SelectedIndex = 0;
            StartMeetingAheadComboBox.SelectedIndex = 0;
            UpdateRoomsAvailabilityWhenSelectionChange = true;

            ResetDetailsUI();
            UpdateMeetingRoomsCapacityInfo();
            mainWindow.HideLoadingBox();
        }

        /// <summary>
        /// Same steps as meetingCalendar_SelectedDateChanged, but the date is read from
        /// meetingCalendar.SelectedDate because this event carries no argument.
        /// </summary>
        private void meetingCalendar_CalendarDateChanged()
        {
            MainWindow mainWindow = Tag as MainWindow;
            mainWindow.ShowLoadingBox();
            GetMeetingList(meetingCalendar.SelectedDate, true);
            //update right
            DateTime sdateTime = meetingCalendar.SelectedDate;
            if (sdateTime <= DateTime.Now)
            {
                DateTime now = DateTime.Now.AddHours(1);
                sdateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            }
            SelectedDate = sdateTime;
            timeInput.SetTime(sdateTime);

            UpdateRoomsAvailabilityWhenSelectionChange = false;
            hourSelectComboBox.SelectedIndex = 1;
            minuteSelectComboBox.SelectedIndex = 0;
            StartMeetingAheadComboBox.SelectedIndex = 0;
            UpdateRoomsAvailabilityWhenSelectionChange = true;

            ResetDetailsUI();
            UpdateMeetingRoomsCapacityInfo();
            mainWindow.HideLoadingBox();
        }

        /// <summary>
        /// The setter changes the object passed in: an empty or null ConfName is filled with
        /// App.NickName followed by the localized default-name text. The value is then stored and
        /// OnPropertyChanged is called with the old and new values.
        /// </summary>
        public AppointmentDetails ConfInfo
        {
            get { return (AppointmentDetails)GetValue(confInfoProperty); }
            set
            {
                var oldValue = this.ConfInfo;
                if (string.IsNullOrEmpty(value.ConfName))
                {
                    value.ConfName = App.NickName + FindResource("appointment_defaultMeetingName")?.ToString();
                }
                SetValue(confInfoProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(confInfoProperty, oldValue, value));
            }
        }

        private void meetingCalendar_CalendarDateChangedByOther()
        {
        }
        /// <summary>
        /// Setting this also pushes the new date to datePicker, so the two stay in step.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set
            {
                var oldValue = this.SelectedDate;
                SetValue(SelectedDateProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(SelectedDateProperty, oldValue, value));

                //update datepicker
                datePicker.SetDate(value);
            }
        }

        /// <summary>
        /// Loads an existing appointment for editing; null input is ignored. OperateMode is set
        /// first so the Edit layout from UpdateChildControlsState is in place before the values are
        /// filled in.
        /// </summary>
        public void SetAppointmentInfo(AppointmentDetails appointmentInfo)
        {
            if (appointmentInfo == null)
            {
                return;
            }

            OperateMode = AppointmentControlOperateMode.Edit;
            ConfInfo = appointmentInfo; //update appointment info
            meetingStartTime = appointmentInfo.StartTime;

            // The host password option is checked when HostKey is non-empty. Setting unchecked
            // clears the text through hostPassword_Unchecked.
            this.hostPassword.IsChecked = !string.IsNullOrEmpty(ConfInfo.HostKey); //update host pswd control
            this.cbxIsCycle.IsChecked = appointmentInfo.IsCycle;

            // Calling the handler directly makes the password box's visibility match even when
            // IsChecked kept its old value and so raised no event.
            hostPassword_Checked(null, null);

            //update start time
            SelectedDate = appointmentInfo.StartTime;
            timeInput.SetTime(appointmentInfo.StartTime);

            //update duration
            UpdateRoomsAvailabilityWhenSelectionChange = false;
            // IndexOf on the 0–23 list returns the hour itself. For example, a 2 h 20 min duration
            // selects index 2.
            hourSelectComboBox.SelectedIndex = this.HourSelectList.IndexOf(appointmentInfo.Duration.Hours);
            // Minutes on the grid (0, 15, 30, 45) use the schedule combo. Other minutes use the
            // 0–59 combo: 20 gives -1 here and index 20 there, and only that combo is made
            // visible. okBtn_Click and UpdateLeftConcurrentCount choose their minute source by
            // that visibility.
            int selectedMinuteIndex = this.MinuteSelectList.IndexOf(appointmentInfo.Duration.Minutes);
            if (selectedMinuteIndex != -1)
            {
                minuteSelectComboBox.SelectedIndex = selectedMinuteIndex;
                minuteSelectComboBox.Visibility = System.Windows.Visibility.Visible;
                minuteSelectComboBoxForEditMeeting.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.minuteSelectComboBoxForEditMeeting.SelectedIndex =
                    this.MinuteSelectListForEditMeeting.IndexOf(appointmentInfo.Duration.Minutes);

                minuteSelectComboBox.Visibility = System.Windows.Visibility.Hidden;
                minuteSelectComboBoxForEditMeeting.Visibility = System.Windows.Visibility.Visible;
            }

            // Shared edit shows the booked party count as the only capacity item. Concurrent edit
            // writes it into the free-entry box instead.
            if (App.AccountType == AccountType.Shared)
            {
                //update party num
                RoomCapacityListForEditMeeting.Clear();
                RoomCapacityListForEditMeeting.Add(appointmentInfo.ConfNumParties);
                CapacityComboxBoxForEditMeeting.SelectedIndex = 0;

                //update start ahead time
                StartMeetingAheadComboBox.SelectedIndex = StartAheadSpanList.IndexOf(appointmentInfo.SpanStartAhead);
            }
            else if (App.AccountType == AccountType.Concurrent)
            {
                this.textBoxConcurrentCount.Text = appointmentInfo.ConfNumParties.ToString();

                //update start ahead time
                StartMeetingAheadComboBox.SelectedIndex = StartAheadSpanList.IndexOf(appointmentInfo.SpanStartAhead);
            }
            // The flag is turned back on before the single explicit UpdateMeetingRoomsCapacityInfo
            // call below.
            UpdateRoomsAvailabilityWhenSelectionChange = true;

            //update live streaming choice
            LiveStreamingFeatureCheckBox.IsChecked = appointmentInfo.LiveStreamingFeature;
            // A stored value of 1 checks an option. For the two video choices, 1 selects the on
            // radio and any other value selects the off radio; okBtn_Click writes these back as 1
            // or 2.
            optionJbh.IsChecked = appointmentInfo.OptionJbh == 1;
            (appointmentInfo.OptionVideoHost == 1 ? hostChecked : hostUnchecked).IsChecked = true;
            (appointmentInfo.OptionVideoParticipants == 1 ? attendeeChecked : attendeeUnchecked).IsChecked = true;

            UpdateMeetingRoomsCapacityInfo();
            ResetDetailsUI();
        }

        /// <summary>
        /// 如果是编辑会议
        /// 「下一步」按钮是「更新会议」
        /// 日期、时间、时长、选房间是不能修改的
        /// </summary>
        private void UpdateChildControlsState()
        {
            bool createNewMeeting = OperateMode == AppointmentControlOperateMode.Schedule;
            //update ok button
            if (createNewMeeting == true)
            {
                okBtn.Content = FindResource("appointment_OK").ToString();
                // Unchecking fires hostPassword_Unchecked when the box was checked, which also
                // clears the password text.
                this.hostPassword.IsChecked = false;
                this.LiveStreamingFeatureCheckBox.IsChecked = false;
                this.inputConcurrentCountPlaceholder.Visibility = Visibility.Visible;
                // Clearing the count and showing its placeholder gives the Concurrent form an
                // empty box for each new meeting.
                this.textBoxConcurrentCount.Text = string.Empty;
            }
            else
            {
                okBtn.Content = FindResource("appointment_update").ToString();
                this.inputConcurrentCountPlaceholder.Visibility = Visibility.Hidden;
            }

            //update ui
            if (App.AccountType == AccountType.Shared)
            {
                this.StartAheadGrid.Visibility = System.Windows.Visibility.Visible;
                this.SharedCapacityContainer.Visibility = Visibility.Visible;
                this.ConcurrentCapacityContainer.Visibility = Visibility.Collapsed;
            }
            else if (App.AccountType == AccountType.Exclusive)
            {
                this.StartAheadGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.SharedCapacityContainer.Visibility = Visibility.Collapsed;
                this.ConcurrentCapacityContainer.Visibility = Visibility.Collapsed;
            }
            else if (App.AccountType == AccountType.Concurrent)
            {
                this.StartAheadGrid.Visibility = System.Windows.Visibility.Visible;
                this.SharedCapacityContainer.Visibility = Visibility.Collapsed;
                this.ConcurrentCapacityContainer.Visibility = Visibility.Visible;
            }

            // The recurring option is shown only for Exclusive accounts and can be changed only
            // when creating a meeting.
            CycleMeetingContainer.Visibility = (App.AccountType == AccountType.Exclusive) ? Visibility.Visible : Visibility.Collapsed;
            cbxIsCycle.IsEnabled = createNewMeeting;

            meetingCalendar.Visibility = createNewMeeting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            scrollView.Margin = createNewMeeting ? new Thickness(0) : new Thickness(0, 20, 0, 0);
            cancelBtn.Visibility = createNewMeeting ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // In Edit mode the availability combo and the available-times button are hidden, and
            // the single-item capacity combo and the 0–59 minute combo are shown.
            // SetAppointmentInfo may then switch the minute combos back.
            CapacityComboxBoxForEditMeeting.Visibility = createNewMeeting ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            CapacityWithAvailabilityComboBox.Visibility = createNewMeeting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            ShowAvailableTimesBtn.Visibility = createNewMeeting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            minuteSelectComboBox.Visibility = createNewMeeting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            minuteSelectComboBoxForEditMeeting.Visibility = createNewMeeting ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;

            //update control state
            if (App.AccountType == AccountType.Shared)
            {
                datePicker.IsEnabled = createNewMeeting;
                timeInput.IsEnabled = createNewMeeting;
                hourSelectComboBox.IsEnabled = createNewMeeting;
                minuteSelectComboBox.IsEnabled = createNewMeeting;
                minuteSelectComboBoxForEditMeeting.IsEnabled = createNewMeeting;
                CapacityComboxBoxForEditMeeting.IsEnabled = createNewMeeting;
                StartMeetingAheadComboBox.IsEnabled = createNewMeeting;
            }
        }

        /// <summary>
        /// Checks the form and fills ConfInfo from the controls. It then calls the reservation or
        /// modification method for the current mode and account type and reports the result. Each
        /// check that fails shows a message and returns before the loading box appears.
        /// </summary>
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            String meetingNumber = "";

            MainWindow mainWindow = Tag as MainWindow;
            if (string.IsNullOrEmpty(txtTopic.Text))
            {
                mainWindow.ShowMessageBox(FindResource("appointment_emptyTopic").ToString(), "");
                return;
            }

            // End time is start plus hour × 60 + minute minutes; for example, 1 h and 30 gives 90
            // minutes.
            ConfInfo.StartTime = timeInput.SelectedTime;
            int selectedHour = this.HourSelectList[hourSelectComboBox.SelectedIndex];
            int selectedMinute = this.MinuteSelectList[minuteSelectComboBox.SelectedIndex];
            // The 0–59 list is read only when its combo is visible, which happens when the loaded
            // duration was off the 15-minute grid.
            if (OperateMode == AppointmentControlOperateMode.Edit && (minuteSelectComboBoxForEditMeeting.Visibility == Visibility.Visible))
            {
                selectedMinute = this.MinuteSelectListForEditMeeting[minuteSelectComboBoxForEditMeeting.SelectedIndex];
            }
            int minute = selectedHour * 60 + selectedMinute; //分钟
            ConfInfo.EndTime = ConfInfo.StartTime.Add(TimeSpan.FromMinutes(minute));

            //履约时间不能早于当前时间
            if (ConfInfo.StartTime < DateTime.Now)
            {
                mainWindow.ShowMessageBox(FindResource("appointment_pastBlock").ToString(), "");
                return;
            }

            if (ConfInfo.Duration.TotalMinutes == 0)
            {
                mainWindow.ShowMessageBox(FindResource("appointment_invalidDuration").ToString(), "");
                return;
            }

            // An empty key means no password. A non-empty one needs at least 6 characters, and the
            // input filters cap it at 10.
            if (!string.IsNullOrEmpty(ConfInfo.HostKey) && ConfInfo.HostKey.Length < 6)
            {
                mainWindow.ShowMessageBox(FindResource("InvalidMeetingPassword").ToString(), "");
                return;
            }

            // A Concurrent count must be a whole number from 2 to App.MeetingMaxCapacity
            // inclusive. With a maximum of 100, for example, 1 and 101 are rejected. TryParse also
            // rejects digit strings too large for an int.
            int inputConcurrentCount = 0;
            if (App.AccountType == AccountType.Concurrent)
            {
                // validate input concurrent count
                if (string.IsNullOrEmpty(this.textBoxConcurrentCount.Text) ||
                    string.IsNullOrWhiteSpace(this.textBoxConcurrentCount.Text))
                {
                    mainWindow.ShowMessageBox(this.TryFindResource("appointment_InputCapacityPrompt").ToString(), "");
                    return;
                }

                if (!int.TryParse(this.textBoxConcurrentCount.Text, out inputConcurrentCount))
                {
                    mainWindow.ShowMessageBox(this.TryFindResource("appointment_InputCapacityInvalidCharPrompt").ToString(), "");
                    return;
                }

                if (inputConcurrentCount < 2 || inputConcurrentCount >  App.MeetingMaxCapacity)
                {
                    // The prompt template takes the maximum capacity as its one placeholder,
                    // formatted with the invariant culture.
                    var promptTemplate = this.TryFindResource("appointment_InputInvalidCapacityPrompt").ToString();
                    mainWindow.ShowMessageBox(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        promptTemplate,
                        App.MeetingMaxCapacity), "");
                    return;
                }
            }

            // An empty availability list leaves no capacity to book.
            if (OperateMode == AppointmentControlOperateMode.Schedule && App.AccountType == AccountType.Shared && CapacityWithAvailabilityComboBox.SelectedIndex < 0)
            {
                mainWindow.ShowMessageBox(FindResource("ReserveRoomError").ToString(), FindResource("ReserveRoomErrorDescription").ToString());
                return;
            }

            // The video options are sent as 1 for on and 2 for off.
            ConfInfo.LiveStreamingFeature = this.LiveStreamingFeatureCheckBox.IsChecked.Value;
            ConfInfo.OptionJbh = this.optionJbh.IsChecked == true ? 1 : 0;
            ConfInfo.OptionVideoHost = this.hostChecked.IsChecked == true ? 1 : 2;
            ConfInfo.OptionVideoParticipants = this.attendeeChecked.IsChecked == true ? 1 : 2;
            BizDebugger watch = new BizDebugger();
            mainWindow.ShowLoadingBox();

            bool reserveSuccess = false;
            string msg = "";

            // For a new meeting, Shared takes the capacity at the combo's index in
            // RoomsCapacityList, and Concurrent takes the typed count. Exclusive sends no capacity
            // or start-ahead. The new meeting number comes back through ref meetingNumber.
            if (OperateMode == AppointmentControlOperateMode.Schedule)
            {
                if (App.AccountType == AccountType.Shared)
                {
                    ConfInfo.ConfNumParties = RoomsCapacityList[CapacityWithAvailabilityComboBox.SelectedIndex].Capacity;
                    ConfInfo.SpanStartAhead = StartAheadSpanList[StartMeetingAheadComboBox.SelectedIndex];
                    reserveSuccess = App.ConferenceService.ShareUserConfReservation(ConfInfo, ref meetingNumber, out msg);
                }
                else if (App.AccountType == AccountType.Exclusive)
                {
                    // exclusive account has no room setting
                    reserveSuccess = App.ConferenceService.ConfReservation(ConfInfo, ref meetingNumber, out msg);
                }
                else if (App.AccountType == AccountType.Concurrent)
                {
                    ConfInfo.ConfNumParties = inputConcurrentCount;
                    ConfInfo.SpanStartAhead = StartAheadSpanList[StartMeetingAheadComboBox.SelectedIndex];
                    reserveSuccess = App.ConferenceService.ShareUserConfReservation(ConfInfo, ref meetingNumber, out msg);
                }
            }
            else
            {
                // Editing keeps the stored meeting number. The Shared and Exclusive modify calls
                // return only a bool, so msg stays empty on those paths.
                meetingNumber = ConfInfo.MeetingNumber;
                if (App.AccountType == AccountType.Shared)
                {
                    reserveSuccess = App.ConferenceService.ShareconfModify(ConfInfo);
                }
                else if (App.AccountType == AccountType.Exclusive)
                {
                    reserveSuccess = App.ConferenceService.ConfModify(ConfInfo);
                }
                else if (App.AccountType == AccountType.Concurrent)
                {
                    ConfInfo.ConfNumParties = inputConcurrentCount;
                    ConfInfo.SpanStartAhead = StartAheadSpanList[StartMeetingAheadComboBox.SelectedIndex];

                    reserveSuccess = App.ConferenceService.ModifyConcurrentModeMeeting(ConfInfo, out msg);
                }
            }

            watch.Debug("---okBtn_Click--- Finished call ConfReservation API");
            if (reserveSuccess == true)
            {
                mainWindow.InviteMeetingNumber = meetingNumber;
                mainWindow.InviteMeetingName = this.txtTopic.Text;
                // The same ticks are stamped as local time, so the invitation time has Kind Local
                // whatever Kind StartTime had.
                mainWindow.InviteMeetingStartTime = new DateTime(ConfInfo.StartTime.Ticks, DateTimeKind.Local);
                // The cast truncates the duration to whole minutes.
                mainWindow.InviteMeetingDuration = (int)ConfInfo.Duration.TotalMinutes;

                watch.Debug("---okBtn_Click--- Finished start the 3rd library");
                switch (OperateMode)
                {
                    case AppointmentControlOperateMode.Schedule:
                        mainWindow.HideLoadingBox();
                        // The result window is modal. MainWindow's disable layer covers the rest
                        // of the UI while it is open and is removed in the finally block, even if
                        // the dialog code throws.
                        ScheduleSuccessPromptWindow resultWnd = null;

                        //定义范围作用域.
                        try
                        {
                            mainWindow.ShowDisableOperateLayer(true);

                            resultWnd = new ScheduleSuccessPromptWindow();
                            resultWnd.Owner = mainWindow;
                            resultWnd.MeetingTopic = txtTopic.Text;
                            resultWnd.MeetingID = meetingNumber;
                            resultWnd.MeetingTime = ConfInfo.StartTime;
                            if (App.AccountType == AccountType.Shared)
                            {
                                resultWnd.MeetingCapacity = ConfInfo.ConfNumParties;
                            }
                            else if (App.AccountType == AccountType.Exclusive)
                            {
                                resultWnd.MeetingCapacity = App.PrivateMeetingRoomCapacity;
                            }
                            else if (App.AccountType == AccountType.Concurrent)
                            {
                                resultWnd.MeetingCapacity = ConfInfo.ConfNumParties;
                            }

                            // The meeting capacity also caps how many contacts can be picked for
                            // the invitation.
                            mainWindow.contactsForInvite.SelectLimit = (uint)resultWnd.MeetingCapacity;
                            resultWnd.ShowDialog();
                        }
                        finally
                        {
                            mainWindow.ShowDisableOperateLayer(false);

                            mainWindow.SwitchToFirstTab();

                            // If the lookup returns null, InviteVirtualMeetingId keeps its
                            // previous value. A null VirtualConfId stores 0.
                            var scheduleConfInfo = App.ConferenceService.GetConfBymeetingNumber(meetingNumber);
                            if (scheduleConfInfo != null)
                            {
                                mainWindow.InviteVirtualMeetingId = scheduleConfInfo.VirtualConfId ?? default(uint);
                            }


                            // The invite box opens only when the result window reports the Invite
                            // choice.
                            if (resultWnd != null && resultWnd.operation == ScheduleSuccessPromptWindowOperation.Invite)
                            {
                                mainWindow.ShowInviteBox();
                            }
                        }

                        // Init clears the form for the next meeting, unless ignoreInit is set.
                        Init();

                        break;
                    case AppointmentControlOperateMode.Edit:

                        // A successful edit returns to the my-meetings view and reloads it.
                        SwitchToMyMeetingsTab();
                        UpdateMyMeetingsTab();

                        break;
                    default:
                        break;
                }
                watch.Debug("---okBtn_Click--- Finished init()");
            }
            else
            {
                // Failure text depends on the mode, the account type and the code returned in msg.
                // In Concurrent edit mode, only "101" shows a message.
                switch (OperateMode)
                {
                    case AppointmentControlOperateMode.Schedule:
                        if (msg.Equals("202"))
                        {
                            mainWindow.ShowMessageBox(FindResource("appointment_haveExisted").ToString(), "");
                        }
                        else if (msg == "104")
                        {
                            mainWindow.ShowMessageBox(FindResource("appointment_InvalidCharacterInMeetingTopic").ToString(), "");
                        }
                        else
                        {
                            if (App.AccountType == AccountType.Exclusive)
                            {
                                mainWindow.ShowMessageBox(FindResource("appointment_reserveFailed").ToString(), "");
                            }
                            else if (App.AccountType == AccountType.Shared)
                            {
                                mainWindow.ShowMessageBox(FindResource("ReserveRoomError").ToString(), FindResource("ReserveRoomErrorDescription").ToString());
                            }
                            else
                            {
                                mainWindow.ShowMessageBox(FindResource("appointment_ConcurrentReserveError").ToString(), "");
                            }
                        }
                        break;
                    case AppointmentControlOperateMode.Edit:
                        if (App.AccountType == AccountType.Shared
                            || App.AccountType == AccountType.Exclusive)
                        {
                            mainWindow.ShowMessageBox(FindResource("appointment_modifyFailed").ToString(), "");
                            // After a failed Shared or Exclusive modification, the time input goes
                            // back to the loaded start time.
                            timeInput.SetTime(meetingStartTime);//reset time
                        }
                        else if (App.AccountType == AccountType.Concurrent)
                        {
                            if (msg == "101")
                            {
                                mainWindow.ShowMessageBox(FindResource("appointment_ConcurrentReserveError").ToString(), "");
                            }
                        }
                        break;
                    default:
                        mainWindow.ShowMessageBox(FindResource("common_failed").ToString(), "");
                        break;
                }
            }
            watch.Debug("---okBtn_Click--- start ResetDetailsUI");
            // Runs after both success and failure, then hides the loading box that was shown
            // before the service call.
            ResetDetailsUI();
            watch.Debug("---okBtn_Click--- Finished ResetDetailsUI");
            mainWindow.HideLoadingBox();
        }

        /// <summary>
        /// Keeps datePicker and the calendar selection in step with the typed time, then refreshes
        /// availability without checking the suppression flag.
        /// </summary>
        private void timeInput_SelectedTimeChanged(DateTime selectedTime)
        {
            datePicker.SetDate(selectedTime);
            meetingCalendar.SetSelectedDateByOtherEvent(selectedTime, false);
            UpdateMeetingRoomsCapacityInfo();
        }

        /// <summary>
        /// Stops a duration of 0 h 0 min by moving the minute to 15. In Schedule mode that is index
        /// 1; in the 0–59 list it is index 15. Mode is judged by which minute combo is visible, not
        /// by OperateMode, so a grid-aligned edit takes the first branch.
        /// </summary>
        private void hourInput_SelectedNumberChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isCreateMeeting = minuteSelectComboBox.Visibility == Visibility.Visible;
            if (isCreateMeeting == true)
            {
                if (hourSelectComboBox.SelectedIndex == 0 && minuteSelectComboBox.SelectedIndex == 0)
                {
                    minuteSelectComboBox.SelectedIndex = 1;
                    return;
                }
            }
            else //编辑会议
            {
                if (hourSelectComboBox.SelectedIndex == 0 && minuteSelectComboBoxForEditMeeting.SelectedIndex == 0)
                {
                    minuteSelectComboBoxForEditMeeting.SelectedIndex = kMinuteStep;
                    return;
                }
            }

            // Availability is refreshed only when no batch of combo updates is in progress.
            if (UpdateRoomsAvailabilityWhenSelectionChange == true)
            {
                UpdateMeetingRoomsCapacityInfo();
            }
        }

        /// <summary>
        /// One-shot flag read and cleared by Init.
        /// </summary>
        public bool ignoreInit { get; set; }


        /// <summary>
        /// Fetches one room's meetings for the calendar's selected day. Each becomes an Appointment
        /// whose EndTime is StartTime plus Duration minutes.
        /// </summary>
        private List<ViewModels.Appointment> GetAppointmentsOfRoom(string roomId)
        {
            List<ViewModels.Appointment> appointments = new List<Appointment>();
            var meetingList = App.ConferenceService.GetRoomConfs(roomId, meetingCalendar.SelectedDate.Date);
            foreach (var item in meetingList)
            {
                ViewModels.Appointment app = new Appointment()
                {
                    StartTime = item.StartTime,
                    EndTime = item.StartTime.AddMinutes(item.Duration),
                    ConfName = item.ConfName,
                };

                appointments.Add(app);
            }

            return appointments;
        }

        /// <summary>
        /// The password box is visible only while the option is checked.
        /// </summary>
        private void hostPassword_Checked(object sender, RoutedEventArgs e)
        {
            this.txtHostPassword.Visibility = hostPassword.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Turning the option off also empties the password text, so the length check in
        /// okBtn_Click sees no key.
        /// </summary>
        private void hostPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            this.txtHostPassword.Visibility = hostPassword.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            this.txtHostPassword.Text = "";
        }

        private void cbxIsCycle_Checked(object sender, RoutedEventArgs e)
        {
            this.cycleMeetingTip.Visibility = Visibility.Visible;
        }

        private void cbxIsCycle_Unchecked(object sender, RoutedEventArgs e)
        {
            this.cycleMeetingTip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows MainWindow's my-meetings view and hides this control. It does nothing if Tag holds
        /// no MainWindow.
        /// </summary>
        private void SwitchToMyMeetingsTab()
        {
            var mainWindow = Tag as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.content_MyMeetings.Visibility = System.Windows.Visibility.Visible;
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Makes the my-meetings view reload its data so an edit made here shows up there.
        /// </summary>
        private void UpdateMyMeetingsTab()
        {
            var mainWindow = Tag as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.content_MyMeetings.Init();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            SwitchToMyMeetingsTab();
        }

        private void datePicker_SelectedDateChanged(DateTime selectedDate)
        {
            meetingCalendar.SetSelectedDate(selectedDate);
        }

        // host password prompt management
        private void ShowMeetingPswdPrompt()
        {
            this.MeetingPswdPrompt.Visibility = System.Windows.Visibility.Visible;
            if (timerHidePswdPrompt != null)
            {
                timerHidePswdPrompt.Stop();
                timerHidePswdPrompt = null;
            }
            timerHidePswdPrompt = new DispatcherTimer();
            timerHidePswdPrompt.Interval = new TimeSpan(0, 0, 3);//Set time
            timerHidePswdPrompt.Tick += new EventHandler(TimerHidePswdPrompt_Tick);
            timerHidePswdPrompt.Start();
        }

        /// <summary>
        /// Typed password text must be ASCII letters or digits, checked before the length. The
        /// total may reach 10 characters, counting the selection as replaced: 9 characters plus 1
        /// typed is allowed, one more is rejected.
        /// </summary>
        private void txtHostPassword_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (IsAlphanumeric(e.Text) == false)
            {
                ShowMeetingPswdPrompt();
                e.Handled = true;
                return;
            }

            if (txtHostPassword.Text.Length - txtHostPassword.SelectionLength + e.Text.Length > 10)
            {
                e.Handled = true;
                ShowMeetingPswdPrompt();
            }
        }

        private void TimerHidePswdPrompt_Tick(object sender, EventArgs e)
        {
            this.MeetingPswdPrompt.Visibility = System.Windows.Visibility.Hidden;
        }

        private void txtHostPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space and IME-processed keys are swallowed at key-down, so spaces and IME
            // composition cannot enter the password.
            if (e.Key == Key.Space || e.Key == Key.ImeProcessed)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// A paste is allowed only if it has string data made entirely of ASCII letters and digits
        /// and the result stays within 10 characters. Anything else, including non-text data, is
        /// cancelled and the prompt is shown.
        /// </summary>
        private void PasteMeetingPswdHandler(object sender, DataObjectPastingEventArgs e)
        {
            bool bAllow = false;

            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String PastingText = e.DataObject.GetData(typeof(String)) as String;

                if (IsAlphanumeric(PastingText))
                {
                    bAllow = true;
                }

                if (bAllow && txtHostPassword.Text.Length - txtHostPassword.SelectionLength + PastingText.Length > 10)
                {
                    bAllow = false;
                }
            }

            if (!bAllow)
            {
                e.CancelCommand();
                this.ShowMeetingPswdPrompt();
                return;
            }
        }

        private bool IsAlphanumeric(string s)
        {
            // The + needs at least one character, so an empty string returns false.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]+$");
            return r.IsMatch(s);
        }

        /// <summary>
        /// Asks the service for room availability at the chosen start, duration in minutes and
        /// start-ahead span. It then rebuilds the capacity combo with one item per returned entry,
        /// in the same order as RoomsCapacityList. Only the 15-minute list is read for the duration
        /// here.
        /// </summary>
        private void UpdateAvailableRooms()
        {
            int selectedHour = this.HourSelectList[hourSelectComboBox.SelectedIndex];
            int selectedMinute = this.MinuteSelectList[minuteSelectComboBox.SelectedIndex];
            int minute = selectedHour * 60 + selectedMinute; //分钟
            int startAhead = StartAheadSpanList[StartMeetingAheadComboBox.SelectedIndex];

            RoomsCapacityList = App.ConferenceService.GetMeetingRoomsAvailability(timeInput.SelectedTime, minute, startAhead);

            // Saved before Items.Clear, which leaves the combo with no selection.
            var selectedIndex = CapacityWithAvailabilityComboBox.SelectedIndex;
            CapacityWithAvailabilityComboBox.Items.Clear();
            foreach (var item in RoomsCapacityList)
            {
                string itemText;
                if (item.AvailableCount > 0)
                {
                    string strVacant = this.FindResource("RoomVacant").ToString();
                    // An entry with AvailableCount above 0 is labelled with the vacant text,
                    // otherwise with the engaged text; for example, capacity 10 gives "10" and the
                    // label.
                    itemText = string.Format("{0} {1}", item.Capacity, strVacant);
                }
                else
                {
                    string strEngaged = this.FindResource("RoomEngaged").ToString();
                    itemText = string.Format("{0} {1}", item.Capacity, strEngaged);
                }

                CapacityWithAvailabilityComboBox.Items.Add(itemText);
            }

            // An empty result leaves SelectedIndex at -1, which okBtn_Click reports for Shared
            // scheduling. Otherwise the old index is restored, or 0 is used if nothing was
            // selected.
            if (RoomsCapacityList.Count > 0)
            {
                if (selectedIndex < 0)
                {
                    CapacityWithAvailabilityComboBox.SelectedIndex = 0;
                }
                else
                {
                    CapacityWithAvailabilityComboBox.SelectedIndex = selectedIndex;
                }
            }
        }

        /// <summary>
        /// Blocks topic input that contains any of the nine characters \ / : * ? " &lt; &gt; | or,
        /// when CheckLength is true, that would push the topic past 128 characters. The same length
        /// rule is used as in the paste handler.
        /// </summary>
        private void PreviewMeetingTopicTextInput(string TextInput, TextCompositionEventArgs e, bool CheckLength)
        {
            // validate invalit text input and char in meeting topic
            bool hasInvalidChar = false;
            char[] invalidChars = "\\/:*?\"<>|".ToCharArray();
            foreach (var invalidChar in invalidChars)
            {
                if (TextInput.IndexOf(invalidChar) >= 0)
                {
                    hasInvalidChar = true;
                    break;
                }
            }

            bool isOverlength = false;
            if (CheckLength && txtTopic.Text.Length - txtTopic.SelectionLength + TextInput.Length > 128)
            {
                isOverlength = true;
                MeetingTopicPromptTextBlock.Text = this.FindResource("appointment_MeetingTopicLengthPrompt").ToString();
            }

            // The invalid-character text is set after the length text, so it is the one shown when
            // both checks fail.
            if (hasInvalidChar)
            {
                MeetingTopicPromptTextBlock.Text = this.FindResource("appointment_InvalidCharacterInMeetingTopic").ToString();
            }

            if (hasInvalidChar | isOverlength)
            {
                // Marking the event handled stops the text from reaching txtTopic. The prompt is
                // then shown with a fresh three-second hide timer.
                e.Handled = true;
                //出现提示
                MeetingTopicPrompt.Visibility = System.Windows.Visibility.Visible;
                if (timerHideTopicPrompt != null)
                {
                    timerHideTopicPrompt.Stop();
                    timerHideTopicPrompt = null;
                }
                timerHideTopicPrompt = new DispatcherTimer();
                timerHideTopicPrompt.Interval = new TimeSpan(0, 0, 3);//Set time
                timerHideTopicPrompt.Tick += TimerHideTopicPrompt_Tick;
                timerHideTopicPrompt.Start();
            }
        }

        private void txtTopic_PreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // During IME composition the text still being composed is checked, so a blocked
            // character is caught before it is committed.
            PreviewMeetingTopicTextInput(e.TextComposition.CompositionText, e, true);
        }

        private void txtTopic_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PreviewMeetingTopicTextInput(e.Text, e, true);
        }

        private void TimerHideTopicPrompt_Tick(object sender, EventArgs e)
        {
            MeetingTopicPrompt.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Refreshes availability when the start-ahead span changes, unless a batch of combo
        /// updates is in progress.
        /// </summary>
        private void StartMeetingAheadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UpdateRoomsAvailabilityWhenSelectionChange == true)
            {
                UpdateMeetingRoomsCapacityInfo();
            }
        }

        /// <summary>
        /// Orders rooms by RoomParties, smallest first, for the list passed to AvailableTimeWindow.
        /// </summary>
        private class RoomComparer : IComparer<RoomBasicDataModel>
        {
            public int Compare(RoomBasicDataModel d1, RoomBasicDataModel d2)
            {
                return d1.RoomParties.CompareTo(d2.RoomParties);
            }
        }

        /// <summary>
        /// Collects every page of per-room meetings over a time window and sorts them by room size.
        /// It then opens AvailableTimeWindow modally with the current duration and capacity. On
        /// confirmation, the chosen start and capacity are copied back and availability is
        /// refreshed.
        /// </summary>
        private void ShowAvailableTimesBtn_Click(object sender, RoutedEventArgs e)
        {
            int startAhead = StartAheadSpanList[StartMeetingAheadComboBox.SelectedIndex];

            DateTime startTime;
            DateTime endTime;
            // For today the window starts now. For another day it starts at that day's 00:00 minus
            // the start-ahead span. Both end at 23:59:59 on the following day: a day D with 30
            // minutes ahead runs from 23:30 on D−1 to 23:59:59 on D+1.
            if (timeInput.SelectedTime.Date == DateTime.Now.Date)
            {
                startTime = DateTime.Now;
                endTime = startTime.AddDays(1);
                endTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, 23, 59, 59);
            }
            else
            {
                startTime = new DateTime(timeInput.SelectedTime.Year, timeInput.SelectedTime.Month, timeInput.SelectedTime.Day);
                endTime = startTime.AddDays(1);
                endTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, 23, 59, 59);
                startTime = startTime.AddMinutes(-startAhead);
            }

            var roomList = new List<RoomBasicMeetingListDataModel>();
            // Pages are read 20 items at a time: page 1 first, then pages 2 to TotalPage from the
            // first response.
            var rooms = App.ConferenceService.GetAllConfsByRoomInSite(startTime, endTime, 1, 20);
            if (rooms.Data.Count > 0)
            {
                roomList.AddRange(rooms.Data);
            }
            if (rooms.TotalPage > 1)
            {
                for (int i = 2; i <= rooms.TotalPage; i++)
                {
                    rooms = App.ConferenceService.GetAllConfsByRoomInSite(startTime, endTime, i, 20);
                    if (rooms.Data.Count > 0)
                    {
                        roomList.AddRange(rooms.Data);
                    }
                }
            }

            roomList.Sort(new RoomComparer());
            AvailableTimeWindow wnd = new AvailableTimeWindow();
            var mainWindow = Tag as MainWindow;
            if (mainWindow != null)
            {
                wnd.Owner = mainWindow;
                mainWindow.ShowDisableOperateLayer(true);
            }

            try
            {
                wnd.StartAhead = startAhead;
                wnd.ScheduleDate = timeInput.SelectedTime;

                int selectedHour = this.HourSelectList[hourSelectComboBox.SelectedIndex];
                int selectedMinute = this.MinuteSelectList[minuteSelectComboBox.SelectedIndex];
                var timeSpan = new TimeSpan(selectedHour, selectedMinute, 0);

                wnd.MeetingDuration = timeSpan;
                // With no selection the index is -1, and ElementAtOrDefault returns 0 rather than
                // throwing.
                wnd.SelectedRoomCapacity = this.RoomsCapacityList.Select(p => p.Capacity).ElementAtOrDefault(CapacityWithAvailabilityComboBox.SelectedIndex);
                wnd.RoomList = roomList;
                wnd.RoomCapacityList = new ObservableCollection<int>(RoomsCapacityList.Select(p => p.Capacity));
                wnd.InitUI();
                wnd.ShowDialog();

                if (wnd.Confirmed)
                {
                    timeInput.SetTime(wnd.SelectedStartTime);
                    // If no capacity matches, FindIndex gives -1. UpdateAvailableRooms then treats
                    // that as no selection and picks the first item.
                    CapacityWithAvailabilityComboBox.SelectedIndex = RoomsCapacityList.FindIndex(p => p.Capacity == wnd.SelectedRoomCapacity);
                    this.UpdateAvailableRooms();
                }
            }
            finally
            {
                if (mainWindow != null)
                {
                    // Runs even if the dialog throws, so the disable layer is always removed.
                    mainWindow.ShowDisableOperateLayer(false);
                }
            }
        }

        /// <summary>
        /// The placeholder hides while the count box has focus and comes back on blur only if the
        /// box is empty.
        /// </summary>
        private void textBoxConcurrentCount_GotFocus(object sender, RoutedEventArgs e)
        {
            this.inputConcurrentCountPlaceholder.Visibility = Visibility.Hidden;
        }

        private void textBoxConcurrentCount_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.textBoxConcurrentCount.Text))
            {
                this.inputConcurrentCountPlaceholder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// As with the password, Space and IME input are stopped at key-down so only the digit
        /// check below applies.
        /// </summary>
        private void textBoxConcurrentCount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.ImeProcessed)
            {
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// The whole input is rejected if any character falls outside '0' to '9'. Handled is reset
        /// to false first so that all-digit input passes.
        /// </summary>
        private void textBoxConcurrentCount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = false;
            string TextInput = e.Text;
            for (int i = 0; i < TextInput.Length; i++)
            {
                var chr = TextInput[i];
                if (chr < '0' || chr > '9')
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Asks RalbeVikWebAPI for the remaining concurrent count over the meeting's time range and
        /// shows it in the prompt. Duration minutes come from the 0–59 list when that combo is
        /// visible in Edit mode; for example, 1 h 20 gives 80. In Edit mode the loaded meeting's
        /// number is passed as excludeMeetingNumber; otherwise null.
        /// </summary>
        private void UpdateLeftConcurrentCount()
        {
            int selectedHour = this.HourSelectList[hourSelectComboBox.SelectedIndex];
            int selectedMinute = this.MinuteSelectList[minuteSelectComboBox.SelectedIndex];
            // As in okBtn_Click, the full-minute box counts only when it is showing.
            if (OperateMode == AppointmentControlOperateMode.Edit && (minuteSelectComboBoxForEditMeeting.Visibility == Visibility.Visible))
            {
                selectedMinute = this.MinuteSelectListForEditMeeting[minuteSelectComboBoxForEditMeeting.SelectedIndex];
            }
            int minute = selectedHour * 60 + selectedMinute; //分钟
            int startAhead = StartAheadSpanList[StartMeetingAheadComboBox.SelectedIndex];
            string excludeMeetingNumber = null;

            if (OperateMode == AppointmentControlOperateMode.Edit)
            {
                excludeMeetingNumber = ConfInfo.MeetingNumber;
            }
            LeftConcurrentCount = RalbeVikWebAPI.GetLeftConcurrentCount(timeInput.SelectedTime, minute, startAhead, excludeMeetingNumber);
            var strFormatTemplate = this.TryFindResource("appointment_LeftConcurrentCountPromptTemplate").ToString();
            // The template's placeholder is filled with the count using the current culture.
            var strLeftConcurrentCountPrompt = string.Format(strFormatTemplate, LeftConcurrentCount);
            this.textBlockLeftConcurrentCountPrompt.Text = strLeftConcurrentCountPrompt;
        }

        /// <summary>
        /// Shared accounts refresh room availability and Concurrent accounts refresh the remaining
        /// count. Exclusive accounts do nothing here.
        /// </summary>
        private void UpdateMeetingRoomsCapacityInfo()
        {
            if (App.AccountType == AccountType.Shared)
            {
                UpdateAvailableRooms();
            }
            else if (App.AccountType == AccountType.Concurrent)
            {
                UpdateLeftConcurrentCount();
            }
        }
        /// <summary>
        /// Parameterless delegate type that AutoRefreshTimeZone passes to Dispatcher.Invoke.
        /// </summary>
        private delegate void DelegateSetNewestTimeZone();
    }
}
