/*
 * Edits an existing Transmission server entry in the app settings, or adds a new one. Init sets a
 * translucent background and fills the fields from the entry at ServerIndex, or from defaults when
 * it is null. Saving validates the fields, builds a server from them and tests it with a
 * GetSession request. Only the request's completed callback raises the private CreateServerDone
 * event, whose handler writes the fields into the settings list and persists it. The save click
 * handler is detached while a test runs and reattached by cancel or by whichever callback fires;
 * Saved, Cancelled and Deleted tell the host the outcome.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TransmissionRemote7.ViewModels;
using TransmissionRemote7.Helpers;
using TransmissionWebLib7.Data;
using TransmissionWebLib7;

namespace TransmissionRemote7
{
    public partial class EditServer : UserControl
    {
        public event EventHandler Saved;
        public event EventHandler Cancelled;
        public event EventHandler Deleted;

        /// <summary>
        /// Position in AppSettings.Servers of the entry being edited, or null for a new server.
        /// BindData reads it, so set it before Init; SaveDetails sets it after adding an entry.
        /// </summary>
        public int? ServerIndex { get; set; }

        /// <summary>
        /// Raised only from wr_RequestCompleted. btnSave_Click removes and re-adds its handler, so
        /// repeated saves keep a single subscription and SaveDetails runs once per successful test.
        /// </summary>
        private event EventHandler CreateServerDone;

        /// <summary>
        /// Request from the latest connection test, kept so Cancel can abort it; TestConnection
        /// replaces it on each test.
        /// </summary>
        WebRequests wr;

        public EditServer()
        {
            InitializeComponent();
            BindHandlers();
        }

        /// <summary>
        /// Call after setting ServerIndex, because BindData uses it to choose between loading an
        /// entry and showing defaults.
        /// </summary>
        public void Init()
        {
            Grid grid = this.FindName("gridLayout") as Grid;

            // Compares the theme resource's text with opaque white. A light theme gets white and
            // any other value gets black, both at alpha 200 (about 78% opaque).
            grid.Background = ((grid.Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF") ? new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)) : new SolidColorBrush(Color.FromArgb(200, 0, 0, 0)));

            BindData();
        }

        private void BindHandlers()
        {
            btnSave.Click += new RoutedEventHandler(btnSave_Click);
            btnDelete.Click += new RoutedEventHandler(btnDelete_Click);
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (wr != null)
            {
                wr.CancelRequest();
            }

            // Removing and then adding leaves exactly one handler attached, whether or not a test
            // had detached it, because removing an unattached handler does nothing.
            btnSave.Click -= new RoutedEventHandler(btnSave_Click);
            btnSave.Click += new RoutedEventHandler(btnSave_Click);
            EnableFields();
            VisualStateManager.GoToState(this, "Normal", true);

            if (Cancelled != null)
            {
                Cancelled(this, null);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteServer();
        }

        private void DeleteServer()
        {
            var oResult = MessageBox.Show("Are you sure you want to delete this server?", "Warning", MessageBoxButton.OKCancel);

            if (oResult == MessageBoxResult.OK)
            {
                // The delete button is only enabled when ServerIndex has a value. Removing the
                // entry shifts every later entry down one position.
                App.ViewModel.AppSettings.Servers.RemoveAt(ServerIndex.Value);
                App.ViewModel.SaveAppSettings();

                if (Deleted != null)
                {
                    Deleted(this, null);
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Detached at once so taps during validation or testing don't run this again; the
            // invalid branch, cancel and each request callback attach it again.
            btnSave.Click -= new RoutedEventHandler(btnSave_Click);

            if (Validate())
            {
                // This object is only used for the connection test; SaveDetails builds or updates
                // the stored entry from the fields again. int.Parse comes after Validate's
                // TryParse check.
                TransmissionServer oServer = new TransmissionServer();

                oServer.Hostname = txtHostname.Text;
                oServer.IsDefault = chkMakeDefault.IsChecked.Value;
                oServer.Password = txtPassword.Password;
                oServer.Port = int.Parse(txtPort.Text);
                oServer.Username = txtUsername.Text;
                oServer.WifiOnly = chkWifiOnly.IsChecked.Value;


                CreateServerDone -= new EventHandler(EditServer_CreateServerDone);
                CreateServerDone += new EventHandler(EditServer_CreateServerDone);

                TestConnection(oServer);
            }
            else
            {
                btnSave.Click += new RoutedEventHandler(btnSave_Click);
            }
        }

        private void EditServer_CreateServerDone(object sender, EventArgs e)
        {
            SaveDetails();
        }

        private void SaveDetails()
        {
            if (ServerIndex != null)
            {
                // Clearing every IsDefault before this entry's flag is set keeps at most one
                // default. Example: A is default and B is edited with the box ticked, so A becomes
                // false and B true.
                if (chkMakeDefault.IsChecked.Value)
                {
                    if (App.ViewModel.AppSettings.Servers != null)
                    {
                        foreach (TransmissionServer taServer in App.ViewModel.AppSettings.Servers)
                        {
                            taServer.IsDefault = false;
                        }
                    }
                }

                // The stored object is changed in place and then saved, so no list entry is
                // replaced.
                TransmissionServer oServer = App.ViewModel.AppSettings.Servers[ServerIndex.Value];

                oServer.Hostname = txtHostname.Text;
                oServer.Port = int.Parse(txtPort.Text);
                oServer.Username = txtUsername.Text;
                oServer.Password = txtPassword.Password;
                oServer.WifiOnly = chkWifiOnly.IsChecked.Value;
                oServer.IsDefault = chkMakeDefault.IsChecked.Value;

                App.ViewModel.SaveAppSettings();
            }
            else
            {
                TransmissionServer oServer = new TransmissionServer();

                oServer.Hostname = txtHostname.Text;
                oServer.IsDefault = chkMakeDefault.IsChecked.Value;
                oServer.Password = txtPassword.Password;
                oServer.Port = int.Parse(txtPort.Text);
                oServer.Username = txtUsername.Text;
                oServer.WifiOnly = chkWifiOnly.IsChecked.Value;

                if (chkMakeDefault.IsChecked.Value)
                {
                    if (App.ViewModel.AppSettings.Servers != null)
                    {
                        foreach (TransmissionServer taServer in App.ViewModel.AppSettings.Servers)
                        {
                            taServer.IsDefault = false;
                        }
                    }
                }

                if (App.ViewModel.AppSettings.Servers == null)
                {
                    App.ViewModel.AppSettings.Servers = new List<TransmissionServer>();
                }

                App.ViewModel.AppSettings.Servers.Add(oServer);
                // IndexOf returns the first equal entry, normally the one just added. Storing it
                // means a later save from this control updates that entry instead of adding a
                // duplicate.
                ServerIndex = App.ViewModel.AppSettings.Servers.IndexOf(oServer);

                App.ViewModel.SaveAppSettings();
            }

            if (Saved != null)
            {
                Saved(this, null);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message. Example:
        /// "70000" and "-1" fail the range check, "abc" fails parsing, and "9091" passes.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(txtHostname.Text))
            {
                MessageBox.Show("Please enter the IP Address/Hostname of the client", "Error", MessageBoxButton.OK);
                return false;
            }
            if (string.IsNullOrEmpty(txtPort.Text))
            {
                MessageBox.Show("Please enter the port number of the client. The default is 9091.", "Error", MessageBoxButton.OK);
                return false;
            }

            int iPort = 0;
            bool bParsed = int.TryParse(txtPort.Text, out iPort);
            if (!bParsed || iPort < 0 || iPort > 65535)
            {
                MessageBox.Show("Please enter a valid port. Port numbers can be in the range 0-65535.", "Error", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With an index, fields are filled from the stored entry and delete is enabled. Otherwise
        /// every field is blank except the port, set to 9091, and delete stays disabled.
        /// </summary>
        private void BindData()
        {
            if (ServerIndex != null)
            {
                TransmissionServer oServer = App.ViewModel.AppSettings.Servers[ServerIndex.Value];

                btnDelete.IsEnabled = true;

                txtHostname.Text = oServer.Hostname;
                txtPort.Text = oServer.Port.ToString();
                txtUsername.Text = oServer.Username;
                txtPassword.Password = oServer.Password;
                chkWifiOnly.IsChecked = oServer.WifiOnly;
                chkMakeDefault.IsChecked = oServer.IsDefault;
                btnDelete.IsEnabled = true;
            }
            else
            {
                btnDelete.IsEnabled = false;

                txtHostname.Text = "";
                txtPort.Text = "9091";
                txtUsername.Text = "";
                txtPassword.Password = "";
                chkWifiOnly.IsChecked = false;
                chkMakeDefault.IsChecked = false;
            }
        }

        /// <summary>
        /// The answer comes back through one of the three handlers below. Each hands its work to
        /// the UI thread through the Dispatcher, since the request may call back from another
        /// thread.
        /// </summary>
        private void TestConnection(TransmissionServer server)
        {
            DisableFields();

            // The "Testing" state stays until cancel or a callback returns the control to
            // "Normal".
            VisualStateManager.GoToState(this, "Testing", true);

            wr = TorrentFunctions.CreateWebRequest(server);

            wr.RequestCompleted += new EventHandler(wr_RequestCompleted);
            wr.RequestError += new EventHandler(wr_RequestError);
            wr.RequestInvalidUser += new EventHandler(wr_RequestInvalidUser);

            wr.GetSession();
        }

        private void DisableFields()
        {
            txtHostname.IsEnabled = false;
            txtPassword.IsEnabled = false;
            txtPort.IsEnabled = false;
            txtUsername.IsEnabled = false;
            chkMakeDefault.IsEnabled = false;
            chkWifiOnly.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnDelete.IsEnabled = false;
        }

        private void EnableFields()
        {
            txtHostname.IsEnabled = true;
            txtPassword.IsEnabled = true;
            txtPort.IsEnabled = true;
            txtUsername.IsEnabled = true;
            chkMakeDefault.IsEnabled = true;
            chkWifiOnly.IsEnabled = true;
            btnSave.IsEnabled = true;
            // Delete stays disabled for a server that has not been saved yet.
            btnDelete.IsEnabled = ServerIndex != null;
        }

        private void wr_RequestInvalidUser(object sender, EventArgs e)
        {
            // Restores the save handler and the fields first, so the user can fix the credentials
            // and try again once the message is dismissed.
            Dispatcher.BeginInvoke(() =>
                {
                    btnSave.Click += new RoutedEventHandler(btnSave_Click);
                    EnableFields();
                    MessageBox.Show("Could not connect to Transmission - incorrect username or password", "Error", MessageBoxButton.OK);
                    VisualStateManager.GoToState(this, "Normal", true);
                });
        }

        private void wr_RequestError(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    btnSave.Click += new RoutedEventHandler(btnSave_Click);
                    EnableFields();
                    // The error text shown to the user is read from the Result of the request's
                    // event arguments.
                    WebRequestEventArgs oArgs = e as WebRequestEventArgs;
                    MessageBox.Show("Could not connect to Transmission:\n" + oArgs.Result, "Error", MessageBoxButton.OK);
                    VisualStateManager.GoToState(this, "Normal", true);
                });
        }

        private void wr_RequestCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    btnSave.Click += new RoutedEventHandler(btnSave_Click);

                    EnableFields();
                    // Fields are re-enabled before CreateServerDone runs SaveDetails, which then
                    // raises Saved to the host.
                    if (CreateServerDone != null)
                    {
                        CreateServerDone(this, null);
                    }

                    VisualStateManager.GoToState(this, "Normal", true);
                });

        }
    }
}
