namespace SydaTia.Models
{
    /// <summary>
    /// A source of the running program's version, as Config reads it from appSettings.
    /// </summary>
    public interface IVersionConfig
    {
        string Version { get; }
    }
}
