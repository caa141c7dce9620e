/*
 * Prompt shown after a meeting is scheduled. It holds the meeting topic, ID, time and capacity as
 * dependency properties and records which button closed it in the public operation field. That
 * field stays Unkown if the window is closed any other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SydaTia
{
    /// <summary>
    /// ScheduleSuccessPromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScheduleSuccessPromptWindow : Window
    {
        /// <summary>
        /// Unset values default to empty strings and 0. MeetingTime has no metadata, so it defaults
        /// to default(DateTime).
        /// </summary>
        public static readonly DependencyProperty MeetingTopicProperty = DependencyProperty.Register("MeetingTopic", typeof(string), typeof(ScheduleSuccessPromptWindow),new PropertyMetadata(""));
        public static readonly DependencyProperty MeetingIDProperty = DependencyProperty.Register("MeetingID", typeof(string), typeof(ScheduleSuccessPromptWindow),new PropertyMetadata(""));
        public static readonly DependencyProperty MeetingTimeProperty = DependencyProperty.Register("MeetingTime", typeof(DateTime), typeof(ScheduleSuccessPromptWindow));
        public static readonly DependencyProperty MeetingCapacityProperty = DependencyProperty.Register("MeetingCapacity", typeof(int), typeof(ScheduleSuccessPromptWindow),new PropertyMetadata(0));

        public ScheduleSuccessPromptWindowOperation operation = ScheduleSuccessPromptWindowOperation.Unkown;
        public string MeetingTopic { get { return (string)GetValue(MeetingTopicProperty); } set { SetValue(MeetingTopicProperty, value); } }
        public string MeetingID { get { return (string)GetValue(MeetingIDProperty); } set { SetValue(MeetingIDProperty, value); } }
        public DateTime MeetingTime { get { return (DateTime)GetValue(MeetingTimeProperty); } set { SetValue(MeetingTimeProperty, value); } }
        public int MeetingCapacity { get { return (int)GetValue(MeetingCapacityProperty); } set { SetValue(MeetingCapacityProperty, value); } }


        public ScheduleSuccessPromptWindow()
        {
            InitializeComponent();
        }

        private void InviteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Order matters here: ConfirmBtn_Click closes the window and sets Confirm, and the
            // Invite assignment after it overwrites that value. Swapping the two lines would leave
            // Confirm.
            ConfirmBtn_Click(null, null);

            operation = ScheduleSuccessPromptWindowOperation.Invite;
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // Owner is read into a local before Close, and Activate brings it back to the
            // foreground once this window is gone.
            var owner = this.Owner;
            this.Close();

            if (owner != null)
            {
                owner.Activate();
            }

            // Close raises Closing and Closed before this line runs, so handlers of those events
            // still see the earlier operation value.
            operation = ScheduleSuccessPromptWindowOperation.Confirm;
        }
    }
}
