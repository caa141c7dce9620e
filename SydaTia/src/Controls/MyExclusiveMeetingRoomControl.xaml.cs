/*
 * Lets an exclusive-account user configure and quick-start a personal meeting room. Init loads the
 * room's stored options once from the conference service into ConfModel and copies them into the
 * form. The start button copies the form back through PopulateInfo, checks the password length,
 * saves the room settings and starts the meeting. The password box accepts only letters and
 * digits, whether typed or pasted, and uses a resource text as its placeholder, which is
 * recognized and treated as no password when saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydaTia.ViewModels;
using SydaTia.Service;
using SydaTia.Models.Response;
using System.Text.RegularExpressions;


namespace SydaTia.Controls
{
    /// <summary>
    /// MyExclusiveMeetingRoomControl.xaml 的交互逻辑
    /// </summary>
    public partial class MyExclusiveMeetingRoomControl : UserControl, IControlBase
    {
        /// <summary>
        /// Carries the room settings between the service, the form and the save call; it is created
        /// in the constructor.
        /// </summary>
        public ZSConfModel ConfModel { get; set; }

        /// <summary>
        /// Maps the service's Yes/No status enums to booleans. initialized becomes true only when a
        /// conference is found, so a failed lookup is retried on the next Init.
        /// </summary>
        private void InitMeetingRoom()
        {
            ConfModel.MeetingNumber = App.PrivateMeetingNumber;
            ConfigDataModel configData = App.ConferenceService.GetConfBymeetingNumber(App.PrivateMeetingNumber);
            if (configData != null)
            {
                ConfModel.OptionJbh = configData.OptionJbh == OptionJbhStatus.Yes;
                ConfModel.OptionVideoHost = configData.optionVideoHost == OptionVideoHostStatus.Yes;
                ConfModel.OptionVideoParticipants = configData.optionVideoParticipants == OptionVideoParticipantsStatus.Yes;
                ConfModel.HostKey = configData.HostKey;
                this.initialized = true;
            }
        }

        public MyExclusiveMeetingRoomControl()
        {
            BizDebugger.Instance.Debug("Start init MyExclusiveMeetingRoomControl");
            InitializeComponent();
            this.ConfModel = new ZSConfModel();
            DataObject.AddPastingHandler(this.txtPW, new DataObjectPastingEventHandler(PasteHandler));
            // Publishes this control's start button to App.
            App.ExclusiveUserQuickStartBtn = this.button;
        }

        private bool initialized = false;

        public void Init()
        {
            if (!this.initialized)
            {
                this.InitMeetingRoom();
            }
            // Convert.ToInt64 requires App.PrivateMeetingNumber to be numeric. The # placeholders
            // group the digits, so 12345678901 is shown as "123 4567 8901 ", including the
            // trailing space.
            this.meetingNum.Text = string.Format("{0:### #### #### }",Convert.ToInt64(App.PrivateMeetingNumber));
            if (this.initialized && !string.IsNullOrEmpty(ConfModel.HostKey))
            {
                this.txtPW.Text = ConfModel.HostKey;
            }
            else
            {
                this.txtPW.Text = this.FindResource("myExclusiveMeeting_meetingPW").ToString();
            }
            this.txtMN.Text = App.NickName + this.FindResource("appointment_defaultMeetingName").ToString();
                // When nothing was loaded, these boxes show ConfModel's own defaults.
                this.hostVideo.IsChecked = ConfModel.OptionVideoHost;
                this.video.IsChecked = ConfModel.OptionVideoParticipants;
                this.beforeHost.IsChecked = ConfModel.OptionJbh;
        }

        /// <summary>
        /// IsChecked is nullable, so comparing with true maps an unset box to false. Text that
        /// still equals the placeholder is saved as an empty host key, meaning no password.
        /// </summary>
        private void PopulateInfo()
        {
            ConfModel.OptionJbh = this.beforeHost.IsChecked == true;
            ConfModel.OptionVideoHost = this.hostVideo.IsChecked == true;
            ConfModel.OptionVideoParticipants = this.video.IsChecked == true;
            if (this.txtPW.Text.Equals(this.FindResource("myExclusiveMeeting_meetingPW").ToString()))
            {
                ConfModel.HostKey = String.Empty;
            }
            else
            {
                ConfModel.HostKey = this.txtPW.Text.Trim();
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = this.Tag as MainWindow;
            mw.ShowLoadingBox();
            try
            {
                this.PopulateInfo();
                // An empty key is allowed, and a non-empty key needs at least 6 characters:
                // "abc12" is rejected and "abc123" is accepted. The throw is handled by the catch
                // below, which releases the meeting and rethrows.
                if (!string.IsNullOrEmpty(this.ConfModel.HostKey) && this.ConfModel.HostKey.Length < 6)
                {
                    throw new RalbeVikUIBizException(this.TryFindResource("InvalidMeetingPassword").ToString());
                }
                // While a meeting is running, the click does nothing and the room settings are not
                // saved; finally still hides the loading box.
                if (App.InMeetingProcess)
                {
                    return;
                }

                // The room settings are saved before the quick start is requested.
                App.AccountService.ModifyConfRoom(ConfModel);
                App.ConferenceService.ExclusiveUserQuickStartConference();
                return;
            }
            catch (Exception)
            {
                App.ReleaseMeeting();
                throw;
            }
            finally
            {
                mw.HideLoadingBox();
            }
        }

        private void txtPWPlaceholder_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtPW.Text == this.FindResource("myExclusiveMeeting_meetingPW").ToString())
            {
                this.txtPW.Text = "";
            }
        }

        /// <summary>
        /// The regex requires at least one character, so an empty string is not alphanumeric.
        /// </summary>
        private bool IsAlphanumeric(string s)
        {
            Regex regex = new Regex("^[a-zA-Z0-9]+$");
            return regex.IsMatch(s);
        }

        private void txtPW_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsAlphanumeric(e.Text))
                e.Handled = true;
        }

        /// <summary>
        /// Space and IME-processed keys are blocked at key level, alongside the character filter on
        /// text input.
        /// </summary>
        private void txtPW_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.ImeProcessed)
                e.Handled = true;
        }

        /// <summary>
        /// A paste is cancelled unless it is plain string data made only of letters and digits.
        /// Mixed text such as "ab 12" is rejected as a whole rather than filtered.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            bool isAllowed = false;
            if ((e.DataObject.GetDataPresent(typeof(String))))
            {
                string text = e.DataObject.GetData(typeof(String)) as string;
                if (IsAlphanumeric(text))
                {
                    isAllowed = true;
                }
            }
            if (!isAllowed) e.CancelCommand();
        }

    }
}
