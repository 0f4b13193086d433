/*
 * Wraps marketplace licensing: IsTrial reports whether the app runs under a trial license, and
 * DoTrialMessage opens the app's store page only after the user confirms with OK.
 */
using Microsoft.Phone.Marketplace;
using System.Windows;
using Microsoft.Phone.Tasks;
namespace TransmissionRemote7.Helpers
{
   public class Trial
   {

      public bool IsTrial()
      {
         LicenseInformation li = new LicenseInformation();
         return li.IsTrial();        
      }

      public void DoTrialMessage()
      {

         // Cancel leaves everything unchanged; only OK launches the store page.
         if (MessageBox.Show("This feature is disabled in Trial Mode. Press OK to purchase the full version from the Marketplace", "Trial Mode", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
         {
            MarketplaceDetailTask market = new MarketplaceDetailTask();
            market.ContentIdentifier = "TransmissionRemote7";
            market.ContentType = MarketplaceContentType.Applications;
            market.Show();
         }
      }


   }
}
