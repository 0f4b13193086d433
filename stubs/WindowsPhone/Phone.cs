// Stand-in for the Windows Phone 7 SDK's Microsoft.Phone assemblies: pages and their frame, the application bar,
// the application service's lifetime events, the Marketplace licence and task, and network information.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    // Navigates to the page whose XAML file the URI names; going back returns to the same page instance.
    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public PhoneApplicationPage Content { get; private set; }
        public bool CanGoBack => backStack.Count > 0;

        /// <summary>
        /// Navigation runs at once here, so OnNavigatedFrom, OnNavigatedTo, Loaded and Navigated
        /// all come before Navigate returns. Silverlight's frame navigates asynchronously.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            var assembly = Application.Current.GetType().Assembly;
            Stream xaml = Xaml.Resource(assembly, parts[0]);
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            string type = XElement.Load(xaml).Attribute(Xaml.X + "Class").Value;
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(type));
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
                page.NavigationContext.QueryString[pair.Split('=')[0]] = Uri.UnescapeDataString(pair.Split('=')[1]);
            if (Content != null) backStack.Push(Content);
            Show(page);
            return true;
        }

        public void GoBack()
        {
            Show(backStack.Pop());
        }

        void Show(PhoneApplicationPage page)
        {
            // Every NavigationEventArgs here is empty, while Silverlight's carry the Uri and the
            // page content.
            Content?.OnNavigatedFrom(new NavigationEventArgs());
            Content = page;
            page.OnNavigatedTo(new NavigationEventArgs());
            page.RaiseLoaded();
            Navigated?.Invoke(this, new NavigationEventArgs());
        }
    }

    public class Pivot : ItemsControl
    {
        public string Title { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;

        internal void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    // Raises the application's lifetime events when the host does.
    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void Activate() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void Deactivate() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The Marketplace's licence: the app is unpaid; only a test's own call sets Paid.
    public class LicenseInformation
    {
        internal static bool Paid;

        public bool IsTrial()
        {
            return !Paid;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications }

    // Shows that the Marketplace page would open; no store is reached.
    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Screen.Write("Marketplace: " + ContentType + " " + ContentIdentifier);
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { Wireless80211, MobileBroadbandGsm, MobileBroadbandCdma }

    // The device's connection: wifi, unless a test puts it on mobile broadband.
    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType { get; internal set; }
    }
}
