/*
 * Edits one entry of the shared RSS feed list in App.ViewModel.AppSettings, where SelectedRSS
 * picks an existing feed by index, or is null for a new one. Init fills the text boxes and wires
 * the buttons. Save and Delete change the list and persist it through SaveAppSettings, then raise
 * Saved or Deleted, while Cancel only raises Cancelled, so the host can close the editor. The
 * constructor runs Init while SelectedRSS is still null, so a host must set SelectedRSS and call
 * Init again to load an existing feed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TransmissionRemote7.ViewModels;
 
namespace TransmissionRemote7
{
   public partial class RSSSelect : UserControl
   {
      public event EventHandler Saved;
      public event EventHandler Cancelled;
      public event EventHandler Deleted;
      public int? SelectedRSS { get; set; }

      public RSSSelect()
      {
         InitializeComponent();
         this.Init();

      }

      public void Init()
      {
         // Removing the handlers first keeps repeated Init calls from attaching each click handler
         // twice, which would save or delete twice per tap.
         btnSave.Click -= btnSave_Click;
         btnCancel.Click -= btnCancel_Click;
         btnDelete.Click -= btnDelete_Click;
         BindHandlers();
         BindData();
      }

      private void BindData()
      {
          if (this.SelectedRSS != null)
         {
             
                txtFriendlyName.Text = App.ViewModel.AppSettings.RssFeeds[(int)SelectedRSS].FriendlyName;
                txtURL.Text = App.ViewModel.AppSettings.RssFeeds[(int)SelectedRSS].URL;

         }
         else
         {
            txtFriendlyName.Text = "";
            txtURL.Text = "";
         }
      }

      private void BindHandlers()
      {

         btnSave.Click += new RoutedEventHandler(btnSave_Click);
         btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
         btnDelete.Click += new RoutedEventHandler(btnDelete_Click);
         // Delete is offered only when an existing feed is being edited, since a new feed has
         // nothing in the list to remove.
         btnDelete.IsEnabled = this.SelectedRSS != null;
      }

      #region Events

      void btnDelete_Click(object sender, RoutedEventArgs e)
      {
         if (MessageBox.Show("Are you sure you want to delete this RSS Feed?", "Confirm Delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
         {
            if (App.ViewModel.AppSettings.RssFeeds != null)
            {
               App.ViewModel.AppSettings.RssFeeds.RemoveAt((int)this.SelectedRSS);
               App.ViewModel.SaveAppSettings();

               if (Deleted != null)
               {
                  Deleted(this, null);
               }

            }

         }
      }

      void btnCancel_Click(object sender, RoutedEventArgs e)
      {
         if (Cancelled != null)
         {
            Cancelled(this, null);
         }         
      }

      void btnSave_Click(object sender, RoutedEventArgs e)
      {
         if (App.ViewModel.AppSettings.RssFeeds == null)
         {
            App.ViewModel.AppSettings.RssFeeds = new List<RssFeed>();
         }

         // An existing feed is changed in place as the stored object, so only a new feed needs
         // adding to the list below.
         RssFeed oFeed = (this.SelectedRSS != null) ? App.ViewModel.AppSettings.RssFeeds[(int)SelectedRSS] : new RssFeed();
         oFeed.FriendlyName = txtFriendlyName.Text;
         oFeed.URL = txtURL.Text;

         if (this.SelectedRSS == null)
         {
            App.ViewModel.AppSettings.RssFeeds.Add(oFeed);
         }
         App.ViewModel.SaveAppSettings();

         if (Saved != null)
         {
            Saved(this, null);
         }
      }

      #endregion
    
   }
}
