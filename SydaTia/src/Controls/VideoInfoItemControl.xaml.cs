/*
 * Shows one recorded video file as a list item and handles the user's actions on it. Hovering sets
 * IsActive, which together with AvatarName feeds a multi-binding whose converter produces the
 * avatar border's background. A right-click opens a popup menu whose items act by their Tag:
 * App.RecordService opens the folder or plays the audio, and the owning MainWindow asks before
 * deleting. A double-click plays the video. FullName is the path handed to those calls, and
 * MainWindow must be assigned before any menu or double-click action runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SydaTia.Controls
{
    /// <summary>
    /// VideoInfoItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoInfoItemControl : UserControl
    {
        /// <summary>
        /// The text properties default to an empty string rather than null, so bindings to them
        /// show nothing until a value is set.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof(string), typeof(VideoInfoItemControl), new PropertyMetadata(""));

        public static readonly DependencyProperty FullNameProperty =
            DependencyProperty.Register("FullName", typeof(string), typeof(VideoInfoItemControl), new PropertyMetadata(""));

        public static readonly DependencyProperty TimeDescriptionProperty =
            DependencyProperty.Register("TimeDescription", typeof(string), typeof(VideoInfoItemControl), new PropertyMetadata(""));

        public static readonly DependencyProperty AvatarNameProperty =
            DependencyProperty.Register("AvatarName", typeof(string), typeof(VideoInfoItemControl), new PropertyMetadata(""));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(VideoInfoItemControl), new PropertyMetadata(false));



        public VideoInfoItemControl()
        {
            BizDebugger.Instance.Debug("Start init VideoInfoItemControl");
            InitializeComponent();

            // Set after InitializeComponent so the named avatar element exists; this is the name
            // the converter receives unless a caller replaces it.
            AvatarName = "VideoFileIcon";

            // With Source set to this control, the converter reruns whenever AvatarName or
            // IsActive changes; for example, hovering flips IsActive to true and the converter is
            // called again with the same name and true.
            var multiBinding = new MultiBinding();
            var avatarNameBinding = new Binding("AvatarName") { Source = this };
            var isActiveBinding = new Binding("IsActive") { Source = this };
            multiBinding.Bindings.Add(avatarNameBinding);
            multiBinding.Bindings.Add(isActiveBinding);
            multiBinding.Converter = new Converters.MenuItemAvatarConverter();
            avatar.SetBinding(Border.BackgroundProperty, multiBinding);
        }

        public string FileName
        {
            get
            {
                return (string)GetValue(FileNameProperty);
            }
            set
            {
                SetValue(FileNameProperty, value);
            }
        }

        public string FullName
        {
            get
            {
                return (string)GetValue(FullNameProperty);
            }
            set
            {
                SetValue(FullNameProperty, value);
            }
        }

        public string TimeDescription
        {
            get
            {
                return (string)GetValue(TimeDescriptionProperty);
            }
            set
            {
                SetValue(TimeDescriptionProperty, value);
            }
        }

        public string AvatarName
        {
            get
            {
                return (string)GetValue(AvatarNameProperty);
            }
            set
            {
                SetValue(AvatarNameProperty, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }
            set
            {
                SetValue(IsActiveProperty, value);
            }
        }

        /// <summary>
        /// Hover state drives IsActive, which the multi-binding turns into a new avatar background.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            IsActive = true;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            IsActive = false;
        }

        private void Border_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            contextMenuPopup.IsOpen = true;
        }

        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// The loading box is shown before the action and hidden after the switch completes; a tag
        /// that matches no case does nothing between the two.
        /// </summary>
        private void ContextMenuItemControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.ShowLoadingBox();

            // The clicked menu item's Tag names the action to run.
            string tag = (sender as System.Windows.Controls.Control).Tag.ToString();
            if (tag != null)
            {
                switch (tag)
                {
                    case "openDir":
                        // Any exception from opening the folder is caught; the popup closes and a
                        // localized failure message is shown instead.
                        try
                        {
                            App.RecordService.OpenFolder(FullName);
                        }
                        catch
                        {
                            contextMenuPopup.IsOpen = false;
                            MainWindow.ShowMessageBox(FindResource("FailedOpenFolder").ToString(), "");
                        }
                        break;
                    case "soundOnly":
                        
                        // A false result from PlayVoice closes the popup and shows the
                        // file-not-found message.
                        if (!App.RecordService.PlayVoice(FullName))
                        {
                            contextMenuPopup.IsOpen = false;
                            MainWindow.ShowMessageBox(FindResource("videoList_fileNotFound").ToString(), "");
                        }
                        break;

                    case "del":
                        // The popup closes before the confirmation opens; deleting the file is
                        // left to MainWindow.
                        contextMenuPopup.IsOpen = false;
                        MainWindow.ShowDelVideoFileConfirm(FullName);
                        break;
                }
            }

            MainWindow.HideLoadingBox();
        }

        private void userControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // PlayVideo's result is taken as whether the file exists; on false the same
            // file-not-found message is shown.
            bool isFileExist = App.RecordService.PlayVideo(FullName);
            if (!isFileExist)
            {
                MainWindow.ShowMessageBox(FindResource("videoList_fileNotFound").ToString(), "");
            }
        }
    }
}
