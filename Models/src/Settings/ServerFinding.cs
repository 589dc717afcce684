namespace Models.Settings
{
    /// <summary>
    /// How clients find the server in the local network (mDNS): name, domain and port.
    /// </summary>
    public class ServerFinding
    {
        public bool FindAutomatically { get; set; }
        public string ServerName { get; set; }
        public string DomainName { get; set; }
        public ushort ServerPort { get; set; }
    }
}
