/*
 * Code-behind for the main window: it swaps content panels from a tab menu, shows the user's
 * avatar and nickname, runs account actions (password change, avatar upload, logout, exit, update
 * check), and drives an invitation overlay that invites people by contact, SMS, email, copied text
 * or room devices. Server work goes through the static App services. Slow calls run on thread-pool
 * tasks and send their results back through the Dispatcher before any control is touched. Shared
 * fields tie the handlers together: currentDisplayingContent, InvitationType, the Invite* meeting
 * properties and the room snapshot. InviteMeetingNumber and its sibling properties must be set
 * before ShowInviteBox or any invitation tab is used.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using SydaTia.ViewModels;
using SydaTia.Models.Request;
using SydaTia.Models.Response;
using NLog;

using Application = System.Windows.Application;
using Window = System.Windows.Window;

#endregion

namespace SydaTia
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    ///     界面主窗口类
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        ///     邀请方式
        /// </summary>
        private InvitationType _invitationType;

        /// <summary>
        ///     当前显示Content
        /// </summary>
        private Control currentDisplayingContent;

        /// <summary>
        ///     邀请短信弹出窗口的tab菜单按钮背景色
        /// </summary>
        private readonly SolidColorBrush InviteLayerTabBackgroundNormal =
            new SolidColorBrush(Color.FromArgb(255, 246, 246, 246));

        /// <summary>
        ///     邀请短信弹出窗口的tab菜单按钮背景色
        /// </summary>
        private readonly SolidColorBrush InviteLayerTabBackgroundSelected =
            new SolidColorBrush(Color.FromArgb(255, 138, 0, 208));

        /// <summary>
        ///     索引
        /// </summary>
        private int phoneNumberListIndex = 1;

        /// <summary>
        /// Both brushes are parsed from hex ARGB strings with the same RGB part; the inactive one
        /// has alpha 00, so it paints nothing while keeping the same colour value.
        /// </summary>
        private Brush activeBrush = new BrushConverter().ConvertFrom("#ff279aff") as Brush;

        private Brush inactiveBrush = new BrushConverter().ConvertFrom("#00279aff") as Brush;

        #endregion

        public MainWindow()
        {
            BizDebugger.Instance.Debug("Start init MainWindow");
            
            // Must run before any named element such as CustomerServiceBtn or btnChooseImg is
            // touched, because those fields are only assigned while the XAML loads.
            InitializeComponent();
            BizDebugger.Instance.Debug("Finished MainWindow.InitializeComponent");

            //Win7之前，即WinXP等老系统，隐藏客服按钮
            if (Environment.OSVersion.Version.Major <= 5)
            {
                // Windows XP reports version 5.x, so Major 5 hides the button, while Windows 7
                // reports 6.1 and keeps it. Hidden still reserves the button's layout space,
                // unlike Collapsed.
                this.CustomerServiceBtn.Visibility = Visibility.Hidden;
            }

            //如果从二级URL协议标签进入，则启动最小化至任务栏
            if ((Application.Current as App).AppStartedByProtocol)
            {
                // The window starts invisible and has no taskbar entry; window_StateChanged brings
                // the taskbar entry back once WindowState returns to Normal.
                this.Hide();
                this.ShowInTaskbar = false;
            }

            //更改头像的边框图片
            this.btnChooseImg.DataContext = new ImageBrush()
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/ChangeAvatar.png")),
                Stretch = System.Windows.Media.Stretch.UniformToFill
            };


            // No update check is made when the app was opened through the protocol. The task
            // sleeps for a second and then re-reads AutoUpdaterPrompted, so a prompt already
            // raised elsewhere in that second is not shown twice.
            if( !(Application.Current as App).AppStartedByProtocol && App.NeedCheckUpdate())
            {
                //主窗口加载的同时开另1个线程启自动検用首新版本
                Task.Factory.StartNew(() =>
                    {
                        //线程先Sleep 1秒钟，先显示主窗口
                        Thread.Sleep(1000);
                        if (!(Application.Current as App).AutoUpdaterPrompted)
                        {
                            // AutoCheckUpdate runs on the thread-pool thread, so its blocking
                            // service calls never stall the UI; it is responsible for marshalling
                            // anything visual back to the Dispatcher.
                            this.AutoCheckUpdate();
                        }
                    });
            }
            BizDebugger.Instance.Debug("Finished MainWindow.Constructor function");
        }

        /// <summary>
        /// Runs off the UI thread. It asks for the installed version and the newest published one,
        /// and only when the query succeeded and the two ids differ does it queue the upgrade
        /// dialog on the UI thread. Any differing id counts, because the test is plain inequality,
        /// not an ordering.
        /// </summary>
        private void AutoCheckUpdate()
        {
            var currentVersion = App.AppService.GetAppCurrentVersion();
            var updateInfo = App.AppService.GetNewestVersionInformation();
            // Result is checked first, so Data is never read from a failed query.
            if (updateInfo.Result && currentVersion != updateInfo.Data.NewVersionId)
            {
                //确实有新版本的时候，这里模拟点击升级按钮
                //但是由于当前线程不是UI线程，因此使用Dispatcher来执行
                this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        try
                        {
                            var win = new SydaTia.UpgradePopupWindow();
                            win.HasNewVersion = true;
                            win.NewVersion = updateInfo.Data.NewVersionId;

                            // A culture such as "zh-CN" or "zh-TW" starts with "zh-" and gets the
                            // Chinese update text; "en-US" or any other value gets the English
                            // text. The invitation code uses a stricter test that needs exactly
                            // "zh-cn".
                            if (Properties.Settings.Default.Culture.StartsWith("zh-"))
                            {
                                win.UpdateDetails = updateInfo.Data.UpdateMessage;
                            }
                            else
                            {
                                win.UpdateDetails = updateInfo.Data.UpdateMessageEN;
                            }

                            win.DownloadUrl = updateInfo.Data.UpdateUrl;
                            // Setting Owner keeps the modal dialog above the main window and ties
                            // its lifetime to it.
                            win.Owner = this;

                            // The blocking layer is shown before ShowDialog blocks. The finally
                            // block removes it even if building or showing the dialog throws, so
                            // the window is never left covered.
                            this.DisableOperateLayer.Visibility = Visibility.Visible;
                            win.ShowDialog();
                        }
                        finally
                        {
                            this.DisableOperateLayer.Visibility = Visibility.Hidden;
                        }
                    }));
                (Application.Current as App).AutoUpdaterPrompted = true;
            }
        }

        /// <summary>
        /// Called from window_Loaded and ForceRefresh. It selects the first tab, which loads its
        /// panel, and shows or hides the contact features depending on whether IM is supported.
        /// </summary>
        private void InitMenu()
        {
            // When My Meetings is already checked this changes nothing, so no Checked event fires
            // and the panel is not re-initialised.
            this.SwitchToFirstTab();

            //支持IM时显示联系人菜单及邀请联系人按钮
            if (App.SupportIM)
            {
                this.ContactsTabBtn.Visibility = Visibility.Visible;
                this.InviteContactsBtn.Visibility = Visibility.Visible;
                // Puts the embedded contact picker into invite mode: single-call mode is turned
                // off and its call button invites people to the meeting. The
                // Contacts_InviteContactsBtnText resource must exist, since ToString is called on
                // the lookup result.
                this.contactsForInvite.DisableSingleCallMode();
                this.contactsForInvite.SetCustomizeText(this.TryFindResource("Contacts_InviteContactsBtnText").ToString());
                this.contactsForInvite.SetCallBtnOperateMode(Controls.Contacts.ContactCallBtnOperateMode.InviteToJoin);
            }
            else
            {
                this.ContactsTabBtn.Visibility = Visibility.Collapsed;
                this.InviteContactsBtn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     头像图片
        /// </summary>
        public ImageBrush avatarImageBrush
        {
            get { return (ImageBrush)GetValue(avatarImageBrushProperty); }
            set
            {
                SetValue(avatarImageBrushProperty, value);
                // Assignments through this CLR property also repaint avatar.Background. A binding
                // or a direct SetValue on avatarImageBrushProperty skips this wrapper, so it would
                // not repaint the avatar.
                avatar.Background = value;
            }
        }

        /// <summary>
        ///     头像图片
        /// </summary>
        public static readonly DependencyProperty avatarImageBrushProperty =
            DependencyProperty.Register("avatarImageBrush", typeof(ImageBrush), typeof(MainWindow), new PropertyMetadata(null));

        /// <summary>
        ///     头像文字，默认为用户昵称
        /// </summary>
        public string avatarTextImage
        {
            get { return (string) GetValue(avatarTextImageProperty); }
            set
            {
                // Any assignment repaints the avatar with a flat grey background, which replaces a
                // picture brush. For that reason changeAvatarHideBtn_Click sets this to "" before
                // it assigns avatarImageBrush.
                avatar.Background = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
                SetValue(avatarTextImageProperty, value);
            }
        }

        /// <summary>
        ///     头像文字，默认为用户昵称
        /// </summary>
        public static readonly DependencyProperty avatarTextImageProperty =
            DependencyProperty.Register("avatarTextImage", typeof(string), typeof(MainWindow), new PropertyMetadata(null));


        /// <summary>
        ///     用户昵称，默认为用户登录名/账号（邮箱地址）
        /// </summary>
        public string NickName
        {
            get { return (string) GetValue(NickNameProperty); }
            set
            {
                // The initial is derived only while there is no picture. For example, "alice"
                // becomes "A", and a null or empty nickname gives "". Setting avatarTextImage here
                // also paints the grey background.
                if (avatarImageBrush == null || avatarImageBrush.ImageSource == null)
                {
                    avatarTextImage = !string.IsNullOrEmpty(value) ? value.Substring(0, 1).ToUpperInvariant() : string.Empty;
                    avatarTextSmall.Text = avatarTextImage;
                }
                SetValue(NickNameProperty, value);
            }
        }

        /// <summary>
        /// Defaults to an empty string, so an unset nickname reads as "" rather than null.
        /// </summary>
        public static readonly DependencyProperty NickNameProperty =
            DependencyProperty.Register("NickName", typeof (string), typeof (MainWindow), new PropertyMetadata(@""));

        /// <summary>
        ///     用户登录名，用于显示
        /// </summary>
        public string LoginName  
        {
            get
            {
                return (string)GetValue(LoginNameProperty);
            }
            set
            {
                SetValue(LoginNameProperty, value);
            }
        }
        /// <summary>
        /// 用户登录名必须为邮箱，故不允许编辑输入框中的邮箱
        /// </summary>
        public static readonly DependencyProperty LoginNameProperty=
            DependencyProperty.Register("LoginName",typeof(string), typeof (MainWindow), new PropertyMetadata(@""));

        /// <summary>
        ///     当前站点URL，用于显示
        /// </summary>
        public string SiteURL
        {
            get { return (string) GetValue(SiteURLProperty); }
            set
            {
                SetValue(SiteURLProperty, value);
            }
        }

        public static readonly DependencyProperty SiteURLProperty =
            DependencyProperty.Register("SiteURL", typeof(string), typeof(MainWindow), new PropertyMetadata(@""));

        private void button_Click(object sender, RoutedEventArgs e)
        {
        }
        
        #region Tab Menu

        /// <summary>
        ///     菜单按钮切换时候的处理函数
        /// </summary>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        /// <param name="titleText"></param>
        /// <param name="itemName"></param>
        private void tabMenu_MenuItenIndexChanged(int oldIndex, int newIndex, string titleText, string itemName)
        {

            BizDebugger.Instance.Debug(String.Format("start secondLevelMenu_MenuItemIndexChanged:{0},{1},{2},{3}", oldIndex,newIndex,titleText,itemName));
            
            // The wait cursor is on for the whole switch. The catch below restores it and rethrows
            // if a panel's Init fails.
            this.ShowLoadingBox();
            try
            {
                this.titleText.Text = titleText;

                var oldControl = currentDisplayingContent;
                // Indices 0–5 map to My Meetings, Schedule, Join, Instant, Contacts and
                // Recordings. Index 3 picks one of two instant-meeting panels according to the
                // account type, the same choice InstantMeetingTabBtn_Checked makes.
                switch (newIndex)
                {
                    case 0:
                        this.content_MyMeetings.Visibility = Visibility.Visible;
                        currentDisplayingContent = this.content_MyMeetings;
                        break;

                    case 1:
                        this.content_ScheduleMeeting.Visibility = Visibility.Visible;
                        currentDisplayingContent = this.content_ScheduleMeeting;
                        break;

                    case 2:
                       
                        this.content_JoinMeeting.Visibility = Visibility.Visible;
                        currentDisplayingContent = this.content_JoinMeeting;
                        break;

                    case 3:
                        if (App.AccountType == AccountType.Exclusive)
                        {
                            this.content_ExclusiveUserStartInstantMeeting.Visibility = Visibility.Visible;
                            currentDisplayingContent = this.content_ExclusiveUserStartInstantMeeting;
                        }
                        else
                        {
                            this.content_ShareUserStartInstantMeeting.Visibility = Visibility.Visible;
                            currentDisplayingContent = this.content_ShareUserStartInstantMeeting;
                        }
                        break;
                    case 4:
                        this.content_Contacts.Visibility = Visibility.Visible;
                        currentDisplayingContent = this.content_Contacts;
                        break;
                    case 5:
                        this.content_MeetingRecordings.Visibility = Visibility.Visible;
                        currentDisplayingContent = this.content_MeetingRecordings;
                        break;
                }
                // The old panel is hidden only after the new one is made visible, which avoids a
                // frame with neither panel showing.
                if (oldControl != null)
                {
                    oldControl.Visibility = Visibility.Hidden;
                }
                if (currentDisplayingContent != null)
                {
                    // Tag gives the panel a way back to this window. Init runs every time a panel
                    // is switched to, so panels reload their data on each visit rather than once.
                    currentDisplayingContent.Tag = this;
                    if (currentDisplayingContent is Controls.IControlBase)
                        (currentDisplayingContent as Controls.IControlBase).Init();
                }
                // This is the success-path restore; the catch block covers the failure path.
                this.HideLoadingBox();
            }
            catch (Exception)
            {
                this.HideLoadingBox();
                throw;
            }
            BizDebugger.Instance.Debug("Finished secondLevelMenu_MenuItemIndexChanged");
        }

        /// <summary>
        /// Works through the tab button: checking it raises MyMeetingsTabBtn_Checked, which sets
        /// the title and shows the panel.
        /// </summary>
        public void SwitchToFirstTab()
        {
            if (!MyMeetingsTabBtn.IsChecked.GetValueOrDefault())
            {
                MyMeetingsTabBtn.IsChecked = true;
            }
        }

        private void MyMeetingsTabBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Each tab's Checked handler follows the same pattern: it sets the title from a
            // localized resource and then hands the panel to SwitchToContentControl.
            this.titleText.Text = this.TryFindResource("contentTitle_myMeetings").ToString();
            this.SwitchToContentControl(this.content_MyMeetings);
        }

        private void ScheduleMeetingTabBtn_Checked(object sender, RoutedEventArgs e)
        {
            this.titleText.Text = this.TryFindResource("contentTitle_reserveMeeting").ToString();
            this.SwitchToContentControl(this.content_ScheduleMeeting);
        }

        private void JoinMeetingTabBtn_Checked(object sender, RoutedEventArgs e)
        {
            this.titleText.Text = this.TryFindResource("contentTitle_joinMeeting").ToString(); 
            this.SwitchToContentControl(this.content_JoinMeeting);
        }

        private void InstantMeetingTabBtn_Checked(object sender, RoutedEventArgs e)
        {
            this.titleText.Text = this.TryFindResource("contentTitle_instantMeeting").ToString();
            // Exclusive accounts get their own instant-meeting panel; every other account type
            // gets the shared-user panel.
            if (App.AccountType == AccountType.Exclusive)
            {
                this.SwitchToContentControl(this.content_ExclusiveUserStartInstantMeeting);
            }
            else
            {
                this.SwitchToContentControl(this.content_ShareUserStartInstantMeeting);
            }
        }

        private void ContactsTabBtn_Checked(object sender, RoutedEventArgs e)
        {
            this.titleText.Text = this.TryFindResource("contentTitle_Contacts").ToString(); 
            this.SwitchToContentControl(this.content_Contacts);
        }

        private void MeetingRecordingsTabBtn_Checked(object sender, RoutedEventArgs e)
        {
            this.titleText.Text = this.TryFindResource("contentTitle_videoFiles").ToString(); 
            this.SwitchToContentControl(this.content_MeetingRecordings);
        }

        private void SwitchToContentControl(UserControl control)
        {
            this.ShowLoadingBox();
            // The new control is made visible first. The old one is hidden only when it is a
            // different control, so re-selecting the current panel keeps it on screen and still
            // re-runs Init.
            var oldControl = currentDisplayingContent;
            control.Visibility = Visibility.Visible;
            currentDisplayingContent = control;
            if (oldControl != null && oldControl != currentDisplayingContent)
            {
                oldControl.Visibility = Visibility.Hidden;
            }
            if (currentDisplayingContent != null)
            {
                currentDisplayingContent.Tag = this;
                if (currentDisplayingContent is Controls.IControlBase)
                    (currentDisplayingContent as Controls.IControlBase).Init();
            }
            this.HideLoadingBox();
        }

        #endregion Tab Menu

        #region Notification Methods

        /// <summary>
        /// A bindable visibility flag that defaults to Collapsed. It is separate from
        /// ShowLoadingBox, which only changes the mouse cursor.
        /// </summary>
        public Visibility ShowLoading
        {
            get { return (Visibility) GetValue(ShowLoadingProperty); }
            set { SetValue(ShowLoadingProperty, value); }
        }

        public static readonly DependencyProperty ShowLoadingProperty =
            DependencyProperty.Register("ShowLoading", typeof (Visibility), typeof (MainWindow),
                                        new PropertyMetadata(Visibility.Collapsed));

        #endregion


        #region Title Bar Methods

        private void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down, and
                // the empty catch absorbs that, for example when the button is already released.
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch { }
        }

        #endregion Title Bar Methods

        private void ShowSettingWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The native window handle is passed so the settings dialog can be placed relative to
            // this window.
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            // The device transform gives the DPI scale. When the window has no presentation source
            // yet, a temporary HwndSource is created just to read the system transform and is
            // disposed right after.
            var source = PresentationSource.FromVisual(this);
            Matrix matrix;
            if (source != null)
            {
                matrix = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (var hwndSource = new HwndSource(new HwndSourceParameters()))
                {
                    matrix = hwndSource.CompositionTarget.TransformToDevice;
                }
            }
            // M11 is the horizontal scale factor, for example 1.5 at 144 DPI, and it is applied to
            // both coordinates.
            double scale = matrix.M11;
            var top = Application.Current.MainWindow.Top;
            var left = Application.Current.MainWindow.Left;

            // WPF coordinates are converted to device pixels. For example, Top 100, Left 200 and
            // scale 1.5 give y = (100-39)*1.5 = 91.5, truncated to 91, and x = (200-14)*1.5 = 279.
            // The position is read from Application.Current.MainWindow, not from this instance.
            App.ConferenceService.ShowSettingDlg(windowHandle,(int)((top-39)*scale), (int)(((left-14)*scale)),true);
        }

        #region Messagebox

        private void msgHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.messageBoxContainer.Visibility = Visibility.Collapsed;
        }

        private void msgHideBtn_Click(object sender, RoutedEventArgs e)
        {
            this.messageBoxContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shared by most handlers to report results. Content and description fill separate text
        /// blocks, and a new call replaces whatever message is showing.
        /// </summary>
        public void ShowMessageBox(string content, string description)
        {
            this.messageBoxContainer.Visibility = Visibility.Collapsed;
            this.msgContent.Text = content;
            this.msgDescription.Text = description;
            this.messageBoxContainer.Visibility = Visibility.Visible;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Lets the user clear the wait cursor by hand.
        /// </summary>
        private void loadingHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.HideLoadingBox();
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application. There is no nesting count, so a
        /// single HideLoadingBox undoes any number of ShowLoadingBox calls.
        /// </summary>
        public void ShowLoadingBox()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void HideLoadingBox()
        {
            // Null removes the override, and each element's own cursor applies again.
            Mouse.OverrideCursor = null;
        }

        #endregion Loading
        
        #region 个人头像&相关操作逻辑

        private void avatar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click toggles the account popup; hovering (avatar_MouseEnter) only opens it, and
            // leaving the popup closes it.
            this.accountSettingPopup.IsOpen = !this.accountSettingPopup.IsOpen;

            // The logo is fetched on the thread pool so the popup opens without waiting for the
            // server.
            Task.Factory.StartNew(() =>
            {
                var userHead = App.AccountService.GetUserLogo();
                var oldHeadUrl = App.HeadPictureUrl;

                if (!string.IsNullOrEmpty(oldHeadUrl)) 
                    oldHeadUrl=oldHeadUrl.Replace("http://", "");

                if (!string.IsNullOrEmpty(userHead))
                    userHead=userHead.Replace("http://", "");

                // The avatar is refreshed only when the app already has a picture URL and the
                // server returns a different one. If no URL is stored yet, nothing happens.
                if (!string.IsNullOrEmpty(oldHeadUrl) && userHead != oldHeadUrl)
                {
                    var action = new Action<string>((imgUrl) =>
                    {
                        // The stored URL is the prefix-stripped form passed in as userHead.
                        // GetRealHeadUrl then turns it into the address the picture is loaded
                        // from.
                        App.HeadPictureUrl = imgUrl;

                        imgUrl = SydaTia.RalbeVikUtil.GetRealHeadUrl(imgUrl);
                        App.RefreshHeadPicture(imgUrl);

                        App.CreateAvatarImage();

                        var brush = new ImageBrush();
                        brush.ImageSource = App.HeadPicutureBitmapImage;
                        brush.Stretch = Stretch.UniformToFill;

                        // The brush is applied only if the bitmap exists, so a failed load keeps
                        // the current avatar.
                        if (brush.ImageSource != null)
                        {
                            this.avatarImageBrush = brush;
                        }
                    });
                    // The update is queued onto the UI dispatcher, because the App and brush
                    // changes touch UI objects.
                    this.avatar.Dispatcher.BeginInvoke(action, userHead);
                }
            });
        }

        private void UpdateData(ImageBrush imageBrush)
        {
            avatar.Background = imageBrush;
        }

        #endregion

        #region Account Setting

        /// <summary>
        /// Closes the wrong-old-password notice without returning to the change form; pwOKBtn_Click
        /// is the path back.
        /// </summary>
        private void pwHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.wrongOldPWContainer.Visibility = Visibility.Collapsed;
        }

        private void pwCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.wrongOldPWContainer.Visibility = Visibility.Collapsed;
        }

        private void changePWConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // pass gathers empty-field and mismatch errors, so several boxes can be marked red in
            // one click. Password-rule failures return at once with a message instead.
            bool pass = true;
            if (string.IsNullOrEmpty(this.txtOldPW.Password))
            {
                this.txtOldPW.BorderBrush = new SolidColorBrush(Colors.Red);
                pass = false;
            }
            if (string.IsNullOrEmpty(this.txtNewPW.Password))
            {
                this.txtNewPW.BorderBrush = new SolidColorBrush(Colors.Red);
                pass = false;
            }
            bool meetsPasswordRule = true;
            // The new password needs at least 8 characters; an empty one fails here as well.
            if(this.txtNewPW.Password.Length<8)
            {
                meetsPasswordRule = false;
            }
            // Each lookahead rejects a password built only from two character kinds: digits and
            // lowercase, digits and uppercase, digits and symbols, lowercase and symbols,
            // lowercase and uppercase, or uppercase and symbols. Mixing at least three kinds
            // passes. "abcd1234" fails, while "Abcd1234" and "abc#1234" pass.
            string pattern = "^(?![0-9a-z]+$)(?![0-9A-Z]+$)(?![0-9\\W]+$)(?![a-z\\W]+$)(?![a-zA-Z]+$)(?![A-Z\\W]+$)[a-zA-Z0-9\\W_]+$";
            if (!Regex.IsMatch(this.txtNewPW.Password, pattern))
            {
                meetsPasswordRule = false;
            }
            if(!meetsPasswordRule)
            {
                this.ShowMessageBox(this.FindResource("account_pwRule").ToString(), "");
                return;
            }

            // The confirmation must match the new password exactly; a mismatch marks only the
            // confirmation box.
            if (this.txtCheckPW.Password != this.txtNewPW.Password)
            {
                this.txtCheckPW.BorderBrush = new SolidColorBrush(Colors.Red);
                pass = false;
            }
            
            if (pass)
            {
                // The old password is compared in hashed form, so App.Password must hold the same
                // MD5Hash output. On a mismatch the form is swapped for the wrong-old-password
                // notice.
                var md5Pw = BaseTokenDataModel.MD5Hash(txtOldPW.Password);
                if (md5Pw != App.Password)
                {
                    this.changePWContainer.Visibility = Visibility.Collapsed;
                    this.wrongOldPWContainer.Visibility = Visibility.Visible;
                    pass = false;
                }
            }
            if (!pass)
            {
                return;
            }

            // The service receives both passwords as typed. On success the boxes are cleared, the
            // form is hidden and the first tab is selected.
            if (App.AccountService.ChangePassword(this.txtOldPW.Password, this.txtNewPW.Password))
            {
                this.ShowMessageBox(this.FindResource("changePW_success").ToString(), "");
                this.changePWContainer.Visibility = Visibility.Hidden;
                this.txtOldPW.Password = "";
                this.txtNewPW.Password = "";
                this.txtCheckPW.Password = "";
                this.SwitchToFirstTab();
            }
            else
            {
                this.ShowMessageBox(this.FindResource("common_failed").ToString(), "");
            }
        }

        private void cancelChangePWBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clearing all three boxes on cancel means the next time the form opens it starts
            // empty.
            this.txtOldPW.Password = "";
            this.txtNewPW.Password = "";
            this.txtCheckPW.Password = "";
            this.changePWContainer.Visibility = Visibility.Collapsed;
        }

        private void changePWHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.txtOldPW.Password = "";
            this.txtNewPW.Password = "";
            this.txtCheckPW.Password = "";
            this.changePWContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Raised after the binding pushes the text box value to its source. An empty value is
        /// ignored and the current nickname stays.
        /// </summary>
        private void txtNewNickName_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            //验证NickName不能为空
            if (!string.IsNullOrEmpty(this.txtNewNickName.Text))
            {
                // The window's NickName (and the avatar initial) changes at once. App.NickName
                // changes only after the server accepts the new name.
                NickName = txtNewNickName.Text;
                // The nickname is passed as task state, so the worker uses the value as it was at
                // this moment even if the text changes later.
                Task.Factory.StartNew((_nickName) =>
                {
                    var modified = App.AccountService.ModifyUserInfo(_nickName as string);
                    // The bool result is marshalled back to the UI thread before a message box or
                    // App state is touched.
                    this.Dispatcher.BeginInvoke(new Action<bool>((success) =>
                    {
                        if( !success ) 
                        { 
                            ShowMessageBox(FindResource("common_failed").ToString(),""); 
                            return; 
                        }
                        //设置新nickname到APP单例
                        App.NickName = _nickName as string;
                    }),modified);
                }, this.NickName);
            }
        }

        private void txtNewNickName_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter ends editing: focus moves from the text box to the window, and the box is
            // hidden again.
            if (e.Key == Key.Return)//新昵称输入框，按回车表示确定，执行改昵称逻辑
            {
                this.Focus();
                this.txtNewNickName.Visibility = Visibility.Collapsed;
            }
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a TextBox or Border are ignored so that clicking inside the nickname
            // editor does not close it; any other click in the grid ends editing.
            if (e.OriginalSource is System.Windows.Controls.TextBox || e.OriginalSource is System.Windows.Controls.Border)
            {
                return;
            }

            this.Focus();
            this.txtNewNickName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the nickname editor and puts the caret in it.
        /// </summary>
        private void EditNickNameBtn_Click(object sender, RoutedEventArgs e)
        {
            this.txtNewNickName.Visibility = Visibility.Visible;
            this.txtNewNickName.Focus();
        }

        /// <summary>
        /// Closing the account popup also ends any nickname edit in progress.
        /// </summary>
        private void accountSettingPopup_Closed(object sender, EventArgs e)
        {
            this.Focus();
            this.txtNewNickName.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region invite contact by email

        /// <summary>
        /// Returns false when Outlook's ProgID is not registered or automation fails, and
        /// InviteByEmail then falls back to an .ics file or a mailto link. It returns true once the
        /// appointment window is on screen.
        /// </summary>
        private bool StartOutlookMeeting(string subject, string body, string location, DateTime start, DateTime end)
        {
            var outlookType = Type.GetTypeFromProgID("Outlook.Application");

            if (outlookType == null)
            {
                LogManager.GetCurrentClassLogger().Info("Outlook not installed.");
                return false;
            }

            try
            {
                // The application object is created through a fixed COM class id; any COM failure
                // from here on is logged and turned into false.
                var outlookApp = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"))) as Microsoft.Office.Interop.Outlook.Application;
                var appointmentItem = (Microsoft.Office.Interop.Outlook.AppointmentItem)outlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);
                appointmentItem.Subject = subject;
                appointmentItem.MeetingStatus = Microsoft.Office.Interop.Outlook.OlMeetingStatus.olMeeting;
                appointmentItem.Location = location;
                appointmentItem.Start = start;
                appointmentItem.End = end;
                appointmentItem.Body = body;

                // Opening the item's inspector shows the prepared meeting request for the user to
                // finish and send; nothing is sent automatically.
                appointmentItem.GetInspector.Activate();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            return false;
        }

        #endregion

        #region Send Invitation Msg

        /// <summary>
        ///     邀请Layer中
        ///     当前激活的一个菜单
        ///     InviteContactsBtn
        ///     textMsgBtn
        ///     mailMsgBtn
        ///     copyMsgBtn
        ///     inviteRoomsProTabBtn
        /// </summary>
        public InvitationType InvitationType
        {
            get { return _invitationType; }
            set
            {
                // Every case sets all five containers and all five tab colours, so exactly one tab
                // looks selected. A new invitation tab needs a line in each case.
                _invitationType = value;
                // Only an exact "zh-cn" culture (after trimming and lower-casing) picks "zh";
                // "zh-TW" or "en-US" gives "en".
                var culture = Properties.Settings.Default.Culture.Trim().ToLower();
                var inviteMsgLang = culture == "zh-cn" ? "zh" : "en";

                switch (value)
                {
                    case InvitationType.Contact:
                        this.inviteContactsContainer.Visibility = Visibility.Visible;
                        this.sendTextMsgContainer.Visibility = Visibility.Hidden;
                        this.emailContainer.Visibility = Visibility.Hidden;
                        this.copyMsgContainer.Visibility = Visibility.Hidden;
                        this.inviteRoomsProContainer.Visibility = Visibility.Hidden;
                        this.sendInviteMsgOKBtn.Visibility = Visibility.Collapsed;
                        this.inviteRoomsProBtn.Visibility = Visibility.Collapsed;
                        InviteContactsBtn.Background = InviteLayerTabBackgroundSelected;
                        sendInviteMsgTextBlock0.Foreground = Brushes.White;
                        textMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock1.Foreground = Brushes.Black;
                        mailMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock2.Foreground = Brushes.Black;
                        copyMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock3.Foreground = Brushes.Black;
                        inviteRoomsProTabBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock4.Foreground = Brushes.Black;
                        ((Controls.IControlBase)contactsForInvite).Init();
                        break;
                    case InvitationType.Text:
                        this.inviteContactsContainer.Visibility = Visibility.Hidden;
                        this.sendTextMsgContainer.Visibility = Visibility.Visible;
                        this.emailContainer.Visibility = Visibility.Hidden;
                        this.copyMsgContainer.Visibility = Visibility.Hidden;
                        this.inviteRoomsProContainer.Visibility = Visibility.Hidden;
                        // The send button appears only on the text-message tab, and the
                        // room-invite button only on the rooms tab; every other case collapses
                        // both.
                        this.sendInviteMsgOKBtn.Visibility = Visibility.Visible;
                        this.inviteRoomsProBtn.Visibility = Visibility.Collapsed;
                        InviteContactsBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock0.Foreground = Brushes.Black;
                        textMsgBtn.Background = InviteLayerTabBackgroundSelected;
                        sendInviteMsgTextBlock1.Foreground = Brushes.White;
                        mailMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock2.Foreground = Brushes.Black;
                        copyMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock3.Foreground = Brushes.Black;
                        inviteRoomsProTabBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock4.Foreground = Brushes.Black;
                        break;
                    case InvitationType.Mail:
                        this.inviteContactsContainer.Visibility = Visibility.Hidden;
                        this.sendTextMsgContainer.Visibility = Visibility.Hidden;
                        this.emailContainer.Visibility = Visibility.Visible;
                        this.copyMsgContainer.Visibility = Visibility.Hidden;
                        this.inviteRoomsProContainer.Visibility = Visibility.Hidden;
                        this.sendInviteMsgOKBtn.Visibility = Visibility.Collapsed;
                        this.inviteRoomsProBtn.Visibility = Visibility.Collapsed;
                        InviteContactsBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock0.Foreground = Brushes.Black;
                        textMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock1.Foreground = Brushes.Black;
                        mailMsgBtn.Background = InviteLayerTabBackgroundSelected;
                        sendInviteMsgTextBlock2.Foreground = Brushes.White;
                        copyMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock3.Foreground = Brushes.Black;
                        inviteRoomsProTabBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock4.Foreground = Brushes.Black;
                        break;
                    case InvitationType.Copy:
                        this.inviteContactsContainer.Visibility = Visibility.Hidden;
                        this.sendTextMsgContainer.Visibility = Visibility.Hidden;
                        this.emailContainer.Visibility = Visibility.Hidden;
                        this.copyMsgContainer.Visibility = Visibility.Visible;
                        this.inviteRoomsProContainer.Visibility = Visibility.Hidden;
                        this.sendInviteMsgOKBtn.Visibility = Visibility.Collapsed;
                        this.inviteRoomsProBtn.Visibility = Visibility.Collapsed;
                        copyMsgContent.BorderThickness = new Thickness(1);
                        copyMsgContent.Background = new SolidColorBrush(Color.FromArgb(0xe9, 0xe9, 0xe9, 0xe9));
                        copyMsgContent.Foreground = Brushes.Black;
                        InviteContactsBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock0.Foreground = Brushes.Black;
                        textMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock1.Foreground = Brushes.Black;
                        mailMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock2.Foreground = Brushes.Black;
                        copyMsgBtn.Background = InviteLayerTabBackgroundSelected;
                        sendInviteMsgTextBlock3.Foreground = Brushes.White;
                        inviteRoomsProTabBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock4.Foreground = Brushes.Black;

                        // Meeting number and language are joined with "$" and passed as task
                        // state. For example, "123456$zh" splits into ["123456", "zh"], and the
                        // worker reads the number from index 0.
                        var param = InviteMeetingNumber + "$" + inviteMsgLang;
                        // An explicit TaskScheduler.Default keeps the fetch on the thread pool.
                        // Without it StartNew would use TaskScheduler.Current.
                        Task.Factory.StartNew((par) =>
                        {
                            var meetingParams = par.ToString().Split('$');
                            var meetingNumber = meetingParams[0];
                            var meetingDetail =
                                App.ConferenceService.GetConfByMeetingNumberWithoutLogin(meetingNumber);

                            if (meetingDetail != null)
                            {
                                // The meeting text is reformatted against InviteMeetingStartTime.
                                // That property is read on the worker thread when the task runs.
                                var content = RalbeVikUtil.FormatMeetingContentByLocalTime(meetingDetail.Content,
                                                                                          InviteMeetingStartTime, true);
                                meetingDetail.Content = content;
                            }
                            this.Dispatcher.BeginInvoke(new Action<MeetingWithoutLoginModel>((detail) =>
                            {
                                // A null result from the service shows the failure message and
                                // leaves the copy box as it was.
                                if( detail == null )
                                { 
                                    ShowMessageBox(FindResource("common_failed").ToString(),""); 
                                    return; 
                                }

                                // The rich text box is emptied and refilled with a single
                                // paragraph, so switching to this tab again replaces the text
                                // instead of appending.
                                Paragraph para = new Paragraph();
                                para.Inlines.Add(detail.Content);
                                copyMsgContent.Document.Blocks.Clear();
                                copyMsgContent.Document.Blocks.Add(para);
                                copyMsgLink.Text = detail.JoinUrl;
                            }),meetingDetail);
                        }, param, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default); 
                        break;
                    case InvitationType.InviteRoomsPro:
                        this.inviteContactsContainer.Visibility = Visibility.Hidden;
                        this.sendTextMsgContainer.Visibility = Visibility.Hidden;
                        this.emailContainer.Visibility = Visibility.Hidden;
                        this.copyMsgContainer.Visibility = Visibility.Hidden;
                        this.inviteRoomsProContainer.Visibility = Visibility.Visible;
                        this.sendInviteMsgOKBtn.Visibility = Visibility.Collapsed;
                        this.inviteRoomsProBtn.Visibility = Visibility.Visible;
                        InviteContactsBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock0.Foreground = Brushes.Black;
                        textMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock1.Foreground = Brushes.Black;
                        mailMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock2.Foreground = Brushes.Black;
                        copyMsgBtn.Background = InviteLayerTabBackgroundNormal;
                        sendInviteMsgTextBlock3.Foreground = Brushes.Black;
                        inviteRoomsProTabBtn.Background = InviteLayerTabBackgroundSelected;
                        sendInviteMsgTextBlock4.Foreground = Brushes.White;
                        // The room list is reloaded from the server each time this tab is chosen.
                        this.RefreshRoomsProList();
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one list of rooms: invited rooms first (checked, checkbox locked, cancel button
        /// shown), then available rooms (unchecked and selectable). A null service result just adds
        /// nothing.
        /// </summary>
        private void RefreshRoomsProList()
        {
            Task.Factory.StartNew((param) =>
                {
                    var meetingNumber = param.ToString();
                    var allInvitedRooms = App.ConferenceService.GetInvitedRoomsForMeeting(meetingNumber);
                    var allAvailableRooms = App.ConferenceService.GetAvailableRoomsForMeeting(meetingNumber);
                    var items = new ObservableCollection<RoomsProItem>();
                    if ( allInvitedRooms!=null )
                    {
                        foreach(var room in allInvitedRooms)
                        {
                            var roomsProItem=new RoomsProItem();
                            roomsProItem.Selected = true;
                            roomsProItem.CheckBoxEnabled=false;
                            roomsProItem.CancelButtonVisibility=Visibility.Visible;
                            roomsProItem.Name = room.TerminalName;
                            roomsProItem.SerialNo = room.RegistrationCode;
                            items.Add(roomsProItem);
                        }
                    }
                    if ( allAvailableRooms!=null )
                    {
                        foreach(var room in allAvailableRooms)
                        {
                            var roomsProItem=new RoomsProItem();
                            roomsProItem.Selected = false;
                            roomsProItem.CheckBoxEnabled=true;
                            roomsProItem.CancelButtonVisibility=Visibility.Hidden;
                            roomsProItem.Name = room.TerminalName;
                            roomsProItem.SerialNo = room.RegistrationCode;
                            items.Add(roomsProItem);
                        }
                    }
                    // The list is assigned on the UI thread. A detached copy of each row (name,
                    // selection, serial) is then taken so that InviteRoomsProBtn_Click can compare
                    // it by position with the rows the user edits.
                    this.Dispatcher.BeginInvoke(new Action<ObservableCollection<RoomsProItem>>((detail) => 
                        {
                            this.RoomsProItemList = detail;
                            RoomsProItemListForCompare=new List<RoomsProItem>();
                            foreach(var d in detail)
                            {
                                var item = new RoomsProItem();
                                item.Name = d.Name;
                                item.Selected = d.Selected;
                                item.SerialNo = d.SerialNo;
                                RoomsProItemListForCompare.Add(item);
                            }
                            //以上是将原始数据做一个备份，留作邀请时比对用
                        }), items);
                }, InviteMeetingNumber, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        private void inviteContacts_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each tab click only sets InvitationType; the property setter does all the panel and
            // colour switching.
            this.InvitationType = InvitationType.Contact;
        }

        private void textMsgBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.InvitationType = InvitationType.Text;
        }

        private void mailMsgBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.InvitationType = InvitationType.Mail;
        }

        private void copyMsgBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.InvitationType = InvitationType.Copy;
        }

        private void InviteRoomsProTabBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.InvitationType = InvitationType.InviteRoomsPro;
        }

        #endregion

        /// <summary>
        /// Leaves the wrong-old-password notice and reopens the change-password form, keeping what
        /// was typed.
        /// </summary>
        private void pwOKBtn_Click(object sender, RoutedEventArgs e)
        {
            this.wrongOldPWContainer.Visibility = Visibility.Collapsed;
            this.changePWContainer.Visibility = Visibility.Visible;
        }


        #region text Message

        public ObservableCollection<TextMsgInfo> TextMessagePhoneList
        {
            get { return (ObservableCollection < TextMsgInfo >)GetValue(TextMessagePhoneListProperty); }
            set
            {
                var oldValue = TextMessagePhoneList;
                SetValue(TextMessagePhoneListProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(TextMessagePhoneListProperty, oldValue, value));
            }
        }

        /// <summary>
        /// The default collection in PropertyMetadata is created once at registration and shared by
        /// every window that never assigns its own.
        /// </summary>
        public static readonly DependencyProperty TextMessagePhoneListProperty =
            DependencyProperty.Register("TextMessagePhoneList", typeof(ObservableCollection<TextMsgInfo>), typeof(MainWindow), 
            new PropertyMetadata(new ObservableCollection<TextMsgInfo>()));

        /// <summary>
        /// 会议号码
        /// </summary>

        public string InviteMeetingNumber
        {
            // The key for every service call the invitation overlay makes (copy text, rooms, SMS,
            // email), so callers set it before ShowInviteBox.
            set;
            get;
        }
        /// <summary>
        /// 会议邀请页显示会议名称
        /// </summary>
        public string InviteMeetingName
        {
            set;
            get;
        }
        /// <summary>
        /// Passed to the contact picker and used to look up the contacts already invited.
        /// </summary>
        public uint InviteVirtualMeetingId
        {
            set;
            get;
        }


        /// <summary>
        /// 会议开始时间
        /// </summary>
        public DateTime InviteMeetingStartTime
        {
            // The meeting start is used for the Outlook and iCalendar start and to format the
            // copied meeting text.
            set;
            get;
        }

        /// <summary>
        /// 会议进行时间
        /// </summary>
        public int InviteMeetingDuration
        {
            // Minutes: a 09:00 start with duration 90 gives a 10:30 end in both the Outlook and
            // .ics paths.
            set;
            get;
        }

        private void addTextMsgPhone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool flag = true;
            // A field still showing its placeholder resource counts as empty. Both fields are
            // checked before returning, so both can be marked red.
            if (string.IsNullOrEmpty(this.textMsgNameTxt.Text) ||
                this.textMsgNameTxt.Text == this.FindResource("sendInviteMsg_name").ToString())
            {
                this.textMsgNameTxt.BorderBrush = new SolidColorBrush(Colors.Red);
                flag = false;
            }
            else
            {
                this.textMsgNameTxt.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xa2, 0xa2, 0xa2));

            }
            if (string.IsNullOrEmpty(this.textMsgPhoneNumTxt.Text) ||
                this.textMsgPhoneNumTxt.Text == this.FindResource("sendInviteMsg_phoneNO").ToString())
            {
                this.textMsgPhoneNumTxt.BorderBrush = new SolidColorBrush(Colors.Red);
                flag = false;
            }
            else
            {
                this.textMsgPhoneNumTxt.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xa2, 0xa2, 0xa2));

            }
            if (!flag)
            {
                this.ShowMessageBox(this.FindResource("sendInviteMsg_wrongInput").ToString(), "");
                return;
            }
            // Index comes from phoneNumberListIndex, which starts at 1 and is never reset. After
            // entries 1 and 2 are cleared, the next entry gets 3, so indexes stay unique for the
            // window's lifetime, and listBox_MouseLeftButtonUp deletes by them.
            var tmi = new TextMsgInfo()
            {
                Index = this.phoneNumberListIndex++,
                Name = this.textMsgNameTxt.Text,
                PhoneNum = this.textMsgPhoneNumTxt.Text
            };
            this.TextMessagePhoneList.Add(tmi);
            this.textMsgPhoneNumTxt.Text = "";
            this.textMsgNameTxt.Text = "";
        }

        private void listBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Border)
            {
                Border btn = e.OriginalSource as Border;
                // The row's delete Border carries the entry Index in Tag and must hold a boxed
                // int. Any is checked before First, so an unknown index removes nothing instead of
                // throwing.
                if (btn.Tag != null && this.TextMessagePhoneList.Any(tmi => tmi.Index == (int)btn.Tag))
                {
                    this.TextMessagePhoneList.Remove(
                        this.TextMessagePhoneList.First(tmi => tmi.Index == (int)btn.Tag));

                }
            }
        }

        private void sendInviteMsgHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.sendInviteMsgContainer.Visibility = Visibility.Collapsed;
        }

        private void sendInviteMsgOKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only acts on the text-message tab; other tabs have their own buttons.
            if (this.InvitationType != InvitationType.Text)
            {
                return;
            }
            var culture = Properties.Settings.Default.Culture.Trim().ToLower();
            var language = culture == "zh-cn" ? "zh" : "en";

            if (!this.TextMessagePhoneList.Any())
            {
                this.ShowMessageBox(this.FindResource("sendInviteMsg_noPhoneNumber").ToString(), "");
                return;
            }

            // The SMS text must come back non-empty before anything is sent. After an empty-list
            // check, the overlay closes whatever the outcome, and a successful send clears the
            // phone list.
            var smsInfo = App.ConferenceService.SMSInfo(this.InviteMeetingNumber, language);
            if (string.IsNullOrEmpty(smsInfo))
            {
                this.ShowMessageBox(this.FindResource("common_failed").ToString(), "");
            }
            else if (App.ConferenceService.SendMSM(this.InviteMeetingNumber, language,
                Models.Response.ConfStatus.Success, this.TextMessagePhoneList.Select(tmi => tmi.PhoneNum).ToList()))
            {
                this.TextMessagePhoneList.Clear();
                this.ShowMessageBox(this.FindResource("sendInviteMsg_textMsgSuccess").ToString(), "");
            }
            else
            {
                this.ShowMessageBox(this.FindResource("common_failed").ToString(), "");
            }
            this.sendInviteMsgContainer.Visibility = Visibility.Hidden;
        }

        #endregion

        #region invite rooms pro

        public ObservableCollection<RoomsProItem> RoomsProItemList
        {
            get { return (ObservableCollection < RoomsProItem >)GetValue(RoomsProItemListProperty); }
            set
            {
                var oldValue = RoomsProItemList;
                SetValue(RoomsProItemListProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(RoomsProItemListProperty, oldValue, value));
            }
        }

        public static readonly DependencyProperty RoomsProItemListProperty =
            DependencyProperty.Register("RoomsProItemList", typeof(ObservableCollection<RoomsProItem>), typeof(MainWindow), 
            new PropertyMetadata(new ObservableCollection<RoomsProItem>()));

        private List<RoomsProItem> RoomsProItemListForCompare;

        /// <summary>
        /// Compares the snapshot with the current rows by position and collects serials of rooms
        /// that were unchecked and are now checked. Snapshot [A✓, B✗, C✗] against current [A✓, B✓,
        /// C✗] gives [B]. Both lists come from the same RefreshRoomsProList call, so they share
        /// order and length.
        /// </summary>
        private void InviteRoomsProBtn_Click(object sender, RoutedEventArgs e)
        {
            var origin = this.RoomsProItemList;
            var result = new List<string>();
            for (var i = 0; this.RoomsProItemListForCompare != null && i < this.RoomsProItemListForCompare.Count(); i++)
            {
                var oldItem = this.RoomsProItemListForCompare[i];
                var newItem = origin[i];
                if (!oldItem.Selected && newItem.Selected)
                {
                    result.Add(oldItem.SerialNo);
                }
            }

            //只邀请新增勾选的会议室
            var bResult = true;
            // With nothing newly checked, the user is prompted and the overlay stays open;
            // otherwise the overlay closes before the result message.
            if (result.Count() > 0)
            {
                bResult = App.ConferenceService.InviteRoomsPro(this.InviteMeetingNumber, result);
            }
            else
            {
                this.ShowMessageBox(this.FindResource("sendInviteMsg_SelectOneRoomsPro").ToString(), "");
                return;
            }
            
            this.sendInviteMsgContainer.Visibility = Visibility.Hidden;
            if (!bResult)
            {
                this.ShowMessageBox(this.FindResource("sendInviteMsg_FailedToInviteRoomsPro").ToString(), "");
                return;
            }

            this.ShowMessageBox(this.FindResource("sendInviteMsg_InviteRoomsProSuccessfully").ToString(), "");
        }

        #endregion

        #region change avatar

        /// <summary>
        /// 预览用的头像图片，因为预览可能需要最小化，所以需要加依赖属性
        /// </summary>
        public ImageBrush PreviewAvatarImageBrush
        {
            get { return (ImageBrush)GetValue(PreviewAvatarImageBrushProperty); }
            set { SetValue(PreviewAvatarImageBrushProperty, value); }
        }

        /// <summary>
        /// Registers a dependency property as backing store for the PreviewAvatarImageBrush property.
        /// </summary>
        public static readonly DependencyProperty PreviewAvatarImageBrushProperty =
            DependencyProperty.Register("PreviewAvatarImageBrush", typeof(ImageBrush), typeof(MainWindow), new PropertyMetadata(null));


        /// <summary>
        /// The preview starts from the current head picture when one is loaded. Otherwise it keeps
        /// its last brush. The confirm button stays disabled until btnChooseImg_Click picks a file.
        /// </summary>
        private void changeAvatarBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var headPicSmall = new ImageBrush();

            if (App.HeadPicutureBitmapImage != null)
            {
                headPicSmall.ImageSource = App.HeadPicutureBitmapImage;
            }
            headPicSmall.Stretch = Stretch.UniformToFill;

            if (headPicSmall.ImageSource != null)
            {
                PreviewAvatarImageBrush = headPicSmall;
            }

            changeAvatarHideBtn.IsEnabled = false;
            changeAvatarContainer.Visibility = Visibility.Visible;
            accountSettingPopup.IsOpen = false;
        }

        private void delAppointmentHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            delAppointmentContainer.Visibility = Visibility.Collapsed;
        }

        private void delAppointmentCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            delAppointmentContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The confirmation dialog is shared: DeleteOperType and the OK button's Tag record what to
        /// delete, here a meeting number, and delAppointmentOKBtn_Click reads both.
        /// </summary>
        public void ShowDelAppointmentConfirm(string meetingNumber)
        {
            DeleteOperType = DeleteOperationType.Appointment;
            this.delAppointmentContent.Text = this.FindResource("delAppointment").ToString();
            delAppointmentOKBtn.Tag = meetingNumber;
            delAppointmentContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same dialog, set up for a recording; the Tag holds the file's full name.
        /// </summary>
        public void ShowDelVideoFileConfirm(string fullName)
        {
            this.delAppointmentContent.Text = this.FindResource("delVideoFile").ToString();
            DeleteOperType = DeleteOperationType.VideoFile;
            delAppointmentOKBtn.Tag = fullName;
            delAppointmentContainer.Visibility = Visibility.Visible;
        }

        public DeleteOperationType DeleteOperType { get; set; }

        private void delAppointmentOKBtn_Click(object sender, RoutedEventArgs e)
        {
            switch (this.DeleteOperType)
            {
                case DeleteOperationType.Appointment:
                    // Any code other than SuccessStatus is reported. "206" has its own message
                    // resource, and every other failure gets the generic one.
                    var resultCode = App.ConferenceService.CancelConf(delAppointmentOKBtn.Tag.ToString());
                    if (!resultCode.Equals(SimpleResult.SuccessStatus))
                    { 
                        if (resultCode.Equals("206"))
                        {
                            this.ShowMessageBox(this.FindResource("MeetingIsLive").ToString(), ""); 
                        }
                        else
                        {
                            this.ShowMessageBox(this.FindResource("common_failed").ToString(), ""); 
                        }
                    }
                    // The dialog closes and DelAppointmentFinsihed fires whatever the result, so
                    // listeners refresh their list either way.
                    delAppointmentContainer.Visibility = Visibility.Collapsed;
                    //删除会议预约后通知外界刷新列表
                    if (DelAppointmentFinsihed != null)
                    {
                        DelAppointmentFinsihed();
                    }
                    break;

                case DeleteOperationType.VideoFile:
                    // Deletes the recording by the stored full name, closes the dialog and tells
                    // listeners to reload.
                    App.RecordService.DeleteRecord(delAppointmentOKBtn.Tag.ToString());
                    delAppointmentContainer.Visibility = Visibility.Collapsed;
                    if (DelVideoFileFinsihed != null)
                    {
                        DelVideoFileFinsihed();
                    }
                    break;
            }
        }

        /// <summary>
        /// Raised after an appointment deletion attempt so the panel showing the list can re-query
        /// it.
        /// </summary>
        public event Action DelAppointmentFinsihed;

        #endregion

        public event Action DelVideoFileFinsihed;


        /// <summary>
        /// Typing in a password box resets its border to neutral, clearing the red mark set by
        /// changePWConfirmBtn_Click. The handler works on whichever box raised it.
        /// </summary>
        private void txtOldPW_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).BorderBrush = new BrushConverter().ConvertFrom("#FFBFBFBF") as SolidColorBrush;
        }

        private void textMsgNameTxt_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is removed only while it is still the exact text; real input is
            // kept. ShowInviteBox puts the placeholders back.
            if (this.textMsgNameTxt.Text == this.FindResource("sendInviteMsg_name").ToString())
            {
                this.textMsgNameTxt.Text = "";
            }
        }

        private void textMsgPhoneNumTxt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.textMsgPhoneNumTxt.Text == this.FindResource("sendInviteMsg_phoneNO").ToString())
            {
                this.textMsgPhoneNumTxt.Text = "";
            }
        }

        /// <summary>
        /// Hovering swaps the button's image brush, passed through DataContext, and its text
        /// colour; MouseLeave restores both.
        /// </summary>
        private void btnChooseImg_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnChooseImg.DataContext = new ImageBrush()
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/ChangeAvatar_Active.png")),
                Stretch = System.Windows.Media.Stretch.UniformToFill

            };
            this.btnChooseImg.Foreground = (new BrushConverter()).ConvertFrom("#8a00d0") as Brush;
        }

        private void btnChooseImg_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnChooseImg.DataContext = new ImageBrush()
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/ChangeAvatar.png")),
                Stretch = System.Windows.Media.Stretch.UniformToFill

            };
            this.btnChooseImg.Foreground = (new BrushConverter()).ConvertFrom("#ff565656") as Brush;
        }

        private void changeAvatarHideButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.changeAvatarContainer.Visibility = Visibility.Collapsed;
        }

        private void changeAvatarCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.changeAvatarContainer.Visibility = Visibility.Collapsed;
        }

        private void btnChooseImg_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // Only .jpg and .png files are offered.
            dialog.Filter = "image|*.jpg;*.png";
            var result = dialog.ShowDialog();
            if(result == true)
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // IgnoreImageCache forces a fresh read, so choosing a file at the same path after
                // it changed shows the new content.
                bmp.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource=new Uri(dialog.FileName);
                bmp.EndInit();

                ImageBrush headPicBig= new ImageBrush();
                headPicBig.ImageSource =bmp;
                headPicBig.Stretch = Stretch.UniformToFill;

                // Only the preview changes here; upload and the main avatar wait for the confirm
                // button.
                this.PreviewAvatarImageBrush = headPicBig;
                this.NewAvatarPath = dialog.FileName;
                this.changeAvatarHideBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Null until a file is chosen in the dialog, and it keeps the last chosen path afterwards.
        /// </summary>
        private string NewAvatarPath { 
            set; 
            get; }

        private void changeAvatarHideBtn_Click(object sender, RoutedEventArgs e)
        {
            // The upload is requested with the stored path. The local avatar is updated only when
            // that path is non-empty.
            App.AccountService.UploadUserLogo(this.NewAvatarPath);

            if (!string.IsNullOrEmpty(this.NewAvatarPath))
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = new Uri(this.NewAvatarPath);
                bmp.EndInit();

                App.HeadPicutureBitmapImage = bmp;

                ImageBrush headPic = new ImageBrush();
                headPic.ImageSource = bmp;
                headPic.Stretch = Stretch.UniformToFill;
                // The text is cleared before the brush is assigned, because the avatarTextImage
                // setter paints a grey background that would otherwise cover the new picture.
                this.avatarTextImage = "";
                this.avatarImageBrush = headPic;
                this.PreviewAvatarImageBrush = headPic;

                this.changeAvatarContainer.Visibility = Visibility.Collapsed;
                this.ShowMessageBox(this.FindResource("changeAvatar_success").ToString(), "");
            }
            else
            {
                this.ShowMessageBox(this.FindResource("changeAvatar_failed").ToString(), "");
            }
        }

        /// <summary>
        /// Closes the popup and opens the change-password form.
        /// </summary>
        private void changePWBtn_ImageBtnClick()
        {
            this.accountSettingPopup.IsOpen = false;
            this.changePWContainer.Visibility = Visibility.Visible;
        }

        private void logoutBtn_ImageBtnClick()
        {

            // Logging out is refused during a meeting, with a message; otherwise the user name and
            // department are cleared and this window is closed.
            if (App.InMeetingProcess)
            {
                AppMessageBox.Show(this.TryFindResource("common_LogoutButInMeeting").ToString(), MessageBoxButton.OKCancel);
                return;
            }
            App.UserName = "";
            App.MyDepartmentId = string.Empty;
            
            this.Hide();
            this.Close();
        }

        private void exitBtn_ImageBtnClick()
        {
            // Exiting is also refused during a meeting. Otherwise the main window is minimized and
            // removed from the taskbar before the application shuts down.
            if (App.InMeetingProcess)
            {
                AppMessageBox.Show(this.TryFindResource("common_ExitButInMeeting").ToString(), MessageBoxButton.OKCancel);
                return;
            }
            this.accountSettingPopup.IsOpen = false;

            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            Application.Current.MainWindow.ShowInTaskbar = false;

            BrisaLinInitTask.ExitApplication();
        }

        public void ShowInviteBox()
        {
            // With IM support the overlay opens on the contact tab, preloaded with contacts
            // already invited to InviteVirtualMeetingId; without it, the text-message tab.
            if (App.SupportIM)
            {
                this.InvitationType = InvitationType.Contact;

                var selectedContacts = RalbeVikWebAPI.GetMeetingHaveInvitedContacts(this.InviteVirtualMeetingId);
                contactsForInvite.SetInitialSelectedContacts(selectedContacts);
                //务必在virtual meeting id设置之前重置已选择项，让控件重新加载已选remote id
                contactsForInvite.SetVirtualMeetingId(this.InviteVirtualMeetingId);
            }
            else
            {
                this.InvitationType = InvitationType.Text;
            }

            // Text inputs are reset to their placeholders with neutral borders and the phone list
            // is emptied, so each opening starts clean.
            this.textMsgNameTxt.Text = this.FindResource("sendInviteMsg_name").ToString();
            this.textMsgPhoneNumTxt.Text = this.FindResource("sendInviteMsg_phoneNO").ToString();
            this.TextMessagePhoneList.Clear();
            this.textMsgNameTxt.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xa2, 0xa2, 0xa2));
            this.textMsgPhoneNumTxt.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xa2, 0xa2, 0xa2));
            this.sendInviteMsgContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// User-triggered counterpart of AutoCheckUpdate. It always shows the dialog on the UI
        /// thread. A failed query or matching ids both fall into the no-update branch, which shows
        /// the current version.
        /// </summary>
        public void ShowAutoUpdateBox()
        {
            try
            {
                var currentVersion = App.AppService.GetAppCurrentVersion();
                var updateInfo = App.AppService.GetNewestVersionInformation();
                var win = new SydaTia.UpgradePopupWindow();
                win.Owner = this;

                if (updateInfo.Result && currentVersion != updateInfo.Data.NewVersionId)
                {
                    win.HasNewVersion = true;
                    win.NewVersion = updateInfo.Data.NewVersionId;

                    if (Properties.Settings.Default.Culture.StartsWith("zh-"))
                    {
                        win.UpdateDetails = updateInfo.Data.UpdateMessage;
                    }
                    else
                    {
                        win.UpdateDetails = updateInfo.Data.UpdateMessageEN;
                    }

                    win.DownloadUrl = updateInfo.Data.UpdateUrl;
                }
                else
                {
                    //明确没有新版本的时候，点击升级菜单的时候
                    //应该提示
                    win.HasNewVersion = false;
                    win.CurrentVersion = currentVersion;
                }
                this.DisableOperateLayer.Visibility = Visibility.Visible;
                win.ShowDialog();
            }
            finally
            {
                this.DisableOperateLayer.Visibility = Visibility.Hidden;
            }
        }


        private void updateBtn_ImageBtnClick()
        {
            this.accountSettingPopup.IsOpen = false;
            this.ShowAutoUpdateBox();
        }

        private void window_Activated(object sender, EventArgs e)
        {
            // Checked on every activation, so the prompt returns until
            // HideChangePswdPromptBtn_Click or ChangePswdLaterBtn_Click clears the flag.
            if (App.PasswordNotChanged)
            {
                this.ChangePasswordPromptLayer.Visibility = Visibility.Visible;
            }
        }

        private void txtNewNickName_LostFocus(object sender, RoutedEventArgs e)
        {
            // An editor left empty is refilled with the current nickname.
            if (string.IsNullOrEmpty(this.txtNewNickName.Text))
            {
                this.txtNewNickName.Text = tbNickName.Text;
            }
        }

        private void helpBtn_ImageBtnClick()
        {
            try
            {
                // The help page opens through the shell. Any failure is rethrown as a business
                // exception keyed "openHelpFailed".
                System.Diagnostics.Process.Start("http://help.videoconf.example/help/vc");
            }
            catch (Exception)
            {
                throw new Service.RalbeVikSerivceBizException("openHelpFailed"); 
            }
        }

        private void profileSubMenu_MenuItemIndexChanged(int arg1, string arg2, string arg3)
        {
        }

        private void textMsgPhoneNumTxt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text containing a non-digit is marked handled and never reaches the box: "5"
            // is accepted, while "+" or "a" is dropped.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The close button only minimizes and hides the taskbar entry; window_StateChanged
            // brings the entry back when the window is restored.
            WindowState = WindowState.Minimized;
            this.ShowInTaskbar = false;
        }

        public void ForceRefresh()
        {
            // Re-runs the menu set-up; the first tab's panel reloads only if it was not already
            // selected.
            this.InitMenu();
            if (App.AccountType == AccountType.Exclusive)
            {
                var menu = App.PrivateMeetingRoom;
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            BizDebugger.Instance.Debug("Start MainWindow.window_Loaded");
            
            InitMenu();

            BizDebugger.Instance.Debug("Finished MainWindow.window_Loaded.InitMenu");

            if (App.AccountType == AccountType.Exclusive)
            {
                var menu = App.PrivateMeetingRoom;
            }
            BizDebugger.Instance.Debug("Finished MainWindow.window_Loaded.PrivateMeetingRoom");

            var adLoginSite = Properties.Settings.Default.ActiveDirectoryLoginSite;

            // A non-blank Active Directory login site hides the change-password button; an empty
            // or whitespace-only setting shows it.
            if( !string.IsNullOrEmpty(adLoginSite)&&!string.IsNullOrWhiteSpace(adLoginSite))
            {
                this.changePWBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.changePWBtn.Visibility = Visibility.Visible;
            }
        }

        private void window_StateChanged(object sender, EventArgs e)
        {
            // Pairs with closeBtn_Click and the protocol start-up path, which turn off
            // ShowInTaskbar. Returning to Normal restores the entry.
            if (this.WindowState == WindowState.Normal && !this.ShowInTaskbar)
            {
                this.ShowInTaskbar = true;
            }
        }

        private void btnSendChineseEmail_Click(object sender, RoutedEventArgs e)
        {
            // The language code goes unchanged to EmailInfo: "zh", "en" or "enzh". Only "enzh"
            // takes the .ics fallback below.
            this.InviteByEmail("zh");
        }

        private void btnSendEnglishEmail_Click(object sender, RoutedEventArgs e)
        {
            this.InviteByEmail("en");
        }

        private void btnSendChineseEnglishEmail_Click(object sender, RoutedEventArgs e)
        {
            this.InviteByEmail("enzh");
        }

        private void InviteByEmail(string language)
        {
            // Number and language are joined with ";" as task state. For example, "123456;enzh" is
            // split back into the meeting number and "enzh" on the worker.
            var param = this.InviteMeetingNumber + ";" + language;
            Action<object> inviteByOutlookAction = (actionParam) =>
                {
                    var pars = (actionParam as string).Split(';');
                    var meetingNumber = pars[0];
                    var lang = pars[1];
                    string address;
                    // Fetches the email body and, through the out parameter, the location text
                    // used by the Outlook and .ics paths.
                    var emailInfo = App.ConferenceService.EmailInfo(meetingNumber, lang,out address,false);
                    var isOutlook = DefaultAppUtility.IsOutlookTheDefaultEmailClient();
                    bool result = false;
                    // Outlook is tried only when it is the default mail client. Its failure, or
                    // any other client, falls through to the branches below.
                    if (isOutlook)
                    {
                        result = this.StartOutlookMeeting(this.InviteMeetingName,
                            emailInfo,address,
                            this.InviteMeetingStartTime,
                            this.InviteMeetingStartTime.AddMinutes(this.InviteMeetingDuration));
                    }
                    
                    if (!result)
                    {
                        if (lang == "enzh")
                        {
                            try
                            {
                                var recurrence=new Ical.Net.DataTypes.RecurrencePattern(Ical.Net.FrequencyType.Daily,1);
                                recurrence.Count = 5;
                                
                                // The event runs from InviteMeetingStartTime to that time plus
                                // InviteMeetingDuration minutes, with the email text as
                                // description.
                                var iCal = new Ical.Net.Event()
                                {
                                    Start = new Ical.Net.DataTypes.CalDateTime(InviteMeetingStartTime), //intialized with culture information
                                    End = new Ical.Net.DataTypes.CalDateTime(InviteMeetingStartTime.AddMinutes(InviteMeetingDuration)),
                                    Summary = InviteMeetingName,
                                    Location = address,
                                    Description = emailInfo,
                                    Class = "PUBLIC"
                                };
                                var calendar = new Ical.Net.Calendar()
                                {
                                    Method = "PUBLISH",
                                    ProductId = ""
                                };
                                calendar.Events.Add(iCal);

                                // Files go to an iCalendarFiles folder under the application path,
                                // created on first use.
                                var path = Path.Combine(BrisaLinInitTask.AppPath,"iCalendarFiles");
                                if( !Directory.Exists(path))
                                {
                                    Directory.CreateDirectory(path);
                                }

                                // The file is named after the meeting, e.g.
                                // "...\iCalendarFiles\123456.ics", and any earlier file with that
                                // name is deleted first.
                                path = path + "\\" + InviteMeetingNumber.ToString()+".ics";
                                if( File.Exists(path))
                                {
                                    File.Delete(path);
                                }

                                FileStream fs = new FileStream(path, FileMode.Create);
                                // The finally block closes the stream even if serialization
                                // throws; the outer catch then logs the error.
                                try
                                {
                                    var calendarSerializer = new Ical.Net.Serialization.iCalendar.Serializers.CalendarSerializer();
                                    calendarSerializer.Serialize(calendar, fs, Encoding.UTF8);
                                }
                                finally
                                {
                                    fs.Close();
                                }


                                // Starting the .ics path opens it with whatever application the
                                // shell associates with that file type.
                                System.Diagnostics.Process.Start(path);
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetCurrentClassLogger().Error(string.Format("Failed to create .ics file or open it: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            string strMsgTitle = "";
                            try
                            {
                                // Subject and body are percent-encoded so spaces, "&" and "?"
                                // cannot break the mailto query. "Team Sync & Plan" becomes
                                // "Team%20Sync%20%26%20Plan". The recipient is left empty.
                                strMsgTitle = Uri.EscapeDataString(this.InviteMeetingName);

                                string strMsgBody = Uri.EscapeDataString(emailInfo);
                                System.Diagnostics.Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", string.Empty, strMsgTitle, strMsgBody));
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetCurrentClassLogger().Error(
                                    string.Format("Cannot start the default email APP:{0}",ex.Message));
                            }
                        }
                    }
                };
            // All of the work above, Outlook automation and file writing included, runs on the
            // thread pool, off the UI thread.
            System.Threading.Tasks.Task.Factory.StartNew(inviteByOutlookAction, param);
            
        }

        private void copyMsgContent_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void copyMsgContent_MouseLeave(object sender, MouseEventArgs e)
        {
           
        }

        private void copyMsgLink_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering selects the whole join link and focuses it so it can be copied straight
            // away.
            this.copyMsgLink.SelectAll();
            this.copyMsgLink.Focus();
        }

        private void copyMsgLink_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void avatar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering opens the popup only if it is closed; accountSettingPopup_MouseLeave closes
            // it again.
            if (this.accountSettingPopup.IsOpen)
            {
                return;
            }
            this.accountSettingPopup.IsOpen = true;
        }

        private void avatar_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void avatar_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void accountSettingPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            this.accountSettingPopup.IsOpen = false;
        }

        public void SetTitleBarDisplay(string title)
        {
            titleText.Text = title;
        }

        public void ShowDisableOperateLayer(bool bShow)
        {
            // Shows or hides the overlay that blocks input to the window while a modal step is
            // running.
            if (bShow)
                DisableOperateLayer.Visibility = Visibility.Visible;
            else
                DisableOperateLayer.Visibility = Visibility.Hidden;
        }

        private void SiteOfAccount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.accountSettingPopup.IsOpen = false;

            string url = "https://" + App.SiteURL +
                         "/appapi/loginPro?"; //loginPro to simulate the post request from VC of sesion1

            string parms = "loginName=" + System.Uri.EscapeDataString(System.Uri.EscapeDataString(App.UserName));
            // Token and timestamp are generated from the stored user name and password and added
            // to the query.
            var tokenModel = new BaseTokenDataModel(App.UserName, App.Password);
            parms = parms + "&token=" + tokenModel.Token;
            parms = parms + "&timeStamp=" + tokenModel.TimeStamp;

            // siteSign is the part of SiteURL before the first dot, e.g. "site1.example.com" gives
            // "site1". SiteURL must contain a dot.
            string siteSign = App.SiteURL.Substring(0, App.SiteURL.IndexOf('.'));
            parms = parms + "&siteSign=" + siteSign;
            url = url + parms;

            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception)
            {
                this.ShowMessageBox(this.FindResource("common_failed").ToString(), "");
            }
        }

        private void CustomerServiceBtn_Click(object sender, RoutedEventArgs e)
        {
            // A single chat window is created on first use and kept in App, so later clicks bring
            // back the same instance.
            if (App.ServiceChatWindow == null)
            {
                App.ServiceChatWindow = new CustomerServiceChatWindow();
            }
            App.ServiceChatWindow.Show();
            App.ServiceChatWindow.Activate();
        }

        private void DisinviteRoomsProBtn_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                // The cancel button's Tag carries its RoomsProItem. On success the list reloads,
                // which also rebuilds the comparison snapshot.
                var item = (e.OriginalSource as Button).Tag as RoomsProItem;
                if (item != null)
                {
                    var selectedSerialNos = new List<string>();
                    selectedSerialNos.Add(item.SerialNo);
                    if (App.ConferenceService.CancelRoomsProInvitation(this.InviteMeetingNumber, selectedSerialNos))
                    {
                        this.ShowMessageBox(this.FindResource("sendInviteMsg_DisinviteRoomsProSuccessfully").ToString(), ""); 
                        this.RefreshRoomsProList();
                    }
                    else
                    {
                        this.ShowMessageBox(this.FindResource("sendInviteMsg_FailedToDisinviteRoomsPro").ToString(), ""); 
                    }
                }
            }
        }

        #region 修改密码提醒相关
        private void HideChangePswdPromptBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePasswordPromptLayer.Visibility = Visibility.Hidden;
            // Clears the flag so window_Activated stops showing the prompt.
            App.PasswordNotChanged = false;
        }

        private void ChangePswdNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Goes straight to the change-password form. The reminder flag is left set.
            this.ChangePasswordPromptLayer.Visibility = Visibility.Hidden;
            //跳到修改密码界面
            this.changePWContainer.Visibility = Visibility.Visible;

        }

        private void ChangePswdLaterBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePasswordPromptLayer.Visibility = Visibility.Hidden;
            // Same effect as hiding: the reminder stops for this session.
            App.PasswordNotChanged = false;
        }
        #endregion

        public void ShowKickoutMessageBox()
        {
            // Shown when the IM session reports this login as kicked out.
            this.IMKickoutPrompt.Visibility = Visibility.Visible;
        }

        private void BackToLoginWindowBtn_Click(object sender, RoutedEventArgs e)
        {

            // Hides both the prompt and the window; the window is not closed.
            this.IMKickoutPrompt.Visibility = Visibility.Hidden;
            this.Hide();
        }
    }
}
