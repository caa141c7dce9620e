namespace SydaTia.Service
{
    /// <summary>
    /// Thrown from the UI with a message that is already localized.
    /// </summary>
    public class RalbeVikUIBizException : RalbeVikException
    {
        public RalbeVikUIBizException(string message) : base(message)
        {
        }
    }
}
