/*
 * Shows the torrents of one configured server, picked by the sid query value, in four filtered
 * lists and keeps them current. When no torrents are cached, Loaded runs a full sync; after that a
 * DispatcherTimer drives partial syncs. Each sync adds handlers to the shared view model's
 * SyncComplete and SyncError events, and the handler that runs removes them, rebinds the lists and
 * restarts the timer. Pause-all and resume-all send a web request, and on success they run a
 * partial sync. A trial licence turns off the timer, torrent taps and both bulk actions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TransmissionRemote7.ViewModels;
using System.Windows.Threading;
using System.Windows.Navigation;

namespace TransmissionRemote7
{
    public partial class MainPage : AnimationPage
    {
        /// <summary>
        /// Server entry picked by the numeric sid query value in OnNavigatedTo. It stays null when
        /// AppSettings lists no servers, and it is passed to every sync and web request.
        /// </summary>
        private TransmissionRemote7.ViewModels.TransmissionServer _currentServer;
        /// <summary>
        /// Refresh timer; null means no automatic refresh is active, which dt_Tick checks before it
        /// starts a sync.
        /// </summary>
        private DispatcherTimer dt = null;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // Loaded drives the first sync; OnNavigatedTo removes this handler when the Wifi-only
            // check rejects the connection, so no sync is started over mobile data.
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Cached torrents restored at activation are shown at once, before any sync answers.
            if (App.ViewModel.TorrentInfo != null)
                BindLists();

            if (App.ViewModel.AppSettings.Servers.Count > 0)
            {
                // sid is an index into Servers, so it must be present, numeric and in range or
                // this line throws.
                this._currentServer = App.ViewModel.AppSettings.Servers[int.Parse(NavigationContext.QueryString["sid"])];

                if (this._currentServer.WifiOnly)
                {
                    // Only the GSM and CDMA mobile broadband types count as cellular; any other
                    // interface type passes the Wifi-only check.
                    if (Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.MobileBroadbandGsm || Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.MobileBroadbandCdma)
                    {
                        MessageBox.Show("This Transmission Client is set to Wifi only. Please connect your Wifi and try again.", "Network Restriction", MessageBoxButton.OK);
                        this.Loaded -= new RoutedEventHandler(MainPage_Loaded);
                        GoBack();
                    }
                }
            }
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Leaving the page stops refresh and detaches from the shared view model, so a sync
            // still in flight no longer calls back into this page.
            KillTimer();
            App.ViewModel.SyncComplete -= new EventHandler(ViewModel_SyncComplete);
            App.ViewModel.SyncComplete -= new EventHandler(ViewModel_UpdateComplete);
            App.ViewModel.SyncError -= new EventHandler(ViewModel_SyncError);
            base.OnNavigatedFrom(e);
        }

        private void InitialiseTimer()
        {
            // Trial licences get no timer, so they see only cached data and what the first full
            // sync returns.
            if (!App.ViewModel.License.IsTrial())
            {
                // Killing first keeps one live timer at most, since this runs again after every
                // sync.
                KillTimer();
                dt = new DispatcherTimer();
                dt.Stop();

                if (Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.MobileBroadbandGsm || Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.MobileBroadbandCdma)
                {
                    // Refresh rates are whole seconds: for example RefreshRate2G of 30 gives a
                    // 30-second interval on mobile broadband, while any other connection uses
                    // RefreshRateWifi.
                    dt.Interval = new TimeSpan(0, 0, App.ViewModel.AppSettings.RefreshRate2G);
                }
                else
                {
                    dt.Interval = new TimeSpan(0, 0, App.ViewModel.AppSettings.RefreshRateWifi);
                }
                dt.Tick += new EventHandler(dt_Tick);
                dt.Start();
            }
        }

        private void KillTimer()
        {
            if (dt != null)
            {
                dt.Stop();
                dt = null;
            }
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // With cached torrents the page waits for the first tick and does a partial sync; with
            // none it fetches everything at once.
            if (App.ViewModel.TorrentInfo != null && App.ViewModel.TorrentInfo.Count() > 0)
            {
                InitialiseTimer();
            }
            else
            {
                SyncFull();
            }

            // Removing before adding keeps exactly one handler per list if Loaded fires again; all
            // four lists share the same handler.
            ddlTorrentList.SelectionChanged -= new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlTorrentList.SelectionChanged += new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlDownloading.SelectionChanged -= new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlDownloading.SelectionChanged += new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlPaused.SelectionChanged -= new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlPaused.SelectionChanged += new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlSeeding.SelectionChanged -= new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
            ddlSeeding.SelectionChanged += new SelectionChangedEventHandler(ddlTorrentList_SelectionChanged);
        }

        private void SyncFull()
        {
            VisualStateManager.GoToState(this, "Syncing", true);

            // Handlers are added for each sync and removed in the completion or error handler;
            // without that removal each timer cycle would add another copy and callbacks would
            // multiply.
            App.ViewModel.SyncComplete += new EventHandler(ViewModel_SyncComplete);
            App.ViewModel.SyncError += new EventHandler(ViewModel_SyncError);

            App.ViewModel.RefreshTorrentsFull(this._currentServer);
        }

        void ViewModel_SyncError(object sender, EventArgs e)
        {
            // Work is queued onto the page's UI thread through the Dispatcher before it touches
            // controls or message boxes.
            Dispatcher.BeginInvoke(delegate
            {
                // The error path cannot tell a full sync from a partial one, so it detaches both
                // completion handlers.
                App.ViewModel.SyncError -= new EventHandler(ViewModel_SyncError);
                App.ViewModel.SyncComplete -= new EventHandler(ViewModel_SyncComplete);
                App.ViewModel.SyncComplete -= new EventHandler(ViewModel_UpdateComplete);
                VisualStateManager.GoToState(this, "NotSyncing", true);

                MessageBox.Show("There was an error connecting to the Transmission client. Please try again later", "Connection Error", MessageBoxButton.OK);

                // After a failed first full sync with no cache, no timer restarts, so nothing on
                // this page retries on its own.
                if (App.ViewModel.TorrentInfo != null)
                    InitialiseTimer();
            });
        }

        private void SyncPartial()
        {
            // The timer is stopped during the request so ticks cannot start overlapping syncs; the
            // completion or error handler restarts it.
            KillTimer();
            VisualStateManager.GoToState(this, "Syncing", true);

            App.ViewModel.SyncComplete += new EventHandler(ViewModel_UpdateComplete);
            App.ViewModel.SyncError += new EventHandler(ViewModel_SyncError);
            
            App.ViewModel.RefreshTorrentsRecent(_currentServer);
        }

        void ViewModel_SyncComplete(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(delegate
            {
                App.ViewModel.SyncComplete -= new EventHandler(ViewModel_SyncComplete);
                //re-bind
                App.ViewModel.SyncError -= new EventHandler(ViewModel_SyncError);
                BindLists();
                
                VisualStateManager.GoToState(this, "NotSyncing", true);

                InitialiseTimer();
            });

            
        }

        private void dt_Tick(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(delegate
            {
                // A tick queued before KillTimer set dt to null is ignored here.
                if (this.dt != null)
                {
                    SyncPartial();
                }
            });
        }

        void ViewModel_UpdateComplete(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(delegate
            {
                //reload settings too
                App.ViewModel.LoadSettings(this._currentServer);

                //re-bind
                App.ViewModel.SyncComplete -= new EventHandler(ViewModel_UpdateComplete);
                App.ViewModel.SyncError -= new EventHandler(ViewModel_SyncError);
                BindLists();

                //restart timer
                InitialiseTimer();

                VisualStateManager.GoToState(this, "NotSyncing", true);
            });
        }

        void ddlTorrentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                ListBox l = sender as ListBox;
                // Clearing SelectedItem below raises SelectionChanged again with no selection,
                // which this check skips; clearing also lets the same torrent be tapped twice in a
                // row.
                if (l.SelectedItem != null)
                {
                    TransmissionWebLib7.Data.Torrent t = l.SelectedItem as TransmissionWebLib7.Data.Torrent;
                    // The detail page gets the torrent id and the same server index; for example,
                    // id 7 with sid 0 gives /TorrentPage.xaml?tid=7&sid=0.
                    Navigate("/TorrentPage.xaml?tid=" + t.id + "&sid=" + NavigationContext.QueryString["sid"]);
                    l.SelectedItem = null;
                }
            }
        }

        private void BindLists()
        {
            // Each list receives its own filtered sequence from TorrentFunctions, and one call
            // replaces all four sources together.
            ddlTorrentList.ItemsSource = TransmissionRemote7.Helpers.TorrentFunctions.FilterAll();
            ddlDownloading.ItemsSource = TransmissionRemote7.Helpers.TorrentFunctions.FilterDownloading();
            ddlPaused.ItemsSource = TransmissionRemote7.Helpers.TorrentFunctions.FilterPaused();
            ddlSeeding.ItemsSource = TransmissionRemote7.Helpers.TorrentFunctions.FilterSeeding();
        }

        private void PauseAll()
        {
            VisualStateManager.GoToState(this, "Syncing", true);
            // Stop, unlike KillTimer, leaves dt non-null; the partial sync run on completion kills
            // that timer and builds a new one.
            if (this.dt != null)
                this.dt.Stop();

            TransmissionWebLib7.WebRequests wr = TransmissionRemote7.Helpers.TorrentFunctions.CreateWebRequest(_currentServer);
            wr.RequestCompleted += new EventHandler(wr_PauseAllCompleted);
            wr.RequestError += new EventHandler(wr_RequestError);
            wr.PauseAll(App.ViewModel.TorrentInfo);
        }

        void wr_RequestError(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(delegate
            {
                (sender as TransmissionWebLib7.WebRequests).RequestError -= new EventHandler(wr_RequestError);

                VisualStateManager.GoToState(this, "NotSyncing", true);

                MessageBox.Show("There was an error connecting to the Transmission client. Please try again later", "Connection Error", MessageBoxButton.OK);
                // InitialiseTimer replaces the timer that PauseAll or ResumeAll stopped, so
                // refreshing resumes after a failed bulk action.
                InitialiseTimer();
            });
        }

        private void ResumeAll()
        {
            VisualStateManager.GoToState(this, "Syncing", true);

            if (this.dt != null)
                this.dt.Stop();

            TransmissionWebLib7.WebRequests wr = TransmissionRemote7.Helpers.TorrentFunctions.CreateWebRequest(_currentServer);
            // Resume shares the pause completion handler, since both only need a partial sync to
            // show the new torrent states.
            wr.RequestCompleted += new EventHandler(wr_PauseAllCompleted);
            wr.RequestError += new EventHandler(wr_RequestError);
            wr.StartAll(App.ViewModel.TorrentInfo);

        }

        protected void wr_PauseAllCompleted(object o, EventArgs e)
        {
            Dispatcher.BeginInvoke(delegate
            {
                SyncPartial();
            });
        }

        /// <summary>
        /// Pause-all button; trial licences get the trial message instead.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                PauseAll();
            }
        }

        /// <summary>
        /// Resume-all button, gated by the same trial check.
        /// </summary>
        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                ResumeAll();
            }
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            // Session settings arrive through a sync or the activation reload; until then,
            // navigation to the settings page is refused.
            if (App.ViewModel.TransmissionSettings == null)
            {
                MessageBox.Show("Settings have not yet been received from Transmission. Please wait for the client to sync, then try again", "Not Synced", MessageBoxButton.OK);
                return;
            }
            // Parsing sid here also rejects a non-numeric value before navigating; for example,
            // sid 02 is passed on as 2.
            Navigate("/Settings.xaml?sid=" + int.Parse(NavigationContext.QueryString["sid"]));
        }
    }
}
