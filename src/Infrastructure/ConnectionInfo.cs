namespace DominationLicenseUpdater.Infrastructure
{
    /// <summary>
    /// Where a video server listens and the password it asks for.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(string host, int port, string password)
        {
            Host = host;
            Port = port;
            Password = password;
        }

        public string Host { get; }
        public int Port { get; }
        public string Password { get; }

        /// <summary>
        /// Reads an address of the form host:port; null when it is malformed.
        /// </summary>
        public static ConnectionInfo Parse(string address, string password)
        {
            var separator = address?.LastIndexOf(':') ?? -1;
            if (separator <= 0 ||
                !int.TryParse(address.Substring(separator + 1), out var port) || port < 1 || port > 65535)
                return null;

            return new ConnectionInfo(address.Substring(0, separator).Trim(), port, password);
        }
    }
}
