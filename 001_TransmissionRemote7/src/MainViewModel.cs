/*
 * Holds the app's shared state: local settings persisted to AppSettings.xml, the server's session
 * settings, the torrent list and the session ID. Refreshes are asynchronous. Each one creates a
 * WebRequests object, subscribes handlers and starts a call. The handlers parse the JSON result
 * into properties and raise SyncComplete, or SyncError where an error handler was attached. A full
 * refresh chains two requests on one object, session settings first and then all torrents. A
 * recent refresh merges changes into the existing list and falls back to fetching every torrent.
 */
using System;
using System.ComponentModel;
using TransmissionWebLib7.Data;
using TransmissionRemote7.ViewModels;
using TransmissionWebLib7;
using TransmissionRemote7.Helpers;
using System.Xml.Serialization;

namespace TransmissionRemote7
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public event EventHandler SyncComplete;
        public event EventHandler SyncError;

        public Trial License { get; set; }

        public MainViewModel()
        {

        }

        public Torrent[] TorrentInfo { get; set; }
        public TorrentSessionResponse.Arguments TransmissionSettings { get; set; }
        public SettingsModel AppSettings { get; set; }
        /// <summary>
        /// XmlIgnore keeps the session ID out of any XML serialization of this class.
        /// </summary>
        [XmlIgnore]
        public string SessionID { get; set; }

        

        /// <summary>
        /// Must run before anything reads AppSettings or License. When Generic.Load returns null, a
        /// fresh SettingsModel is used, and its Servers and RssFeeds lists start null. Non-positive
        /// refresh rates, such as 0 from a new model, become 60 for 2G and 5 for Wi-Fi.
        /// </summary>
        public void LoadAppSettings()
        {
            License = new Trial();
            AppSettings = Generic.Load<SettingsModel>("AppSettings.xml");
            if (AppSettings == null)
            {
                AppSettings = new SettingsModel();
            }
            if (AppSettings.RefreshRate2G <= 0)
            {
                AppSettings.RefreshRate2G = 60;
            }
            if (AppSettings.RefreshRateWifi <= 0)
            {
                AppSettings.RefreshRateWifi = 5;
            }
        }

        public void SaveAppSettings()
        {
            Generic.Save<SettingsModel>("AppSettings.xml", AppSettings);
        }

        /// <summary>
        /// Only updates TransmissionSettings: no error handler is attached and no sync event is
        /// raised.
        /// </summary>
        public void LoadSettings(TransmissionServer server)
        {
            WebRequests wr = TorrentFunctions.CreateWebRequest(server);
            wr.RequestCompleted += new EventHandler(wr_SettingsCompleted);
            wr.GetSession();
        }

        public void LoadSettingsThenFullRefresh(TransmissionServer server)
        {
            WebRequests wr = TorrentFunctions.CreateWebRequest(server);
            wr.RequestCompleted += new EventHandler(wr_RequestCompletedFullRefresh);
            wr.RequestError += new EventHandler(wr_RequestError);
            wr.GetSession();
        }

        /// <summary>
        /// First response of a full refresh. It stores the session settings, then moves the same
        /// request object on to the torrent list.
        /// </summary>
        void wr_RequestCompletedFullRefresh(object sender, EventArgs e)
        {
            string result = (e as WebRequestEventArgs).Result;
            TransmissionSettings = JSONParser.ToTorrentSession(result);

            WebRequests wr = sender as WebRequests;

            // Removing a new delegate instance works because delegate equality compares target and
            // method; without the removal, the torrent list response would re-enter this handler.
            wr.RequestCompleted -= new EventHandler(wr_RequestCompletedFullRefresh);
            wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
            wr.GetAllTorrents();
        }

        void wr_SettingsCompleted(object sender, EventArgs e)
        {
            string result = (e as WebRequestEventArgs).Result;
            TransmissionSettings = JSONParser.ToTorrentSession(result);
        }

        public void RefreshTorrentsFull(TransmissionServer server)
        {
            LoadSettingsThenFullRefresh(server);
        }

        public void RefreshTorrentsRecent(TransmissionServer server)
        {
            WebRequests wr = TorrentFunctions.CreateWebRequest(server);
            wr.RequestCompleted += new EventHandler(wr_PartialRequestCompleted);
            wr.RequestError += new EventHandler(wr_RequestError);
            wr.UpdateTorrents();
        }

        void wr_PartialRequestCompleted(object sender, EventArgs e)
        {
            string result = (e as WebRequestEventArgs).Result;
            // Stored on every successful torrent response so that later requests from
            // CreateWebRequest reuse it.
            SessionID = (e as WebRequestEventArgs).SessionID;
            TorrentInfo = JSONParser.UpdateTorrentsFromRecentJSON(TorrentInfo, result);

            if (Array.Exists(TorrentInfo, t => t.files == null))
            {
                //a torrent first seen in this refresh: ask for the whole list
                WebRequests wr = sender as WebRequests;
                // The RequestError subscription stays attached, so a failure of the follow-up
                // request still raises SyncError.
                wr.RequestCompleted -= new EventHandler(wr_PartialRequestCompleted);
                wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
                wr.GetAllTorrents();
                return;
            }

            if (SyncComplete != null)
            {
                // Passes null EventArgs, so subscribers must not read the second argument.
                SyncComplete(this, null);
            }
        }

        void wr_RequestError(object sender, EventArgs e)
        {
            if (SyncError != null)
            {
                SyncError(this, null);
            }
        }

        void wr_RequestCompleted(object sender, EventArgs e)
        {
            string result = (e as WebRequestEventArgs).Result;
            SessionID = (e as WebRequestEventArgs).SessionID;
            // Replaces the whole list rather than merging, so entries from earlier refreshes are
            // dropped.
            TorrentInfo = JSONParser.ToTorrentList(result);

            if (SyncComplete != null)
            {
                SyncComplete(this, null);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
