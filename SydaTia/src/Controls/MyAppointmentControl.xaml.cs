/*
 * Loads the signed-in account's meetings for the month shown in the calendar, marks the days that
 * have meetings, and lists the meetings of the selected day. GetMeetingList rebuilds MyAppointment
 * and the calendar's marked dates, then assigns SelectedDate, whose setter filters MyAppointment
 * into DisplayMyAppointment and shows or collapses the panels. Init runs that load and subscribes
 * once to the main window's delete-finished event, so a finished deletion reloads the list. One
 * click handler on the container dispatches the buttons of each row by name to start, edit,
 * delete, invite or join. Tag must hold the MainWindow before Init or any click, because the load
 * and the handlers reach the main window through it.
 */
using SydaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SydaTia.Controls;
using SydaTia.Models.Response;
using SydaTia.Service;

namespace SydaTia.Controls
{
    /// <summary>
    /// MyAppointmentControl.xaml 的交互逻辑
    /// </summary>
    public partial class MyAppointmentControl : UserControl, IControlBase
    {
        /// <summary>
        /// The default is the date when the type was first initialized. The filtering logic lives
        /// in the CLR setter below, so it runs only when code assigns SelectedDate, not when WPF
        /// sets the value through SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(MyAppointmentControl), new PropertyMetadata(DateTime.Now.Date));

        /// <summary>
        /// Holds every appointment of the loaded month. The metadata default is a single collection
        /// object for all controls of this type, and GetMeetingList clears and refills whatever
        /// collection the property holds instead of assigning a new one.
        /// </summary>
        public static readonly DependencyProperty MyAppointmentProperty =
          DependencyProperty.Register("MyAppointment", typeof(ObservableCollection<Appointment>), typeof(MyAppointmentControl), new PropertyMetadata(new ObservableCollection<Appointment>()));

        /// <summary>
        /// Holds the subset for the selected day, replaced by a new collection each time
        /// SelectedDate is assigned.
        /// </summary>
        public static readonly DependencyProperty DisplayMyAppointmentProperty =
          DependencyProperty.Register("DisplayMyAppointment", typeof(ObservableCollection<Appointment>), typeof(MyAppointmentControl), new PropertyMetadata(new ObservableCollection<Appointment>()));


        /// <summary>
        /// 提示绑定注册事件
        /// </summary>
        private bool attachedDelEvent = false;

