namespace DominationLicenseUpdater.Infrastructure
{
    /// <summary>
    /// A video server as it describes itself; the sticker names the licence request file.
    /// </summary>
    public class ServerDescription
    {
        public string Name { get; set; }
        public int ChannelCount { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public string Sticker { get; set; }
    }
}
