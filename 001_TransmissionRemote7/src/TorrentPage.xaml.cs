/*
 * Shows one torrent from the app's view model and sends control commands for it to a server picked
 * by query-string index. OnNavigatedTo makes the torrent the page's DataContext, which the resume,
 * pause and remove methods read back. Each command builds a new WebRequests object, subscribes
 * completion and error handlers, and switches to the "Syncing" visual state. Success navigates
 * back, and an error shows a message and returns to "Normal". Saving file choices takes two
 * requests in order: wanted files first, then unwanted files from the first request's completion
 * handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using TransmissionRemote7.ViewModels;
using TransmissionRemote7.Helpers;
using TransmissionWebLib7.Data;
using TransmissionWebLib7;


namespace TransmissionRemote7
{
    public partial class TorrentPage : AnimationPage
    {
        /// <summary>
        /// Server for every request on this page; it is null until OnNavigatedTo runs.
        /// </summary>
        TransmissionServer _currentServer = null;

        public TorrentPage()
        {
            InitializeComponent();
            this.BindHandlers();
        }

        /// <summary>
        /// Torrent id from the query string; the file-marking requests pass it on its own rather
        /// than reading it from the DataContext.
        /// </summary>
        int tid = 0;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // int.Parse throws if "tid" or "sid" is missing or not numeric.
            tid = int.Parse(NavigationContext.QueryString["tid"]);
            int sid = int.Parse(NavigationContext.QueryString["sid"]);

            // First throws if no torrent in TorrentInfo has this id.
            Torrent otorrent = App.ViewModel.TorrentInfo.First(tor => tor.id == tid);

            // sid is a list index, so sid=0 selects the first configured server.
            _currentServer = App.ViewModel.AppSettings.Servers[sid];

            // Binds the UI and also stores the torrent that the command methods later cast back
            // with "as Torrent".
            this.DataContext = otorrent;

            base.OnNavigatedTo(e);
        }

        private void BindHandlers()
        {
            btnFileChanges.Click += new RoutedEventHandler(btnFileChanges_Click);
        }

        private void btnFileChanges_Click(object sender, RoutedEventArgs e)
        {
            WebRequests wr = TorrentFunctions.CreateWebRequest(_currentServer);
            // The as cast gives null if ItemsSource is not a TorrentStatCombined array.
            TorrentStatCombined[] torrentStatCombined = ddlFileList.ItemsSource as TorrentStatCombined[];

            //Mark wanted files
            wr.RequestCompleted += new EventHandler(wr_RequestCompletedFiles);
            wr.RequestError += new EventHandler(wr_RequestError);

            // Files are sent as array positions: wanted flags true, false, true give the list [0,
            // 2]. IndexOf returns the first matching element.
            wr.MarkFilesAsWanted(torrentStatCombined.Where(t => t.wanted == true).Select(t => torrentStatCombined.ToList().IndexOf(t)).ToList(), tid);

            // Set after sending; the handlers may fire later on another thread.
            VisualStateManager.GoToState(this, "Syncing", true);
        }

        void wr_RequestCompletedFiles(object sender, EventArgs e)
        {
            // Completion arrives off the UI thread, so this moves to the dispatcher before
            // touching ddlFileList or navigating. Starting here keeps the unwanted request after
            // the wanted one.
            base.Dispatcher.BeginInvoke(() =>
                {
                    WebRequests wrUnWanted = TorrentFunctions.CreateWebRequest(_currentServer);
                    TorrentStatCombined[] torrentStatCombined = ddlFileList.ItemsSource as TorrentStatCombined[];

                    //Once done mark unwanted files
                    wrUnWanted.RequestError += new EventHandler(wr_RequestError);
                    wrUnWanted.RequestCompleted += new EventHandler(wr_RequestCompletedMarked);

                    var unwanted = torrentStatCombined.Where(t => t.wanted == false).Select(t => torrentStatCombined.ToList().IndexOf(t)).ToList();

                    //an empty "files-unwanted" list would mark every file unwanted
                    if (unwanted.Count == 0)
                    {
                        // All files are wanted, so the first request already covered everything
                        // and no second call is made.
                        GoBack();
                        return;
                    }
                    wrUnWanted.MarkFilesAsUnwanted(unwanted, tid);
                });
        }

        void wr_RequestCompletedMarked(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    // Ends the two-step file save.
                    GoBack();
                });
        }

        private void ResumeTorrent()
        {
            // Resume, pause and both removals share wr_RequestCompleted and wr_RequestError.
            WebRequests wr = TorrentFunctions.CreateWebRequest(_currentServer);

            wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
            wr.RequestError += new EventHandler(wr_RequestError);

            wr.StartTorrent(this.DataContext as Torrent);

            VisualStateManager.GoToState(this, "Syncing", true);
        }

        private void PauseTorrent()
        {
            WebRequests wr = TorrentFunctions.CreateWebRequest(_currentServer);

            wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
            wr.RequestError += new EventHandler(wr_RequestError);

            wr.PauseTorrent(this.DataContext as Torrent);

            VisualStateManager.GoToState(this, "Syncing", true);
        }

        private void RemoveTorrent()
        {
            // Cancel leaves the page as it is and sends no request.
            var oResult = MessageBox.Show("Are you sure you want to remove this torrent?", "Warning", MessageBoxButton.OKCancel);

            if (oResult == MessageBoxResult.OK)
            {
                WebRequests wr = TorrentFunctions.CreateWebRequest(_currentServer);

                wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
                wr.RequestError += new EventHandler(wr_RequestError);

                wr.RemoveTorrent(this.DataContext as Torrent);

                VisualStateManager.GoToState(this, "Syncing", true);
            }
        }

        private void RemoveTorrentDeleteData()
        {
            var oResult = MessageBox.Show("This will delete all data and remove the torrent from the download list. Are you sure you want to do this?", "Warning", MessageBoxButton.OKCancel);

            if (oResult == MessageBoxResult.OK)
            {
                WebRequests wr = TorrentFunctions.CreateWebRequest(_currentServer);

                wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
                wr.RequestError += new EventHandler(wr_RequestError);

                // Differs from RemoveTorrent only in the prompt text and in calling
                // RemoveAndDeleteTorrent.
                wr.RemoveAndDeleteTorrent(this.DataContext as Torrent);

                VisualStateManager.GoToState(this, "Syncing", true);
            }
        }

        void wr_RequestError(object sender, EventArgs e)
        {
            // Shared by every request here, including both file steps; if the wanted step fails,
            // the unwanted step never runs. Returning to "Normal" lets the user try again.
            Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("There was an error connecting to the Transmission Client. Please try again shortly.", "Error", MessageBoxButton.OK);
                    VisualStateManager.GoToState(this, "Normal", true);
                });
        }

        void wr_RequestCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    GoBack();
                });
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // In trial mode the resume command is replaced by the trial message; the next three
            // handlers follow the same rule.
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                ResumeTorrent();
            }
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                // Pause button.
                PauseTorrent();
            }
        }

        private void ApplicationBarIconButton_Click_2(object sender, EventArgs e)
        {
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                // Remove-only button; the torrent's data is kept.
                RemoveTorrent();
            }
        }

        private void btnRemoveDelete_Click(object sender, EventArgs e)
        {
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
            }
            else
            {
                // Remove-and-delete button; a second confirmation follows inside
                // RemoveTorrentDeleteData.
                RemoveTorrentDeleteData();
            }
        }
    }

}
