/*
 * Start page listing the servers in App.ViewModel.AppSettings.Servers. A tap opens the main page
 * for that server, passing its list index as sid. While the shared _isEditing flag is set, a tap
 * instead opens the embedded ctlEditServer editor on that entry. Adding uses the same editor with
 * no index and is limited to one server in trial mode. The page switches among the Normal,
 * EditServer and HelperText visual states and hides the application bar while editing. Add and
 * edit attach different sets of editor handlers; each handler, like the back key, detaches its set
 * so subscriptions do not pile up across sessions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
 using Microsoft.Phone.Controls;
using System.Linq;
using System.Windows.Shapes;
using System.Windows.Media;
using TransmissionRemote7.ViewModels;
using Microsoft.Phone.Tasks;

namespace TransmissionRemote7
{
   public partial class ServerSelect : AnimationPage
   {

      public ServerSelect()
      {
         InitializeComponent();
         // Settings must be loaded before BindData reads the server list, and the selection
         // handler is wired before the items are assigned.
         App.ViewModel.LoadAppSettings();
         BindHandlers();
         BindData();
      }

      protected override void OnNavigatedTo(NavigationEventArgs e)
      {

         // rect lives inside gridSelectHelper; it is filled opaque white on a white theme
         // background and opaque black otherwise, so it matches the page.
         Grid ghelper = this.FindName("gridSelectHelper") as Grid;
         Rectangle rect = ghelper.FindName("rect") as Rectangle;
         if (ghelper.Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF")
         {
            rect.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
         }
         else
         {
            rect.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
         }


         // The base call applies the background image and plays the enter animation.
         base.OnNavigatedTo(e);
      }


      #region Databinding
      private void BindData()
      {
         ddlServers.ItemsSource = App.ViewModel.AppSettings.Servers;
         // A missing or empty list sends the user straight into the add-server editor; the message
         // box blocks until OK is pressed.
         if (App.ViewModel.AppSettings.Servers == null || App.ViewModel.AppSettings.Servers.Count() == 0)
         {
            MessageBox.Show("Before you can use Transmission Mobile, you must first set up at least one Transmission Client install. Press OK to do this now.", "Configure Clients", MessageBoxButton.OK);
            AddServerOption();
         }
      }

      private void BindHandlers()
      {
         ddlServers.SelectionChanged += new SelectionChangedEventHandler(ddlServers_SelectionChanged);

      }
      #endregion

      #region Events

      void ctlEditServer_Saved(object sender, EventArgs e)
      {
         _isEditing = false;
         ctlEditServer.Cancelled -= ctlEditServer_Cancelled;
         ctlEditServer.Saved -= ctlEditServer_Saved;
         // Resetting ItemsSource to null and back makes the ListBox read the server collection
         // again, so the new entry shows up.
         this.ddlServers.ItemsSource = null;
         this.ddlServers.ItemsSource = App.ViewModel.AppSettings.Servers;
         VisualStateManager.GoToState(this, "Normal", true);
         ApplicationBar.IsVisible = true;
      }

      void ctlEditServer_Cancelled(object sender, EventArgs e)
      {
         ctlEditServer.Cancelled -= ctlEditServer_Cancelled;
         ctlEditServer.Saved -= ctlEditServer_Saved;
         _isEditing = false;
         ApplicationBar.IsVisible = true;
         VisualStateManager.GoToState(this, "Normal", true);
         
      }


      /// <summary>
      /// Clearing SelectedItem at the end raises this handler again with a null selection, which
      /// the null check ignores; clearing it also lets the same row be tapped again.
      /// </summary>
      private void ddlServers_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         ListBox ddl = sender as ListBox;

         if (ddl.SelectedItem != null)
         {
            if (!_isEditing)
            {
               // Navigate from AnimationPage plays the exit animation first, then opens the main
               // page with the row's index as the sid query value.
               this.Navigate("/MainPage.xaml?sid=" + ddl.SelectedIndex); ddl.SelectedItem = null;
            }
            else
            {

               // Edit mode uses three handlers, unlike the add-mode pair, so deletion is covered;
               // whichever fires removes all three. The application bar is already hidden from
               // EditServerOption.
               ctlEditServer.ServerIndex = ddl.SelectedIndex;
               this.ctlEditServer.Cancelled += new EventHandler(ctlEditServer_CancelledEdit);
               this.ctlEditServer.Saved += new EventHandler(ctlEditServer_SavedEdit);
               this.ctlEditServer.Deleted += new EventHandler(ctlEditServer_DeletedEdit);
               this.ctlEditServer.Init();
               VisualStateManager.GoToState(this, "EditServer", true);

               ddl.SelectedItem = null;
            }
            
         }
      }
    

      #endregion

      #region Methods

      private void AddServerOption()
      {
          // Trial copies stop at one server; when Servers is null, the count check fails and the
          // editor opens.
          if ((App.ViewModel.License.IsTrial()) && (App.ViewModel.AppSettings.Servers != null) &&  (App.ViewModel.AppSettings.Servers.Count >= 1 ))
         {
            if (MessageBox.Show("Only one client can be added in Trial Mode. Press OK to purchase the full version from the Marketplace", "Trial Mode", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
               MarketplaceDetailTask market = new MarketplaceDetailTask();
               // The store page opens only if the user presses OK; in trial mode the editor is not
               // shown either way.
               market.ContentIdentifier = "TransmissionRemote7";
               market.ContentType = MarketplaceContentType.Applications;
               market.Show();
            }
         }
         else
         {
            _isEditing = true;
            ApplicationBar.IsVisible = false;
            // No index is set here, unlike the edit path, which passes the tapped row's position.
            ctlEditServer.ServerIndex = null;
            this.ctlEditServer.Cancelled += new EventHandler(ctlEditServer_Cancelled);
            this.ctlEditServer.Saved += new EventHandler(ctlEditServer_Saved);
            this.ctlEditServer.Init();
            VisualStateManager.GoToState(this, "EditServer", true);
         }
      }


      /// <summary>
      /// Does not open the editor: it only marks the page as editing and shows the HelperText
      /// state, so the next row tap in ddlServers_SelectionChanged opens that row for editing.
      /// </summary>
      private void EditServerOption()
      {
         ApplicationBar.IsVisible = false;
         _isEditing = true;
         VisualStateManager.GoToState(this, "HelperText", true);
      }

      #endregion
     

      void ctlEditServer_DeletedEdit(object sender, EventArgs e)
      {
         this.ctlEditServer.Cancelled -= ctlEditServer_CancelledEdit;
         this.ctlEditServer.Saved -= ctlEditServer_SavedEdit;
         this.ctlEditServer.Deleted -= ctlEditServer_DeletedEdit;
         _isEditing = false;
         this.ddlServers.ItemsSource = null;
         // The list is read again so the deleted server disappears.
         this.ddlServers.ItemsSource = App.ViewModel.AppSettings.Servers;
         VisualStateManager.GoToState(this, "Normal", true);
         ApplicationBar.IsVisible = true;
      }

      void ctlEditServer_SavedEdit(object sender, EventArgs e)
      {
         this.ctlEditServer.Cancelled -= ctlEditServer_CancelledEdit;
         this.ctlEditServer.Saved -= ctlEditServer_SavedEdit;
         this.ctlEditServer.Deleted -= ctlEditServer_DeletedEdit;
         _isEditing = false;
         this.ddlServers.ItemsSource = null;
         this.ddlServers.ItemsSource = App.ViewModel.AppSettings.Servers;
         VisualStateManager.GoToState(this, "Normal", true);
         ApplicationBar.IsVisible = true;
      }

      void ctlEditServer_CancelledEdit(object sender, EventArgs e)
      {
         this.ctlEditServer.Cancelled -= ctlEditServer_CancelledEdit;
         this.ctlEditServer.Saved -= ctlEditServer_SavedEdit;
         this.ctlEditServer.Deleted -= ctlEditServer_DeletedEdit;
         _isEditing = false;
         // A cancel leaves the server list unchanged, so no rebinding is done.
         VisualStateManager.GoToState(this, "Normal", true);
         ApplicationBar.IsVisible = true;
      }

      private void ApplicationBarIconButton_Click(object sender, EventArgs e)
      {
         this.AddServerOption();
      }

      private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
      {
         this.EditServerOption();
      }
      /// <summary>
      /// Shared by the selection handler, the add and edit paths and the back key; true means a tap
      /// edits a row instead of opening it.
      /// </summary>
      bool _isEditing = false;

      /// <summary>
      /// Base is never called, so AnimationPage's exit animation does not play when this page is
      /// left with the back key.
      /// </summary>
      protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
      {
         // While editing, the back key only leaves the editor: navigation is cancelled and both
         // handler sets are removed, since removing a handler that was never added has no effect.
         if (_isEditing)
         {
            e.Cancel = true;
            _isEditing = false;
            ctlEditServer.Cancelled -= ctlEditServer_Cancelled;
            ctlEditServer.Saved -= ctlEditServer_Saved;
            this.ctlEditServer.Cancelled -= ctlEditServer_CancelledEdit;
            this.ctlEditServer.Saved -= ctlEditServer_SavedEdit;
            this.ctlEditServer.Deleted -= ctlEditServer_DeletedEdit;
            VisualStateManager.GoToState(this, "Normal", true);
            ApplicationBar.IsVisible = true;
         }
      }
   }
}
