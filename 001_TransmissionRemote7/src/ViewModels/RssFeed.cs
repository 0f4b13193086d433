/*
 * Pairs a display name with a feed URL.
 */
namespace TransmissionRemote7.ViewModels
{
    public class RssFeed
    {
        public string FriendlyName { get; set; }
        public string URL { get; set; }
    }
}
