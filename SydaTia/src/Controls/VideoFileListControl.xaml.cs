/*
 * Lists the .mp4 files under the recording folder and its subfolders, newest first by last write
 * time, as VideoInfoItemControl rows. Init rebuilds the whole list each time. It runs again when a
 * recording is converted, or when the MainWindow in Tag reports a deleted file.
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using SydaTia.ServiceLogic;

namespace SydaTia.Controls
{
    /// <summary>
    /// The recordings in the fixed recording folder, latest first; reloaded when one is deleted or
    /// converted.
    /// </summary>
    public partial class VideoFileListControl : UserControl, IControlBase
    {
        private MainWindow attachedMainWindow;

        public VideoFileListControl()
        {
            InitializeComponent();
            App.RecordingFileConverted += file => Init();
        }

        public void Init()
        {
            MainWindow mainWindow = Tag as MainWindow;
            if (mainWindow == null)
            {
                return;
            }
            // The handler is subscribed once per window, so calling Init repeatedly does not add
            // it again.
            if (attachedMainWindow != mainWindow)
            {
                attachedMainWindow = mainWindow;
                mainWindow.DelVideoFileFinsihed += Init;
            }

            // The list is cleared before the folder check, so a missing folder leaves the list
            // empty.
            videoFileList.Children.Clear();
            var folder = new DirectoryInfo(RecordService.RecordFolder);
            if (!folder.Exists)
            {
                return;
            }
            foreach (FileInfo file in folder.GetFiles("*.mp4", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime))
            {
                videoFileList.Children.Add(new VideoInfoItemControl
                {
                    FileName = file.Name,
                    FullName = file.FullName,
                    TimeDescription = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm"),
                    MainWindow = mainWindow
                });
            }
        }
    }
}
