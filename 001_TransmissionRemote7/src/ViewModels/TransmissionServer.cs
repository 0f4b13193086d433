/*
 * Connection details for one server: host, port and credentials, which CreateWebRequest reads,
 * plus IsDefault and WifiOnly flags.
 */
namespace TransmissionRemote7.ViewModels
{
    public class TransmissionServer
    {
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsDefault { get; set; }
        public bool WifiOnly { get; set; }
    }
}
