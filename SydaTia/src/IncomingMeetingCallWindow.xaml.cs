/*
 * Shows an incoming meeting invitation: on load it fetches the sender's name and avatar, starts a
 * ringtone and a 60-second timeout, and waits for the user. Accepting sends an accept response and
 * joins the meeting, while rejecting, the close button or the timeout end the call without
 * joining. Every exit path closes the window and clears the shared
 * MeetingCallBusiness.IncomingCallWindow and IsHandingMessage fields. CallCommand must be assigned
 * before the window loads, because the sender lookup and the responses both read it.
 */
using SydaTia.Models.Response;
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Forms;
using NLog;

namespace SydaTia
{
    /// <summary>
    /// Interaction logic for IncomingMeetingCallWindow.xaml
    /// </summary>
    public partial class IncomingMeetingCallWindow : Window
    {
        /// <summary>
        /// Carries SenderID for the avatar lookup, and MeetingID and MeetingPswd for joining.
        /// </summary>
        public MeetingCallCommand CallCommand;
        /// <summary>
        /// Created in Window_Loaded, so it stays null if the window closes before loading;
        /// Window_Closed checks for that.
        /// </summary>
        DispatcherTimer timerToClose;

        public IncomingMeetingCallWindow()
        {
            InitializeComponent();
        }

        #region Event handler
        /// <summary>
        /// Rejects the call like btnReject but writes no operation log entry.
        /// </summary>
        private void btnCloseMeetingCallWindow_Click(object sender, RoutedEventArgs e)
        {
            //拒绝会议call请求
            MeetingCallBusiness.SendRejectResponse(CallCommand);

            // Close raises Window_Closed, which stops the timer and ringtone before the flags
            // below are cleared.
            this.Close();
            // Clearing these shared flags after Close lets MeetingCallBusiness accept the next
            // incoming call; Window_Closed resets both as well, for a close by the system.
            MeetingCallBusiness.IncomingCallWindow = null;
            MeetingCallBusiness.IsHandingMessage = false;
        }

        private void btnReject_Click(object sender, RoutedEventArgs e)
        {
            //拒绝会议call请求
            MeetingCallBusiness.SendRejectResponse(CallCommand);

            this.Close();
            MeetingCallBusiness.IncomingCallWindow = null;
            MeetingCallBusiness.IsHandingMessage = false;
            OperationLog.LogAsync("CALL_FAIL_REFUSE", "");
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            //接受会议call请求
            MeetingCallBusiness.SendAcceptResponse(CallCommand);

            // The window closes and the flags are cleared before joining, so the join runs without
            // this dialog.
            this.Close();
            MeetingCallBusiness.IncomingCallWindow = null;
            MeetingCallBusiness.IsHandingMessage = false;

            App.PrepareMeeting(CallCommand.MeetingID);
            try
            {
                // A false result means the join did not start, so ReleaseMeeting undoes
                // PrepareMeeting.
                if (!App.JoinMeeting(App.NickName, CallCommand.MeetingID, null, null, CallCommand.MeetingPswd, null, null))
                {
                    App.ReleaseMeeting();
                }
            }
            catch (SydaTia.Service.RalbeVikSDKException)
            {
                // An SDK exception also releases the prepared meeting and then propagates, so the
                // success entry below is not logged.
                App.ReleaseMeeting();
                throw;
            }
            OperationLog.LogAsync("CALL_SUCCESS_ACCEPT", "");
        }
        #endregion

        public void SetCenterScreen(bool CenterScreen)
        {
            if (CenterScreen)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Places the window 5 units in from the bottom-right corner of the primary
                // screen's working area.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Matrix transformToDevice;
                var source = PresentationSource.FromVisual(this);
                if (source != null)
                {
                    transformToDevice = source.CompositionTarget.TransformToDevice;
                }
                else
                {
                    // Before the window is shown it has no PresentationSource, so a temporary
                    // HwndSource is created only to read the device transform and is disposed
                    // right after.
                    using (var hwndSource = new HwndSource(new HwndSourceParameters()))
                    {
                        transformToDevice = hwndSource.CompositionTarget.TransformToDevice;
                    }
                }
                // M11 is the horizontal DPI scale and is used for both axes. For example, at 150%
                // scaling M11 is 1.5, so a working-area right edge of 2880 pixels becomes 1920
                // units and Left is 1920 - Width - 5.
                double designSpaceToDeviceSpace = transformToDevice.M11;

                // WorkingArea is in device pixels and excludes the taskbar, hence the division
                // into WPF units below.
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                this.Left = area.Right / designSpaceToDeviceSpace - this.Width - 5;
                this.Top = area.Bottom / designSpaceToDeviceSpace - this.Height - 5;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSenderInfo();

            timerToClose = new DispatcherTimer();
            // The call rings for at most 60 seconds before TimerToClose_Tick ends it.
            timerToClose.Interval = new TimeSpan(0, 0, 60);
            timerToClose.Tick += new EventHandler(TimerToClose_Tick);
            timerToClose.Start();

            MeetingCallRingtone.Play();
        }

