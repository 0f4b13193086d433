// Stand-in for the phone: starts the app as the phone does (the manifest's start page, Launching, navigation)
// and takes touch input as typed commands, run on the UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TransmissionRemote7;

namespace PhoneHost
{
    public class CommandError : Exception
    {
        public CommandError(string message) : base(message) { }
    }

    public class Phone
    {
        public App App { get; }
        public bool Closed { get; private set; }
        public PhoneApplicationPage Page => App.RootFrame.Content;

        public Phone()
        {
            Dispatcher.Current = new Dispatcher();
            // Message boxes never wait for a tap here. Each OK/Cancel question gets
            // MessageBox.Answer at once; it starts at OK and changes with the answer command.
            MessageBox.Answer = MessageBoxResult.OK;
            XElement manifest = XElement.Load(typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml"));
            App = new App();
            Service(s => s.Launch());
            App.RootFrame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
            Pump(0);
        }

        // Runs one command, then what it queued on the UI thread; returns what it prints.
        // A mistyped command raises CommandError; an exception from the app's code is unhandled.
        public string Do(string line)
        {
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => i < w.Length ? w[i] : throw new CommandError(w[0] + ": an argument is missing");
            try
            {
                switch (w[0])
                {
                    case "show": return Show();
                    case "type":
                        object box = Find(Arg(1));
                        if (box is PasswordBox password) password.Password = w.Length > 2 ? w[2] : "";
                        else if (box is TextBox text) text.Text = w.Length > 2 ? w[2] : "";
                        else throw new CommandError(w[1] + " is not a text box");
                        break;
                    case "check":
                        string[] target = Arg(1).Split('/');
                        object found = target.Length == 1 ? Find(target[0]) : Tree(Item(target[0], target[1])).OfType<CheckBox>().FirstOrDefault();
                        if (!(found is CheckBox check) || !bool.TryParse(Arg(2), out bool value)) throw new CommandError("check NAME true|false");
                        check.IsChecked = value;
                        break;
                    case "tap": Tap(line.Trim().Substring(4).Trim()); break;
                    case "select":
                        var (list, index) = Index(Arg(1), Arg(2));
                        list.SelectedIndex = index;
                        break;
                    case "answer": MessageBox.Answer = Arg(1) == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel; break;
                    case "back":
                        var args = new CancelEventArgs();
                        Page.OnBackKeyPress(args);
                        if (!args.Cancel && App.RootFrame.CanGoBack) App.RootFrame.GoBack();
                        else if (!args.Cancel) Do("quit");
                        break;
                    // Only Deactivated is raised, and the current page stays in memory with no
                    // OnNavigatedFrom. The phone calls OnNavigatedFrom when the app is left and
                    // may end the process, so that reactivating builds the page again.
                    case "deactivate": Service(s => s.Deactivate()); break;
                    case "activate": Service(s => s.Activate()); break;
                    case "wait":
                        if (!double.TryParse(Arg(1), out double seconds)) throw new CommandError("wait SECONDS");
                        Pump(seconds);
                        break;
                    case "quit":
                        Service(s => s.Close());
                        Closed = true;
                        break;
                    default: throw new CommandError("unknown command: " + w[0]);
                }
            }
            catch (Exception e) when (!(e is CommandError))
            {
                App.Raise(e);
            }
            Pump(0);
            return "";
        }

        // Lets the UI thread run for so many seconds; with 0, until nothing is queued.
        public void Pump(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (Dispatcher.Current.RunOne(Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds))) { }
        }

        public bool Until(Func<bool> condition, double seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end) Dispatcher.Current.RunOne(50);
            return condition();
        }

        void Service(Action<PhoneApplicationService> raise)
        {
            foreach (PhoneApplicationService s in App.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) raise(s);
        }

        void Tap(string name)
        {
            object named = Named(Page).FirstOrDefault(n => n.Key == name).Value;
            if (named is Button button)
            {
                if (!Visible(button)) throw new CommandError(name + " is hidden");
                if (!button.IsEnabled) throw new CommandError(name + " is disabled");
                button.PerformClick();
                return;
            }
            ApplicationBarIconButton bar = Page.ApplicationBar?.Buttons.FirstOrDefault(b => b.Text == name);
            if (bar == null || !Page.ApplicationBar.IsVisible) throw new CommandError("no button " + name);
            bar.PerformClick();
        }

        // The page's named elements, and those of the user controls on it.
        static IEnumerable<KeyValuePair<string, object>> Named(FrameworkElement scope)
        {
            foreach (var n in scope.NameScope)
            {
                yield return n;
                if (n.Value is UserControl control && control.NameScope != null)
                    foreach (var inner in Named(control)) yield return inner;
            }
        }

        object Find(string name)
        {
            object found = Named(Page).FirstOrDefault(n => n.Key == name).Value ?? throw new CommandError("no element " + name);
            return Visible(found) ? found : throw new CommandError(name + " is hidden");
        }

        // Whether the element shows: neither it nor any element around it is Collapsed.
        static bool Visible(object element)
        {
            for (var e = element as FrameworkElement; e != null; e = e.Parent)
                if (e.Visibility == Visibility.Collapsed) return false;
            return true;
        }

        (ListBox List, int Index) Index(string name, string index)
        {
            if (!(Find(name) is ListBox list) || !int.TryParse(index, out int i) || i < 0 || i >= list.Shown.Count)
                throw new CommandError("no item " + index + " in " + name);
            return (list, i);
        }

        // The elements that a list's item shows, as its template makes them.
        FrameworkElement Item(string name, string index)
        {
            var (list, i) = Index(name, index);
            return list.ItemTemplate?.LoadContent(list.Shown[i]) ?? throw new CommandError(name + " has no item template");
        }

        static IEnumerable<FrameworkElement> Tree(FrameworkElement e)
        {
            return new[] { e }.Concat(e.Kids.SelectMany(Tree));
        }

        string Show()
        {
            var text = new StringBuilder("page " + Page.GetType().Name + " [" + Page.State + "]\n");
            foreach (var n in Named(Page).Where(n => Visible(n.Value)))
            {
                string value = Describe(n.Value);
                if (value != null) text.Append("  " + n.Key + ": " + value + (n.Value is Control c && !c.IsEnabled ? " (disabled)" : "") + "\n");
                if (n.Value is ListBox list)
                    for (int i = 0; i < list.Shown.Count; i++)
                        text.Append("    [" + i + "] " + (list.ItemTemplate == null ? list.Shown[i].ToString()
                            : string.Join(" | ", Tree(Item(n.Key, i.ToString())).Select(Describe).Where(d => d != null))) + "\n");
            }
            if (Page.ApplicationBar != null && Page.ApplicationBar.IsVisible)
                text.Append("  app bar: " + string.Join(", ", Page.ApplicationBar.Buttons.Select(b => b.Text)) + "\n");
            return text.ToString();
        }

        static string Describe(object o)
        {
            switch (o)
            {
                case TextBox box: return "\"" + box.Text + "\"";
                case PasswordBox box: return new string('*', box.Password.Length);
                case TextBlock block: return block.Text;
                case CheckBox check: return (check.IsChecked == true ? "[x]" : "[ ]") + (check.Content == null ? "" : " " + check.Content);
                case Button button: return "(" + button.Content + ")";
                case ListBox list: return list.Shown.Count + " items";
                case UserControl control: return control.GetType().Name + " [" + control.State + "]";
                default: return null;
            }
        }
    }
}
