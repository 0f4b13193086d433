// Stand-in for the Silverlight runtime of Windows Phone 7 (System.Windows and its namespaces):
// only the types and members that the app and its XAML use, run headless on one UI thread.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }

        internal void Raise(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            // An exception left unhandled is rethrown to the code that is running it, a Do or Pump
            // call. On the phone it would end the app.
            if (!args.Handled) ExceptionDispatchInfo.Throw(e);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    // Theme resources of the dark theme, found through any element's Resources.
    public class ResourceDictionary : Dictionary<object, object>
    {
        static readonly Dictionary<object, object> theme = new Dictionary<object, object>
        {
            ["PhoneBackgroundColor"] = Color.FromArgb(255, 0, 0, 0),
            ["PhoneBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)),
        };

        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) || theme.TryGetValue(key, out value) ? value : null; }
        }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { OK, Cancel }

    public static class MessageBox
    {
        // How OK/Cancel questions are answered: PhoneHost's "answer" command, or a test.
        internal static MessageBoxResult Answer = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Nothing blocks here: the text goes to Screen and the result comes back at once. The
            // phone's MessageBox.Show waits for the user.
            Screen.Write("MessageBox: " + caption + ": " + messageBoxText);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }

    // What the phone showed besides the page: message boxes and tasks.
    internal static class Screen
    {
        internal static readonly List<string> Lines = new List<string>();
        internal static Action<string> Printed;

        internal static void Write(string line)
        {
            lock (Lines) Lines.Add(line);
            Printed?.Invoke(line);
        }
    }

    // Goes to a state at once: what the old state set returns to its base value, then the new state's values apply.
    public static class VisualStateManager
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            foreach (var set in control.Animated) set.Key.Visibility = set.Value;
            control.Animated.Clear();
            if (control.States != null && control.States.TryGetValue(stateName, out var setters))
                foreach (var (target, value) in setters)
                {
                    var element = (UIElement)control.FindName(target);
                    control.Animated[element] = element.Visibility;
                    element.Visibility = value;
                }
            // A state name that no storyboard declares still becomes the State and gives true.
            // Silverlight's GoToState returns false for a state it can't find.
            control.State = stateName;
            return true;
        }
    }

    public class VisualStateGroup : DependencyObject { }
    public class VisualState : DependencyObject { }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = Dispatcher.Current;
    }

    public enum Visibility { Visible, Collapsed }

    public class UIElement : DependencyObject
    {
        public Projection Projection { get; set; }
        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;
        internal readonly List<FrameworkElement> Kids = new List<FrameworkElement>();
        readonly List<(Reflection.PropertyInfo Target, string Path, bool TwoWay)> bindings = new List<(Reflection.PropertyInfo, string, bool)>();
        object dataContext;

        public string Name { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event RoutedEventHandler Loaded;

        // Inherited from the parent unless set here; setting it updates the bindings below.
        public object DataContext
        {
            get { return dataContext ?? Parent?.DataContext; }
            set { dataContext = value; Refresh(); }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
                if (e.NameScope != null) return e.NameScope.TryGetValue(name, out object found) ? found : null;
            return null;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void AddChild(FrameworkElement child)
        {
            child.Parent = this;
            Kids.Add(child);
            child.Refresh();
        }

        internal void Bind(Reflection.PropertyInfo target, string path, bool twoWay)
        {
            bindings.Add((target, path, twoWay));
            Refresh();
        }

        void Refresh()
        {
            object source = DataContext;
            foreach (var b in bindings)
            {
                // A binding reads the one property named by its whole path, and only when this
                // element's or an outer element's DataContext is set. Silverlight also follows
                // dotted paths and listens for INotifyPropertyChanged, which this stub ignores.
                object value = source?.GetType().GetProperty(b.Path)?.GetValue(source);
                b.Target.SetValue(this, b.Target.PropertyType == typeof(string) ? value?.ToString() : value);
            }
            foreach (FrameworkElement kid in Kids) kid.Refresh();
        }

        // A TwoWay binding writes a changed value back to its source.
        protected void WriteBack(string property, object value)
        {
            foreach (var b in bindings.Where(b => b.TwoWay && b.Target.Name == property))
                DataContext?.GetType().GetProperty(b.Path)?.SetValue(DataContext, value);
        }
    }

    public class PropertyPath
    {
        /// <summary>
        /// The path is ignored here, while Silverlight's PropertyPath keeps it in its Path
        /// property.
        /// </summary>
        public PropertyPath(string path) { }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    // The one UI thread: whoever pumps runs the queued delegates, one at a time, in order.
    public class Dispatcher
    {
        internal static Dispatcher Current = new Dispatcher();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        internal bool RunOne(int millisecondsTimeout)
        {
            if (!queue.TryTake(out Action a, millisecondsTimeout)) return false;
            try
            {
                a();
            }
            catch (Exception e)
            {
                Application.Current.Raise(e);
            }
            return true;
        }
    }

    public class DispatcherTimer
    {
        global::System.Threading.Timer timer;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Dispatcher d = Dispatcher.Current;
            global::System.Threading.Timer t = null;
            t = new global::System.Threading.Timer(_ => d.BeginInvoke(() => { if (timer == t) Tick?.Invoke(this, EventArgs.Empty); }));
            timer = t;
            t.Change(Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack => frame.CanGoBack;

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public enum Stretch { UniformToFill }

    public class ImageSource : DependencyObject
    {
        internal string Uri;
    }

    public class ImageSourceConverter
    {
        public object ConvertFromString(string text)
        {
            return new ImageSource { Uri = text };
        }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class Projection : DependencyObject { }

    public class PlaneProjection : Projection
    {
        public double CenterOfRotationX { get; set; }
        public double RotationY { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct Duration
    {
        /// <summary>
        /// The time span is dropped, so a Duration here holds no length. Silverlight's Duration
        /// keeps the TimeSpan.
        /// </summary>
        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration();
        }
    }

    public interface IEasingFunction { }
    public enum EasingMode { EaseIn }

    public class ExponentialEase : IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
        public double Exponent { get; set; }
    }

    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }
    }

    // Runs at once, without visual effect: Completed comes on the UI thread.
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        public event EventHandler Completed;

        /// <summary>
        /// Both setters ignore their arguments. In Silverlight they attach the target and the
        /// property to the timeline.
        /// </summary>
        public static void SetTarget(Timeline timeline, DependencyObject target) { }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { }

        public void Begin()
        {
            Dispatcher.BeginInvoke(() => Completed?.Invoke(this, EventArgs.Empty));
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
    }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Documents
{
    public class Inline { }
}