        /// <summary>
        /// Nothing is loaded here; meeting data is fetched only when Init is called.
        /// </summary>
        public MyAppointmentControl()
        {
            BizDebugger.Instance.Debug("Start init MyAppointmentControl");
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the main window reports a finished deletion; Init reloads the month, and
        /// because attachedDelEvent is already true it does not subscribe again.
        /// </summary>
        private void MainWindow_DelAppointmentFinsihed()
        {
            Init();
        }

        /// <summary>
        /// Shows the loading box, queries the service for the month that contains the calendar's
        /// selected date, sorts the meetings by start time, maps them to Appointment objects and
        /// marks their days in the calendar. Tag must hold a MainWindow before this runs.
        /// </summary>
        private void GetMeetingList()
        {
            //显示加载中
            MainWindow mw = this.Tag as MainWindow;
            mw.ShowLoadingBox();
            // A past date is moved to today, so after a reload the view never stays on a day that
            // has already passed. It is moved before the query, so the month loaded is today's.
            if (this.meetingCalendar.SelectedDate.Date < DateTime.Now.Date)
            {
                this.meetingCalendar.SetSelectedDate(DateTime.Now.Date);
            }

            // The query range runs from the 1st of the selected month to the 1st of the next one:
            // the 17th of month M gives the 1st of M to the 1st of M+1, and for December AddMonths
            // rolls over to the 1st of January of the next year.
            DateTime monthBeginTime = new DateTime(this.meetingCalendar.SelectedDate.Year, this.meetingCalendar.SelectedDate.Month, 1);
            DateTime monthEndTime = monthBeginTime.AddMonths(1);
            //获取登录账号所以会议
            List<MeetingDataModel> meetingList = App.ConferenceService.GetConfsByLoginNameAndTime(monthBeginTime, monthEndTime, true);
            // Sorting in place keeps MyAppointment in start-time order, and the Where filter in
            // the SelectedDate setter keeps that order, so each day's list is also chronological.
            meetingList.Sort((x, y) => DateTime.Compare(x.StartTime, y.StartTime));

            // The collection is cleared and refilled in place, so anything bound to this
            // collection object sees the change.
            MyAppointment.Clear();
            foreach (MeetingDataModel mdm in meetingList)
            {
                // EndTime is derived from the duration in minutes: a 09:30 start with Duration 90
                // gives 11:00. IsCycleMeeting is true only for ConfType 2, and IsOwn is true only
                // when BeInvited is 0.
                var app = new Appointment
                {
                    StartTime = mdm.StartTime,
                    EndTime = mdm.StartTime.AddMinutes(mdm.Duration),
                    SpanStartAhead = mdm.BeforeTime,
                    MeetingNumber = mdm.MeetingNumber,
                    IsCycleMeeting = mdm.ConfType == 2,
                    ConfName = mdm.ConfName,
                    HostName = mdm.HostName,
                    TToken = mdm.TToken,
                    TUserID = mdm.TUserID,
                    IsOwn = mdm.BeInvited == 0,
                    VirtualConfId = mdm.VirtualConfId,
                    Password = mdm.Password,
                    MeetingCapacity = mdm.MeetingCapacity,
                };
                MyAppointment.Add(app);
            }

            // Grouping by both start date and end date marks both days of a meeting that runs past
            // midnight. Union compares groups by reference, so Distinct yields one key per day.
            var startTimeGroups = from a in MyAppointment group a by a.StartTime.Date;
            var endTimeGroups = from a in MyAppointment group a by a.EndTime.Date;
            var dayGroups = startTimeGroups.Union(endTimeGroups);
            this.meetingCalendar.AppointmentDates = new ObservableCollection<DateTime>(dayGroups.Select(g => g.Key).Distinct());

            // Reassigning the date runs the setter's filter against the freshly loaded month.
            // Without this line the day list would still show the data from before the reload.
            this.SelectedDate = this.meetingCalendar.SelectedDate;
            //影藏加载中
            mw.HideLoadingBox();
        }

        /// <summary>
        /// The setter stores the date, then keeps the appointments that start or end on that day. A
        /// meeting from 23:30 to 00:30 appears under both days. A meeting spanning three days
        /// appears only on its first and last day, because only those two dates are compared.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return (DateTime)GetValue(SelectedDateProperty);
            }
            set
            {
                SetValue(SelectedDateProperty, value);
                this.DisplayMyAppointment = new ObservableCollection<Appointment>(this.MyAppointment
                     .Where(a => (a.StartTime.Date == value.Date || a.EndTime.Date == value.Date)));

                // Assigning DisplayMyAppointment already toggles the list box; this toggles the
                // outer info container in the same way, so an empty day hides both.
                if (this.DisplayMyAppointment.Any())
                {
                    this.infoContainer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.infoContainer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<Appointment> MyAppointment
        {
            get
            {
                return (ObservableCollection<Appointment>)GetValue(MyAppointmentProperty);
            }
            set
            {
                SetValue(MyAppointmentProperty, value);
            }
        }

        /// <summary>
        /// 当前会议列表
        /// </summary>
        public ObservableCollection<Appointment> DisplayMyAppointment
        {
            get
            {
                return (ObservableCollection<Appointment>)GetValue(DisplayMyAppointmentProperty);
            }
            set
            {
                SetValue(DisplayMyAppointmentProperty, value);
                // The value must not be null, because Any is called on it directly.
                if (value.Any())
                {
                    this.ScheduledMeetingsListBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.ScheduledMeetingsListBox.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Picking a day inside the loaded month only refilters the data already held; no query is
        /// made. The time part is dropped so the comparisons in the setter work on whole dates.
        /// </summary>
        private void meetingCalendar_SelectedDateChanged(DateTime newSelectedDate)
        {
            this.SelectedDate = newSelectedDate.Date;
        }

        /// <summary>
        /// Loads the month, then attaches the deletion handler on the first call only.
        /// </summary>
        public void Init()
        {
            GetMeetingList();
            //绑定删除后处理句柄
            if (!attachedDelEvent)
            {
                // The flag is set and never cleared, so repeated Init calls, including the one
                // made by the deletion handler, never add a second handler.
                attachedDelEvent = true;
                this.mainWindow.DelAppointmentFinsihed += MainWindow_DelAppointmentFinsihed;
            }
        }
        /// <summary>
        /// This is a routed Click handler on the container. e.OriginalSource is the button actually
        /// pressed, and that button's Tag carries the Appointment of its row. Clicks whose source
        /// is not a Button are ignored.
        /// </summary>
        private void btnComtainer_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button button = e.OriginalSource as Button;
                switch (button.Name)
                {
                    case "startMeetingBtn":
                        string StartMeetingResult = string.Empty;

                        // Starting is refused while another meeting process is active; the
                        // AlreadyInMeeting text is shown instead.
                        if (App.InMeetingProcess)
                        {
                            if (Application.Current.MainWindow is MainWindow)
                            {
                                (Application.Current.MainWindow as MainWindow).ShowMessageBox(this.TryFindResource("AlreadyInMeeting").ToString(), "");
                            }
                            return;
                        }
                        this.mainWindow.ShowLoadingBox();
                        try
                        {
                            Appointment appointment = (Appointment)button.Tag;
                            // PrepareStartMeeting is paired with ReleaseMeeting on every failure
                            // path. StartConference counts as failed when it returns false or when
                            // it sets a result key; for example, a true return with a key set
                            // still releases the meeting and shows the text found under that
                            // resource key.
                            App.PrepareStartMeeting(appointment.MeetingNumber);
                            if (!App.ConferenceService.StartConference(appointment, ref StartMeetingResult) || !string.IsNullOrEmpty(StartMeetingResult))
                            {
                                App.ReleaseMeeting();
                                if (!string.IsNullOrEmpty(StartMeetingResult))
                                {
                                    this.mainWindow.ShowMessageBox(this.FindResource(StartMeetingResult).ToString(), "");
                                }
                            }
                            // The finally block still hides the loading box after this return.
                            return;
                        }
                        catch (RalbeVikSDKException)
                        {
                            // The meeting is released before the exception is rethrown, so the
                            // caller still receives the SDK error.
                            App.ReleaseMeeting();
                            throw;
                        }
                        finally
                        { this.mainWindow.HideLoadingBox(); }
                    case "editMeetingBtn":
                        if (this.mainWindow != null)
                        {
                            var appointmentControl = this.mainWindow.content_ScheduleMeeting;

                            AppointmentDetails appointmentDetails = null;
                            var appointment = button.Tag as Appointment;
                            // Meetings whose start time has passed can be edited only by Exclusive
                            // accounts.
                            if (appointment != null && App.AccountType != AccountType.Exclusive && appointment.StartTime < DateTime.Now)
                            {
                                this.mainWindow.ShowMessageBox(this.FindResource("MeetingTimeOver").ToString(), "");
                                return;
                            }
                            this.mainWindow.ShowLoadingBox();
                            // The conference is fetched again, not taken from the cached
                            // Appointment, so a meeting that went live after the list was loaded
                            // is still caught.
                            ConfigDataModel configData = App.ConferenceService.GetConfBymeetingNumber(appointment.MeetingNumber);

                            if (configData != null && configData.ConfStatus == Models.Response.ConfStatus.Progressing)//进行中的会议不能編輯
                            {
                                this.mainWindow.HideLoadingBox();
                                this.mainWindow.ShowMessageBox(this.FindResource("MeetingIsLive").ToString(), "");
                                return;
                            }
                            // When the service returns no conference, no editor opens and the
                            // loading box is simply hidden.
                            if (configData != null)
                            {
                                // EndTime is derived from StartTime plus Duration minutes, as in
                                // the list. A null ConfNumParties becomes 0, and
                                // LiveStreamingFeature is true whenever WatchUrl is non-empty.
                                appointmentDetails = new AppointmentDetails
                                {
                                    AppointmentType = AppointmentTypeEnum.Selection,
                                    ConfName = configData.MeetingName,
                                    HostKey = configData.HostKey,
                                    MeetingNumber = configData.MeetingNumber,
                                    OptionJbh = (int)configData.OptionJbh,
                                    OptionVideoHost = (int)configData.optionVideoHost,
                                    OptionVideoParticipants = (int)configData.optionVideoParticipants,
                                    StartTime = configData.StartTime,
                                    EndTime = configData.StartTime.AddMinutes(configData.Duration),
                                    ConfStatus = (ViewModels.ConfStatus)configData.ConfStatus,
                                    IsCycle = configData.ConfType == 2,
                                    SpanStartAhead = configData.SpanStartAhead,
                                    ConfNumParties = configData.ConfNumParties ?? 0,
                                    LiveStreamingFeature = !string.IsNullOrEmpty(configData.WatchUrl)
                                };
                                // The schedule control receives the main window, the ignoreInit
                                // flag and the details before its Init is called.
                                appointmentControl.Tag = this.mainWindow;
                                appointmentControl.ignoreInit = true;
                                appointmentControl.SetAppointmentInfo(appointmentDetails);
                                appointmentControl.Init();

                                // Swaps the views: the schedule editor becomes visible and this
                                // list is collapsed.
                                appointmentControl.Visibility = System.Windows.Visibility.Visible;
                                this.Visibility = System.Windows.Visibility.Collapsed;
                                this.mainWindow.titleText.Text = this.FindResource("myAppointment_composeIconTooltip").ToString();
                            }
                            this.mainWindow.HideLoadingBox();
                        }
                        break;
                    case "delMeetingBtn":
                        Appointment chooseDelAppo = button.Tag as Appointment;
                        // This only asks the main window for confirmation. The list is reloaded
                        // later, when the main window raises DelAppointmentFinsihed.
                        this.mainWindow.ShowDelAppointmentConfirm(chooseDelAppo.MeetingNumber.ToString());
                        break;
                    case "inviteMeetingBtn":
                        Appointment chooseInviteAppo = button.Tag as Appointment;
                        this.mainWindow.InviteMeetingNumber = chooseInviteAppo.MeetingNumber.ToString();
                        this.mainWindow.InviteVirtualMeetingId = chooseInviteAppo.VirtualConfId;
                        this.mainWindow.InviteMeetingName = chooseInviteAppo.ConfName.ToString();
                        this.mainWindow.InviteMeetingStartTime = chooseInviteAppo.StartTime;
                        // The cast drops fractional minutes: a duration of 90.5 minutes becomes
                        // 90.
                        this.mainWindow.InviteMeetingDuration = (int)chooseInviteAppo.Duration.TotalMinutes;
                        // The invite picker may select at most as many contacts as the meeting's
                        // capacity.
                        this.mainWindow.contactsForInvite.SelectLimit = chooseInviteAppo.MeetingCapacity;
                        this.mainWindow.ShowInviteBox();
                        break;
                    case "joinThisMeetingBtn":
                        if (App.InMeetingProcess)
                        {
                            if (Application.Current.MainWindow is MainWindow)
                            {
                                (Application.Current.MainWindow as MainWindow).ShowMessageBox(this.TryFindResource("AlreadyInMeeting").ToString(), "");
                            }
                            return;
                        }
                        Appointment chooseJoinAppo = button.Tag as Appointment;
                        string StateInformation = "";
                        string meetingPw = "";
                        // QueryCanJoinMeeting fills StateInformation through ref. When it returns
                        // false, that text is shown as given, unlike the start path, which treats
                        // its result as a resource key.
                        if (App.ConferenceService.QueryCanJoinMeeting(chooseJoinAppo.MeetingNumber, ref StateInformation, ref meetingPw))
                        {
                            // PrepareMeeting is undone with ReleaseMeeting when JoinMeeting
                            // returns false, or when it throws an SDK exception before the
                            // exception is rethrown.
                            App.PrepareMeeting(chooseJoinAppo.MeetingNumber);
                            try
                            {
                                if (!App.JoinMeeting(App.NickName, chooseJoinAppo.MeetingNumber, null, null,chooseJoinAppo.Password,null,null))
                                {
                                    App.ReleaseMeeting();
                                }
                            }
                            catch (RalbeVikSDKException)
                            {
                                App.ReleaseMeeting();
                                throw;
                            }
                        }
                        else
                        {
                            if (Application.Current.MainWindow is MainWindow)
                            {
                                MainWindow m = Application.Current.MainWindow as MainWindow;
                                if (m != null)
                                {
                                    m.ShowMessageBox(StateInformation, "");
                                }
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Returns Tag as MainWindow, or null when Tag is unset or holds another type.
        /// </summary>
        private MainWindow mainWindow
        {
            get
            {
                if (this.Tag != null && this.Tag is MainWindow)
                {
                    return this.Tag as MainWindow;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reloads the list first, then shows the text under the given success key, or the
        /// common_failed text when result is false.
        /// </summary>
        private void ShowMessage(bool result, string successResourceKey)
        {
            this.Init();
            if (this.mainWindow != null)
            {
                if (result)
                {
                    this.mainWindow.ShowMessageBox(this.FindResource(successResourceKey).ToString(), "");
                }
                else
                {
                    this.mainWindow.ShowMessageBox(this.FindResource("common_failed").ToString(), "");
                }
            }
        }

        /// <summary>
        /// Moving the calendar to another month reloads from the service; GetMeetingList may move a
        /// past selection to today.
        /// </summary>
        private void meetingCalendar_CalendarDateChanged()
        {
            GetMeetingList();
        }
    }
}
