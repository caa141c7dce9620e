namespace SydaTia.Controls
{
    /// <summary>
    /// A tab of the main window; Init loads it each time it is shown.
    /// </summary>
    public interface IControlBase
    {
        void Init();
    }
}