        /// <summary>
        /// Runs on the UI thread; Close leads to Window_Closed stopping the timer, so this fires at
        /// most once.
        /// </summary>
        void TimerToClose_Tick(object sender, EventArgs e)
        {
            this.Close();
            MeetingCallBusiness.IncomingCallWindow = null;
            MeetingCallBusiness.IsHandingMessage = false;
            OperationLog.LogAsync("CALL_FAIL_TIMEOUT", "");
        }

        public string CallSenderName
        {
            set
            {
                var senderName = value;
                // The tip text is set before the empty check, so an empty name still shows the
                // invitation template alone.
                textBlockInviteTips.Text = senderName + this.TryFindResource("MeetingCallWindow_InviteTemplate").ToString();

                if (string.IsNullOrEmpty(senderName))
                {
                    return;
                }
                // The placeholder avatar shows the name's first character, upper-cased with
                // invariant rules, so "alice" gives "A".
                textAvatar.Text = senderName.Substring(0, 1).ToUpperInvariant();
            }
        }

        void LoadSenderInfo()
        {
            try
            {
                // Runs on the UI thread from Window_Loaded; a null result leaves the name and
                // avatar as the XAML defines them.
                ImUserNameModel userInfo = RalbeVikWebAPI.GetImUserName(this.CallCommand.SenderID);
                if (userInfo == null)
                    return;

                CallSenderName = userInfo.NickName;

                if (!string.IsNullOrEmpty(userInfo.ImgFile))
                {
                    NativeMethods.OutputDebugStringW("sender's avatar: " + userInfo.ImgFile);
                    using (WebClient wc = new WebClient())
                    {
                        // A null proxy sends the download directly, bypassing any configured
                        // proxy.
                        wc.Proxy = null;
                        wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Default);

                        try
                        {
                            Uri avatarUrl = new Uri(userInfo.ImgFile);
                            byte[] avatarData = wc.DownloadData(avatarUrl);
                            if (avatarData == null)
                                return;

                            using (MemoryStream ms = new MemoryStream(avatarData))
                            {
                                BitmapImage image = new BitmapImage();
                                image.BeginInit();
                                // OnLoad decodes the whole image during EndInit, so the stream can
                                // be disposed when the using block ends.
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.StreamSource = ms;
                                image.EndInit();

                                ImageBrush iBrush = new ImageBrush();
                                if (null != image)
                                {
                                    iBrush.ImageSource = image;
                                    iBrush.Stretch = Stretch.UniformToFill;
                                    this.imageAvatar.Background = iBrush;
                                    this.imageAvatar.Visibility = System.Windows.Visibility.Visible;
                                    this.textAvataLayer.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                // Freezing makes the bitmap read-only so it can be shared without
                                // change notifications.
                                image.Freeze();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad URL or failed download falls back to the text-initial avatar.
                            this.imageAvatar.Visibility = System.Windows.Visibility.Collapsed;
                            this.textAvataLayer.Visibility = System.Windows.Visibility.Visible;

                            var logger = LogManager.GetCurrentClassLogger();
                            logger.Error(ex, "error ocured when load sender avatar picture.");
                        }
                    }
                }
                else
                {
                    this.imageAvatar.Visibility = System.Windows.Visibility.Collapsed;
                    this.textAvataLayer.Visibility = System.Windows.Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                // Any other failure, such as in the user lookup, is only logged; the window stays
                // open with whatever was already set.
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (timerToClose != null)
            {
                timerToClose.Stop();
            }

            // Stopping the ringtone here covers every close path, including accept, reject and
            // timeout.
            MeetingCallRingtone.Stop();
            // A close by the system, such as Alt+F4, frees the next call as the buttons do.
            MeetingCallBusiness.IncomingCallWindow = null;
            MeetingCallBusiness.IsHandingMessage = false;
        }
    }
}
