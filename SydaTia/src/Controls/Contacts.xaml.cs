/*
 * Lists the account's contacts, each with a check box, and calls the picked ones through
 * MeetingCallBusiness, showing each call's status beside the contact. In Call mode the target is
 * App.CurrentMeetingNumber. In InviteToJoin mode it is the main window's InviteMeetingNumber, only
 * contacts not already invited are called, and the picked set is then saved under the virtual
 * meeting id. SetInitialSelectedContacts has to come before Init or SetVirtualMeetingId, which are
 * what apply it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SydaTia.Models.Response;
using SydaTia.ViewModels;

namespace SydaTia.Controls
{
    /// <summary>
    /// The account's contacts, to pick and call into a meeting over IM: in Call mode the meeting in
    /// progress, in InviteToJoin mode the meeting of the main window's invitation, whose invited
    /// contacts come picked already and are recorded after.
    /// </summary>
    public partial class Contacts : UserControl, IControlBase
    {
        public enum ContactCallBtnOperateMode
        {
            Call,
            InviteToJoin
        }

        public static readonly DependencyProperty SingleCallButtonVisibilityProperty =
            DependencyProperty.Register("SingleCallButtonVisibility", typeof(Visibility), typeof(Contacts), new PropertyMetadata(Visibility.Visible));

        private ContactCallBtnOperateMode operateMode = ContactCallBtnOperateMode.Call;
        /// <summary>
        /// IM accounts counted as already invited, matched against each contact's ImAccount.
        /// </summary>
        private HashSet<string> invitedAccounts = new HashSet<string>();
        private List<ContactItem> items = new List<ContactItem>();
        private uint virtualMeetingId;

        public Contacts()
        {
            InitializeComponent();
            // Each status change is shown through the dispatcher, on the UI thread.
            MeetingCallBusiness.CallStatusChanged += call => Dispatcher.BeginInvoke(new Action(() => ShowCallStatus(call)));
        }

        /// <summary>
        /// How many contacts may be picked at most; 0 for no limit.
        /// </summary>
        public uint SelectLimit { get; set; }

        public Visibility SingleCallButtonVisibility
        {
            get { return (Visibility)GetValue(SingleCallButtonVisibilityProperty); }
            set { SetValue(SingleCallButtonVisibilityProperty, value); }
        }

        public void Init()
        {
            // Rebuilding the list drops any picks made since the last load, then picks the invited
            // accounts again.
            items = RalbeVikWebAPI.GetContacts().Select(contact => new ContactItem { Contact = contact }).ToList();
            ApplyInvitedAccounts();
            contactListBox.ItemsSource = items;
        }

        /// <summary>
        /// Hides the call button of each contact, leaving only the button for those picked.
        /// </summary>
        public void DisableSingleCallMode()
        {
            SingleCallButtonVisibility = Visibility.Collapsed;
        }

        public void SetCustomizeText(string text)
        {
            callBtn.Content = text;
        }

        public void SetCallBtnOperateMode(ContactCallBtnOperateMode mode)
        {
            operateMode = mode;
        }

        /// <summary>
        /// The IM accounts already invited to the meeting; SetVirtualMeetingId shows them picked.
        /// </summary>
        public void SetInitialSelectedContacts(List<string> imAccounts)
        {
            invitedAccounts = new HashSet<string>(imAccounts ?? new List<string>());
        }

        public void SetVirtualMeetingId(uint id)
        {
            virtualMeetingId = id;
            ApplyInvitedAccounts();
        }

        private void ApplyInvitedAccounts()
        {
            foreach (ContactItem item in items)
            {
                item.Selected = invitedAccounts.Contains(item.Contact.ImAccount);
            }
        }

        private void contactCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as CheckBox).DataContext as ContactItem;
            // The check box has already changed the item, so the count includes it: with
            // SelectLimit 3 and three already picked, a fourth pick is undone.
            if (item.Selected && SelectLimit > 0 && items.Count(i => i.Selected) > SelectLimit)
            {
                item.Selected = false;
            }
        }

        private void singleCallBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button).Tag as ContactItem;
            CallIntoCurrentMeeting(new[] { item.Contact });
        }

        private void callBtn_Click(object sender, RoutedEventArgs e)
        {
            if (operateMode == ContactCallBtnOperateMode.Call)
            {
                CallIntoCurrentMeeting(items.Where(item => item.Selected).Select(item => item.Contact));
                return;
            }

            var mainWindow = Window.GetWindow(this) as MainWindow;
            // Contacts invited before are left out of the call.
            List<ContactModel> newlyPicked = items.Where(item => item.Selected && !invitedAccounts.Contains(item.Contact.ImAccount))
                .Select(item => item.Contact).ToList();
            // Nothing is called or saved when there is no main window or no new pick.
            if (mainWindow == null || newlyPicked.Count == 0)
            {
                return;
            }
            Call(newlyPicked, mainWindow.InviteMeetingNumber);
            // The invited set becomes every contact now picked, so an invited contact unticked
            // here is dropped from it before it is saved.
            invitedAccounts = new HashSet<string>(items.Where(item => item.Selected).Select(item => item.Contact.ImAccount));
            RalbeVikWebAPI.SaveMeetingInvitedContacts(virtualMeetingId, invitedAccounts.ToList());
        }

        private void CallIntoCurrentMeeting(IEnumerable<ContactModel> contacts)
        {
            string meetingNumber = App.CurrentMeetingNumber;
            // Calling needs a meeting in progress; without one, the main window, if there is one,
            // shows a message.
            if (string.IsNullOrEmpty(meetingNumber))
            {
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.ShowMessageBox(FindResource("Contacts_NoMeeting").ToString(), "");
                }
                return;
            }
            Call(contacts.ToList(), meetingNumber);
        }

        private static void Call(List<ContactModel> contacts, string meetingNumber)
        {
            if (contacts.Count == 0)
            {
                return;
            }
            // The meeting's host key is sent with the call, or an empty string when the meeting is
            // not found.
            ConfigDataModel meeting = App.ConferenceService.GetConfBymeetingNumber(meetingNumber);
            MeetingCallBusiness.CallContacts(contacts, meetingNumber, meeting == null ? "" : meeting.HostKey);
        }

        private void ShowCallStatus(CallItem call)
        {
            // Each status value has its own string, under Contacts_Status followed by the value.
            foreach (ContactItem item in items.Where(item => item.Contact.ImAccount == call.ImAccid))
            {
                item.StatusText = FindResource("Contacts_Status" + call.Status).ToString();
            }
        }
    }
}
