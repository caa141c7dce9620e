/*
 * Shows a recording conversion percentage on a bar and a text label, and hides the window instead
 * of closing it when the user dismisses it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SydaTia {
    /// <summary>
    /// RecordingFileConvertProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RecordingFileConvertProgressWindow : Window {
        public RecordingFileConvertProgressWindow () {
            InitializeComponent ();
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive so it can be shown and updated again.
        /// </summary>
        private void Window_Closing ( object sender, CancelEventArgs e ) {
            this.Hide ();
            e.Cancel = true;
        }
        
        /// <summary>
        /// Clamps to 0..100 first: 150 shows a full bar and "100%", and -5 shows "0%".
        /// </summary>
        public void SetConvertProgress ( int progress ) {
            if ( progress < 0 ) {
                progress = 0;
            }
            else if ( progress > 100 ) {
                progress = 100;
            }

            ConvertProgressBar.Value = progress;
            ConvertProgressText.Text = string.Format ("{0}%", progress);                
        }
    }
}
