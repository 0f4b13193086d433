using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TransmissionRemote7.ViewModels;

namespace TransmissionRemote7
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        private static MainViewModel viewModel = null;

        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            //reload settings from disk
            ViewModel.License = new TransmissionRemote7.Helpers.Trial();
            // Each file name must match the one written in Application_Deactivated, or the saved
            // state is not found on reactivation.
            ViewModel.AppSettings = ViewModels.Generic.Load<TransmissionRemote7.ViewModels.SettingsModel>("AppSettings.xml");
            ViewModel.TransmissionSettings = ViewModels.Generic.Load<TransmissionWebLib7.Data.TorrentSessionResponse.Arguments>("TransmissionSettings.xml");
            // All three values are replaced on every activation, even when the in-memory instance
            // survived, so the view model shows what was last saved.
            ViewModel.TorrentInfo = ViewModels.Generic.Load<TransmissionWebLib7.Data.Torrent[]>("TorrentInfo.xml");
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            //save settings to disk
            if (ViewModel.AppSettings != null)
            {
                ViewModels.Generic.Save<TransmissionRemote7.ViewModels.SettingsModel>("AppSettings.xml", ViewModel.AppSettings);
            }

            // A null value is not written, so whatever file of that name was saved earlier stays
            // as it is and is loaded on the next activation.
            if (ViewModel.TransmissionSettings != null)
            {
                ViewModels.Generic.Save<TransmissionWebLib7.Data.TorrentSessionResponse.Arguments>("TransmissionSettings.xml", ViewModel.TransmissionSettings);
            }

            if (ViewModel.TorrentInfo != null)
            {
                ViewModels.Generic.Save<TransmissionWebLib7.Data.Torrent[]>("TorrentInfo.xml", ViewModel.TorrentInfo);
            }
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Without a debugger nothing happens and e.Handled stays false, so the runtime's
            // default handling of the exception applies.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The handler removes itself, so RootVisual is set only after the first navigation
            // completes, which keeps the splash screen up until a page exists.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            //// Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        public static MainViewModel ViewModel
        {
            get
            {
                // Created on first access and kept for the life of the process; Activated and
                // Deactivated always work on this one instance.
                if (viewModel == null)
                    viewModel = new MainViewModel();
                return viewModel;
            }
        }
        #endregion
    }
}
