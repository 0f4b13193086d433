/*
 * Edits both the local refresh rates and the selected server's Transmission session settings.
 * OnNavigatedTo picks the server from the "sid" query string index, and on Loaded the page fills
 * its controls from App.ViewModel and attaches handlers. RSS feed edits go to an embedded control
 * shown through the EditRSS visual state. Its handlers are attached for each edit and removed when
 * it reports Saved, Cancelled or Deleted. Saving is refused in trial mode; otherwise input is
 * validated, written to the view model and sent to the server, and the page navigates back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using TransmissionRemote7.ViewModels;
using TransmissionRemote7.Helpers;

namespace TransmissionRemote7
{
    public partial class Settings : AnimationPage
    {
        public Settings()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Settings_Loaded);
        }

        TransmissionServer _currentServer;
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // "sid" is an index into AppSettings.Servers; a missing key, non-numeric text or an
            // out-of-range index throws here.
            _currentServer = App.ViewModel.AppSettings.Servers[int.Parse(NavigationContext.QueryString["sid"])];
            base.OnNavigatedTo(e);
        }

        void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            BindData();
            BindHandlers();
        }

        private void BindData()
        {
            txt2GRefresh.Text = App.ViewModel.AppSettings.RefreshRate2G + "";
            // Requires TransmissionSettings to have been filled by an earlier session request.
            txtDownloadDir.Text = App.ViewModel.TransmissionSettings.downloaddir;
            txtDownloadLimit.Text = App.ViewModel.TransmissionSettings.speedlimitdown + "";
            txtIncomingPort.Text = App.ViewModel.TransmissionSettings.peerport + "";
            txtUploadLimit.Text = App.ViewModel.TransmissionSettings.speedlimitup + "";
            txtWifiRefresh.Text = App.ViewModel.AppSettings.RefreshRateWifi + "";
            chkDownloadLimitEnabled.IsChecked = App.ViewModel.TransmissionSettings.speedlimitdownenabled;
            chkUploadLimitEnabled.IsChecked = App.ViewModel.TransmissionSettings.speedlimitupenabled;
            // Any encryption value other than "preferred" checks the box, and saving writes back
            // only "required" or "preferred". For example, a stored "tolerated" comes back as
            // "required".
            chkIgnoreUnencrypted.IsChecked = App.ViewModel.TransmissionSettings.encryption != "preferred";
            ddlRssFeeds.ItemsSource = App.ViewModel.AppSettings.RssFeeds;
        }

        private void BindHandlers()
        {
            btnSaveChanges.Click += new RoutedEventHandler(btnSaveChanges_Click);
            btnAddFeed.Click += new RoutedEventHandler(btnAddFeed_Click);
            ddlRssFeeds.SelectionChanged += new SelectionChangedEventHandler(ddlRssFeeds_SelectionChanged);
        }

        #region RSS Feeds
        void btnAddFeed_Click(object sender, RoutedEventArgs e)
        {
            // Null marks that no listed feed is chosen, unlike the index set when a listed feed is
            // tapped.
            ctlRSSSelect.SelectedRSS = null;
            EditRSSOption();
        }

        void ddlRssFeeds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ddlRssFeeds.SelectedItem != null)
            {
                ctlRSSSelect.SelectedRSS = ddlRssFeeds.SelectedIndex;
                // Clearing the selection lets the same feed be tapped again; it raises
                // SelectionChanged once more, which the null check ignores.
                ddlRssFeeds.SelectedItem = null;
                EditRSSOption();
            }
        }

        private void EditRSSOption()
        {
            // Handlers are added for each edit and removed in ctlRSSSelect_Done, so any one edit
            // has a single subscription per event.
            ctlRSSSelect.Saved += new EventHandler(ctlRSSSelect_Done);
            ctlRSSSelect.Cancelled += new EventHandler(ctlRSSSelect_Done);
            ctlRSSSelect.Deleted += new EventHandler(ctlRSSSelect_Done);
            ctlRSSSelect.Init();
            VisualStateManager.GoToState(this, "EditRSS", true);
        }

        void ctlRSSSelect_Done(object sender, EventArgs e)
        {
            ctlRSSSelect.Saved -= ctlRSSSelect_Done;
            ctlRSSSelect.Cancelled -= ctlRSSSelect_Done;
            ctlRSSSelect.Deleted -= ctlRSSSelect_Done;
            // Nulling ItemsSource first forces the list to rebind, since assigning the same List
            // instance again would not show edits made to it.
            ddlRssFeeds.ItemsSource = null;
            ddlRssFeeds.ItemsSource = App.ViewModel.AppSettings.RssFeeds;
            VisualStateManager.GoToState(this, "Normal", true);
        }
        #endregion

        /// <summary>
        /// Checks the fields in order and stops at the first failure after showing its message. A
        /// refresh rate that TryParse rejects stays 0 and so fails the range check: "0" or "1000"
        /// fail, while "999" passes.
        /// </summary>
        private bool Validate()
        {
            int twoGRefresh = 0;
            int.TryParse(txt2GRefresh.Text, out twoGRefresh);
            if (twoGRefresh <= 0 || twoGRefresh >= 1000)
            {
                MessageBox.Show("2G/3G Refresh rate must be between 1 and 999 seconds");
                return false;
            }

            int wifiRefresh = 0;
            int.TryParse(txtWifiRefresh.Text, out wifiRefresh);
            if (wifiRefresh <= 0 || wifiRefresh >= 1000)
            {
                MessageBox.Show("Wifi Refresh rate must be between 1 and 999 seconds");
                return false;
            }

            if (string.IsNullOrEmpty(txtDownloadDir.Text))
            {
                MessageBox.Show("Please enter a Download Directory");
                return false;
            }

            int port = 0;
            bool bPortParsed = int.TryParse(txtIncomingPort.Text, out port);
            // Unlike the refresh rates, the parse result is checked, and both ends count as valid:
            // 0 and 65535 pass.
            if (!bPortParsed || port < 0 || port > 65535)
            {
                MessageBox.Show("Incoming TCP Port must be between 0 and 65535");
                return false;
            }

            decimal downloadLimit = 0;
            bool bDownloadLimitParsed = decimal.TryParse(txtDownloadLimit.Text, out downloadLimit);
            // Any non-negative decimal passes, such as 0 or 12.5; TryParse here and Parse on save
            // both use the current culture, so they agree.
            if (!bDownloadLimitParsed || downloadLimit < 0)
            {
                MessageBox.Show("Please enter a valid number for the Download Limit");
                return false;
            }

            decimal uploadLimit = 0;
            bool bUploadLimitParsed = decimal.TryParse(txtUploadLimit.Text, out uploadLimit);
            if (!bUploadLimitParsed || uploadLimit < 0)
            {
                MessageBox.Show("Please enter a valid number for the Upload Limit");
                return false;
            }

            return true;
        }

        void btnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            // The trial check comes before validation, so trial users get the trial message
            // whatever they typed.
            if (App.ViewModel.License.IsTrial())
            {
                App.ViewModel.License.DoTrialMessage();
                return;
            }

            if (Validate())
            {
                // These Parse calls cannot fail because Validate has just parsed the same text
                // successfully.
                App.ViewModel.AppSettings.RefreshRate2G = int.Parse(txt2GRefresh.Text);
                App.ViewModel.TransmissionSettings.downloaddir = txtDownloadDir.Text;
                App.ViewModel.TransmissionSettings.speedlimitdown = decimal.Parse(txtDownloadLimit.Text);
                App.ViewModel.TransmissionSettings.peerport = int.Parse(txtIncomingPort.Text);
                App.ViewModel.TransmissionSettings.speedlimitup = decimal.Parse(txtUploadLimit.Text);
                App.ViewModel.AppSettings.RefreshRateWifi = int.Parse(txtWifiRefresh.Text);

                // IsChecked is bool?; reading .Value relies on the check boxes being two-state,
                // since a null state would throw.
                App.ViewModel.TransmissionSettings.speedlimitdownenabled = chkDownloadLimitEnabled.IsChecked.Value;
                App.ViewModel.TransmissionSettings.speedlimitupenabled = chkUploadLimitEnabled.IsChecked.Value;

                if (chkIgnoreUnencrypted.IsChecked.Value)
                {
                    App.ViewModel.TransmissionSettings.encryption = "required";
                }
                else
                {
                    App.ViewModel.TransmissionSettings.encryption = "preferred";
                }

                // Builds the request from _currentServer and the view model's session ID. No
                // completion or error handler is attached before GoBack runs.
                TransmissionWebLib7.WebRequests wr = TorrentFunctions.CreateWebRequest(_currentServer);
                wr.SaveTransmissionSettings(App.ViewModel.TransmissionSettings.peerport, App.ViewModel.TransmissionSettings.speedlimitup, App.ViewModel.TransmissionSettings.speedlimitdown, App.ViewModel.TransmissionSettings.downloaddir, App.ViewModel.TransmissionSettings.speedlimitupenabled, App.ViewModel.TransmissionSettings.speedlimitdownenabled, App.ViewModel.TransmissionSettings.encryption);

                GoBack();
            }
        }
    }
}
