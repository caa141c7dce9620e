namespace SydaTia
{
    /// <summary>
    /// The build's details, read from version.json beside the program.
    /// </summary>
    public class DetailVersionInfo
    {
        public string BuildTime { get; set; }
        public string bSDK { get; set; }
        public string zSDK { get; set; }
        public string Branch { get; set; }
        public string Commit { get; set; }
    }
}
