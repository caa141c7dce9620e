/*
 * Joins a meeting from the main window. The number is cleaned of spaces and dashes, both the name
 * and the number are required, no meeting may be in progress and the engine must be authenticated.
 * The server is then asked whether the meeting can be joined, and the join goes through
 * App.JoinMeeting with the password the server returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// The main window's join tab: the same rules and calls as the login window's join.
    /// </summary>
    public partial class JoinMeetingControl : UserControl, IControlBase
    {
        public JoinMeetingControl()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Fills the box from the join history and picks its first entry; the name defaults to
            // the nickname when none is remembered.
            meetingIDComboBox.ItemsSource = App.ConferenceService.GetHistoryConferenceIDs("");
            if (meetingIDComboBox.Items.Count > 0)
            {
                meetingIDComboBox.SelectedIndex = 0;
            }
            string joinName;
            App.LoginService.GetRemeberedJoinMeetingName(out joinName);
            txtName.Text = string.IsNullOrEmpty(joinName) ? App.NickName : joinName;
        }

        private void btnJoinMeeting_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Tag as MainWindow;
            // For example, 123 456-789 becomes 123456789.
            string confNo = meetingIDComboBox.Text.Trim().Replace(" ", string.Empty).Replace("-", string.Empty);
            if (string.IsNullOrEmpty(confNo) || string.IsNullOrWhiteSpace(txtName.Text))
            {
                mainWindow.ShowMessageBox(FindResource("login_meetingIDPrompt").ToString(), "");
                return;
            }
            if (App.InMeetingProcess)
            {
                mainWindow.ShowMessageBox(FindResource("AlreadyInMeeting").ToString(), "");
                return;
            }
            // Any code other than 0, including the in-progress value, blocks joining.
            if (App.SDKAuthResult != 0)
            {
                mainWindow.ShowMessageBox(FindResource("SDKNotAuthenticate").ToString(), "");
                return;
            }

            mainWindow.ShowLoadingBox();
            try
            {
                string message = "";
                string password = "";
                // On refusal, message holds the text to show; on success, password holds the
                // meeting password for the engine.
                if (!App.ConferenceService.QueryCanJoinMeeting(confNo, ref message, ref password))
                {
                    mainWindow.ShowMessageBox(message, "");
                    return;
                }
                App.PrepareMeeting(confNo);
                if (!App.JoinMeeting(txtName.Text, confNo, null, null, password, null, null))
                {
                    // A join the engine declines is released here, because App.JoinMeeting leaves
                    // that to its caller.
                    App.ReleaseMeeting();
                }
                Init();
            }
            finally
            {
                // Runs on every exit, including the early return and exceptions.
                mainWindow.HideLoadingBox();
            }
        }
    }
}
