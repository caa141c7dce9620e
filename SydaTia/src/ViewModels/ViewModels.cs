/*
 * Holds the enums and data classes of the view layer. ContactItem raises PropertyChanged from its
 * Selected and StatusText setters, so a bound contact list updates when a contact is picked or its
 * call state changes. The other classes are plain property bags with no change notification.
 * Duration on both appointment classes is computed from the start and end times on every read.
 */
using System;
using System.ComponentModel;
using System.Windows;
using SydaTia.Models.Response;

namespace SydaTia.ViewModels
{
    /// <summary>
    /// How the account books meetings: rooms shared by the site, its own room, or a number of
    /// concurrent parties.
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// By position Shared is 0, Exclusive 1 and Concurrent 2; LoginService casts the login
        /// reply's integer to this type, so inserting or reordering members changes how every
        /// account is read.
        /// </summary>
        Shared,
        Exclusive,
        Concurrent
    }

    /// <summary>
    /// The same values as Models.Response.ConfStatus.
    /// </summary>
    public enum ConfStatus
    {
        /// <summary>
        /// The explicit values make a cast between this enum and Models.Response.ConfStatus keep
        /// its meaning; a change here must be made there too.
        /// </summary>
        Success = 0,
        Progressing = 1,
        Ended = 2
    }

    public enum AppointmentTypeEnum
    {
        Selection
    }

    public enum InvitationType
    {
        Contact,
        Text,
        Mail,
        Copy,
        InviteRoomsPro
    }

    public enum DeleteOperationType
    {
        Appointment,
        VideoFile
    }

    public class MeetingRoom
    {
        public string MeetingNumber { get; set; }

        public string Name { get; set; }

        public int Capacity { get; set; }
    }

    public class ZSConfModel
    {
        public string MeetingNumber { get; set; }

        public string HostKey { get; set; }

        public bool OptionJbh { get; set; }

        public bool OptionVideoHost { get; set; }

        public bool OptionVideoParticipants { get; set; }
    }

    public class Appointment
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan Duration
        {
            // Computed on each read and never stored: 09:00 to 10:30 gives 1:30, and an EndTime
            // before StartTime gives a negative span.
            get { return EndTime - StartTime; }
        }

        public int SpanStartAhead { get; set; }

        public string MeetingNumber { get; set; }

        public bool IsCycleMeeting { get; set; }

        public string ConfName { get; set; }

        public string HostName { get; set; }

        public string TToken { get; set; }

        public string TUserID { get; set; }

        public bool IsOwn { get; set; }

        public uint VirtualConfId { get; set; }

        public string Password { get; set; }

        public uint MeetingCapacity { get; set; }
    }

    /// <summary>
    /// The scheduling form's meeting; the options are the cloud's codes (see ZSConfDataModel).
    /// </summary>
    public class AppointmentDetails
    {
        public AppointmentTypeEnum AppointmentType { get; set; }

        public string ConfName { get; set; }

        public string HostKey { get; set; }

        public string MeetingNumber { get; set; }

        /// <summary>
        /// Unlike ZSConfModel's bool options of the same names, these three keep the cloud's
        /// integer codes.
        /// </summary>
        public int OptionJbh { get; set; }

        public int OptionVideoHost { get; set; }

        public int OptionVideoParticipants { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan Duration
        {
            // Same computation as Appointment.Duration, so setting EndTime is the only way to
            // change it.
            get { return EndTime - StartTime; }
        }

        public ConfStatus ConfStatus { get; set; }

        public bool IsCycle { get; set; }

        public int SpanStartAhead { get; set; }

        public int ConfNumParties { get; set; }

        public bool LiveStreamingFeature { get; set; }
    }

    public class TextMsgInfo
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string PhoneNum { get; set; }
    }

    public class RoomsProItem
    {
        public bool Selected { get; set; }

        public bool CheckBoxEnabled { get; set; }

        public Visibility CancelButtonVisibility { get; set; }

        public string Name { get; set; }

        public string SerialNo { get; set; }
    }

    /// <summary>
    /// A contact in the contact list: picked or not, and the state of the last call to it.
    /// </summary>
    public class ContactItem : INotifyPropertyChanged
    {
        private bool selected;
        private string statusText;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Replacing Contact raises no notification; only Selected and StatusText do.
        /// </summary>
        public ContactModel Contact { get; set; }

        public bool Selected
        {
            get { return selected; }
            // Raises PropertyChanged even when the value is unchanged, so every assignment
            // refreshes the binding.
            set { selected = value; OnPropertyChanged("Selected"); }
        }

        public string StatusText
        {
            get { return statusText; }
            set { statusText = value; OnPropertyChanged("StatusText"); }
        }

        private void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
