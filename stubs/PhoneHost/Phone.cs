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
            MessageBox.Answer = MessageBoxResult.OK;
            XElement manifest = XElement.Load(typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml"));
            App = new App();
            Service(s => s.Launch());
            App.RootFrame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
            Pump(0);
        }

        // Runs one command, then what it queued on the UI thread; returns what it prints.
        public string Do(string line)
        {
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Trim().Substring(w[0].Length).Trim();
            try
            {
                switch (w[0])
                {
                    case "show": return Show();
                    case "type":
                        object box = Find(w[1]);
                        if (box is PasswordBox password) password.Password = w.Length > 2 ? w[2] : "";
                        else ((TextBox)box).Text = w.Length > 2 ? w[2] : "";
                        break;
                    case "check":
                        string[] target = w[1].Split('/');
                        CheckBox check = target.Length == 1 ? (CheckBox)Find(w[1])
                            : Tree(Item((ListBox)Find(target[0]), int.Parse(target[1]))).OfType<CheckBox>().First();
                        check.IsChecked = bool.Parse(w[2]);
                        break;
                    case "tap": Tap(rest); break;
                    case "select": ((ListBox)Find(w[1])).SelectedIndex = int.Parse(w[2]); break;
                    case "answer": MessageBox.Answer = w[1] == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel; break;
                    case "back":
                        var args = new CancelEventArgs();
                        Page.OnBackKeyPress(args);
                        if (!args.Cancel && App.RootFrame.CanGoBack) App.RootFrame.GoBack();
                        else if (!args.Cancel) Do("quit");
                        break;
                    case "deactivate": Service(s => s.Deactivate()); break;
                    case "activate": Service(s => s.Activate()); break;
                    case "wait": Pump(double.Parse(w[1])); break;
                    case "quit":
                        Service(s => s.Close());
                        Closed = true;
                        break;
                    default: throw new CommandError("unknown command: " + w[0]);
                }
            }
            catch (Exception e) when (!(e is CommandError) && !(e is FormatException))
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
            object found = Named(Page).FirstOrDefault(n => n.Key == name).Value;
            return found ?? throw new CommandError("no element " + name);
        }

        static FrameworkElement Item(ListBox list, int index)
        {
            return list.ItemTemplate.LoadContent(list.Shown[index]);
        }

        static IEnumerable<FrameworkElement> Tree(FrameworkElement e)
        {
            return new[] { e }.Concat(e.Kids.SelectMany(Tree));
        }

        string Show()
        {
            var text = new StringBuilder("page " + Page.GetType().Name + " [" + Page.State + "]\n");
            foreach (var n in Named(Page))
            {
                string value = Describe(n.Value);
                if (value != null) text.Append("  " + n.Key + ": " + value + (n.Value is Control c && !c.IsEnabled ? " (disabled)" : "") + "\n");
                if (n.Value is ListBox list)
                    for (int i = 0; i < list.Shown.Count; i++)
                        text.Append("    [" + i + "] " + (list.ItemTemplate == null ? list.Shown[i].ToString()
                            : string.Join(" | ", Tree(Item(list, i)).Select(Describe).Where(d => d != null))) + "\n");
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
