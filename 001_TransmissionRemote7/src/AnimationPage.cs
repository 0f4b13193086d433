 /*
  * Base page that plays a swing-and-fade transition on the element named gridMain. On arrival it
  * turns in from a tilted plane projection and fades to full opacity. On leaving it turns to 90
  * degrees and fades out. Derived pages call Navigate or GoBack instead of using the
  * NavigationService directly: these start the exit animation and attach a one-shot
  * ExitAnimationDone handler that does the real navigation once the storyboard completes. The page
  * also picks a light or dark background image for the element named gridLayout, and derived XAML
  * must define both named grids.
  */
 using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System;
namespace TransmissionRemote7
{
   public class AnimationPage : PhoneApplicationPage
   {
      /// <summary>
      /// Raised from sb_Completed when an exit storyboard finishes; Navigate and GoBack hook it so
      /// the actual navigation waits until then.
      /// </summary>
      public event EventHandler ExitAnimationDone;
      private void PrepareGrid(Grid LayoutRoot)
      {

         // The projection is created only once, so its initial tilt applies only before the first
         // animation; later calls keep whatever angle the last storyboard left.
         if (LayoutRoot.Projection == null)
         {
            PlaneProjection projection = new PlaneProjection();
            // Rotating about the left edge (X = 0) makes the page swing like a door; 77 degrees
            // leaves it nearly edge-on, so the enter animation turns it in toward 0.
            projection.CenterOfRotationX = 0;
            projection.RotationY = 77;
            LayoutRoot.Projection = projection;
         }
      }

      public void DoBackAnimation()
      {
         // FindName returns null when no element is named gridMain, and PrepareGrid would then
         // throw, so every derived page needs that name.
         Grid LayoutRoot = FindName("gridMain") as Grid;
         PrepareGrid(LayoutRoot);

         Storyboard sb = new Storyboard();
         // Ease-in with exponent 6 keeps most of the motion in the last part of the 300 ms, so the
         // page lingers before snapping to 90 degrees, where it is edge-on and not visible.
         DoubleAnimation da = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(300), To = 90, EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn, Exponent = 6 } };
         Storyboard.SetTarget(da, LayoutRoot);
         Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.Projection).(PlaneProjection.RotationY)")); sb.Children.Add(da);


         DoubleAnimation opacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(300), To = 0 };
         Storyboard.SetTarget(opacity, LayoutRoot);
         Storyboard.SetTargetProperty(opacity, new PropertyPath("(UIElement.Opacity)")); sb.Children.Add(opacity);

         // Each call makes a fresh storyboard and Completed subscription, so every exit animation
         // raises ExitAnimationDone once when it ends.
         sb.Completed += new EventHandler(sb_Completed);
         sb.Begin();


      }

      public void DoEnterAnimation()
      {

         Grid LayoutRoot = FindName("gridMain") as Grid;
         PrepareGrid(LayoutRoot);

         Storyboard sb = new Storyboard();

         // Animates from the current angle (77 on first arrival) to 0 over 500 ms while opacity
         // rises from its current value to 1; there is no Completed handler, so nothing waits for
         // this.
         DoubleAnimation da = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(500), To = 0, EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn, Exponent = 6 } };
         Storyboard.SetTarget(da, LayoutRoot);
         Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.Projection).(PlaneProjection.RotationY)")); sb.Children.Add(da);


         DoubleAnimation opacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(500), To = 1 };
         Storyboard.SetTarget(opacity, LayoutRoot);
         Storyboard.SetTargetProperty(opacity, new PropertyPath("(UIElement.Opacity)")); sb.Children.Add(opacity);

         sb.Begin();
      }

      void sb_Completed(object sender, EventArgs e)
      {
         if (ExitAnimationDone != null)
         {
            ExitAnimationDone(this, new EventArgs());
         }
      }

      protected override void OnNavigatedTo(NavigationEventArgs e)
      {
         // The background is set before the enter animation starts, so the image is already in
         // place while the page swings in.
         SetBackground();
         DoEnterAnimation();
         base.OnNavigatedTo(e);
      }

      protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
      {
         // Nothing here sets e.Cancel, so unless a derived page cancels it, the back navigation
         // goes ahead alongside the animation.
         DoBackAnimation();
         base.OnBackKeyPress(e);
      }




      /// <summary>
      /// Target of a pending Navigate call; held until the exit animation ends, then cleared.
      /// </summary>
      string _currentUri = null;




     

      protected void Navigate(string URI)
      {
         _currentUri = URI;
         // The handler removes itself when it runs, so each Navigate call navigates once; removing
         // with a new delegate works because delegates with the same target and method compare
         // equal.
         this.ExitAnimationDone += new EventHandler(AnimationPage_ExitAnimationDoneNavigate);
         this.DoBackAnimation();


      }

      protected void GoBack()
      {
        
         // When there is no back entry, nothing is animated and no navigation happens.
         if (this.NavigationService.CanGoBack)
         {
            this.ExitAnimationDone += new EventHandler(AnimationPage_ExitAnimationDoneBack);
            this.DoBackAnimation();
         }
      }


      void AnimationPage_ExitAnimationDoneNavigate(object sender, EventArgs e)
      {
         this.ExitAnimationDone -= new EventHandler(AnimationPage_ExitAnimationDoneNavigate);
         if (_currentUri != null)
         {
            // RelativeOrAbsolute accepts page paths such as /MainPage.xaml?sid=0 as well as
            // absolute URIs.
            this.NavigationService.Navigate(new Uri( _currentUri, UriKind.RelativeOrAbsolute ));
            _currentUri = null;
         }
      }

      void AnimationPage_ExitAnimationDoneBack(object sender, EventArgs e)
      {            
          this.ExitAnimationDone -= new EventHandler(AnimationPage_ExitAnimationDoneBack);
          this.NavigationService.GoBack();
         
        
      }

     
      private void SetBackground()
      {
          Grid gridLayout = this.FindName("gridLayout") as Grid;
         // The theme's PhoneBackgroundColor resource is compared as text with opaque white; a
         // white background picks the light image, and any other colour picks the dark one.
         if (gridLayout.Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF")
         {
            ImageBrush ib = new ImageBrush();
            ImageSourceConverter isc = new ImageSourceConverter();
            ib.ImageSource = (ImageSource)isc.ConvertFromString("Images/Background_Light.png"); ib.Stretch = Stretch.UniformToFill;
            gridLayout.Background = ib;
         }
         else
         {
            ImageBrush ib = new ImageBrush();
            ImageSourceConverter isc = new ImageSourceConverter();
            ib.ImageSource = (ImageSource)isc.ConvertFromString("Images/Background_Dark.png"); ib.Stretch = Stretch.UniformToFill;
            gridLayout.Background = ib;
         }
      }

  
   }
}
