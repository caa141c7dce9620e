namespace SydaTia
{
    /// <summary>
    /// The button the user left the schedule result window with.
    /// </summary>
    public enum ScheduleSuccessPromptWindowOperation
    {
        Unkown,
        Invite,
        Confirm
    }
}
