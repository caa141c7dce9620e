// Stand-in for the Outlook interop types: Outlook is a host program, not rebuilt here. Only the
// members MainWindow calls, as plain interfaces; without Outlook, Type.GetTypeFromProgID answers
// null and the program takes its other paths.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olAppointmentItem
    }

    public enum OlMeetingStatus
    {
        olMeeting
    }

    public interface Application
    {
        object CreateItem(OlItemType itemType);
    }

    public interface Inspector
    {
        void Activate();
    }

    public interface AppointmentItem
    {
        string Subject { get; set; }

        string Location { get; set; }

        string Body { get; set; }

        OlMeetingStatus MeetingStatus { get; set; }

        DateTime Start { get; set; }

        DateTime End { get; set; }

        Inspector GetInspector { get; }
    }
}
