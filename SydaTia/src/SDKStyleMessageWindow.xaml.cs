/*
 * Message window whose confirm button can count down and then close the window by itself. Setting
 * SecondsToClose to a positive number starts a one-second DispatcherTimer. Window_Loaded writes
 * the starting count on the button, and each tick lowers it until the window closes at zero.
 */
using System;
using System.Windows;

namespace SydaTia
{
    /// <summary>
    /// SDKStyleMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SDKStyleMessageWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer dispatcherTimer = null;
        private int secondsToClose;        
        public SDKStyleMessageWindow()
        {
            InitializeComponent();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            this.dispatcherTimer?.Stop();
            this.Close();
        }
        public string Message
        {
            set
            {
                this.MessageContentTextBlock.Text = value;
            }
        }

        public int SecondsToClose
        {
            get
            {
                return secondsToClose;
            }
            set
            {
                secondsToClose = value;

                if (secondsToClose > 0)
                {
                    // Stopping any earlier timer before replacing it keeps a second assignment
                    // from leaving two timers counting down the same field.
                    this.dispatcherTimer?.Stop();
                    this.dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                    this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                    this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                    this.dispatcherTimer.Start();
                }
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // With SecondsToClose = 3, the button reads (3) after load, then (2), (1) and (0) on
            // the ticks, and the third tick closes the window.
            this.secondsToClose--;

            string buttonText = Application.Current.FindResource("SDKStyleMessageWindow_ConfirmButtonText").ToString() + string.Format(" ({0})",this.secondsToClose);

            this.ConfirmButton.Content = buttonText;

            if ( this.secondsToClose <= 0)
            {
                this.Close();
                this.dispatcherTimer.Stop();
            }            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first tick comes only after one second, so the starting count is written here. A
            // zero or negative value leaves the button content as it is.
            if ( this.secondsToClose > 0)
            {
                string buttonText = Application.Current.FindResource("SDKStyleMessageWindow_ConfirmButtonText").ToString() + string.Format(" ({0})", this.secondsToClose);

                this.ConfirmButton.Content = buttonText;
            }
        }
    }
}
