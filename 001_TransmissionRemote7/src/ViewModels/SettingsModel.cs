/*
 * Locally stored settings: saved servers, RSS feeds, and 2G and Wi-Fi refresh rates in seconds.
 */
using System.Collections.Generic;

namespace TransmissionRemote7.ViewModels
{
    public class SettingsModel
    {
        public List<TransmissionServer> Servers { get; set; }
        public List<RssFeed> RssFeeds { get; set; }
        public int RefreshRate2G { get; set; }
        public int RefreshRateWifi { get; set; }
    }
}
