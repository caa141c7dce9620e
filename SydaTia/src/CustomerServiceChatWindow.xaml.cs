using System;
using System.ComponentModel;
using System.Windows;
using SydaTia.Service;

namespace SydaTia
{
    /// <summary>
    /// The support chat page at Config.SupportUrl. Closing only hides it, so the chat goes on when
    /// it is shown again.
    /// </summary>
    public partial class CustomerServiceChatWindow : Window
    {
        public CustomerServiceChatWindow()
        {
            InitializeComponent();
            chatBrowser.Navigate(new Uri(Config.SupportUrl));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
    }
}
