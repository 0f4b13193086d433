// Stand-in for Silverlight's XAML loading (Application.LoadComponent): builds the element tree of a XAML file
// embedded in the app's assembly.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] contentProperties = { "Content", "Children", "Items", "Buttons" };
        static readonly Dictionary<string, uint> colors = new Dictionary<string, uint> { ["Transparent"] = 0x00FFFFFF, ["Black"] = 0xFF000000, ["White"] = 0xFFFFFFFF };

        // A XAML file embedded in the assembly, by the file name that ends its path; null where there is none.
        internal static IO.Stream Resource(Assembly assembly, string path)
        {
            return assembly.GetManifestResourceStream(path.Substring(path.LastIndexOf('/') + 1));
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            XElement root = XElement.Load(Resource(component.GetType().Assembly, resourceLocator.OriginalString));
            if (component is FrameworkElement element) element.NameScope = new Dictionary<string, object>();
            Apply(component, root, component);
        }

        // Creates an element by its CLR type; the root object takes its names and events (none in a template).
        internal static object Create(XElement e, object root)
        {
            string ns = e.Name.NamespaceName;
            Type type = ns.StartsWith("clr-namespace:")
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns.Substring(14).Split(';')[0] + "." + e.Name.LocalName)).First(t => t != null)
                : typeof(Xaml).Assembly.GetTypes().First(t => t.Namespace.StartsWith("System.Windows") && t.Name == e.Name.LocalName);
            if (type == typeof(DataTemplate)) return new DataTemplate { Content = e.Elements().First() };
            object o = Activator.CreateInstance(type);
            Apply(o, e, root);
            return o;
        }

        static void Apply(object o, XElement e, object root)
        {
            foreach (XAttribute a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = a.Name.LocalName, value = a.Value;
                if (a.Name == X + "Name")
                {
                    if (root is FrameworkElement scope) scope.NameScope[value] = o;
                    if (o is FrameworkElement named) named.Name = value;
                    continue;
                }
                if (a.Name.Namespace != XNamespace.None) continue;
                EventInfo ev = o.GetType().GetEvent(name);
                if (ev != null && root != null)
                {
                    ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, root, value));
                    continue;
                }
                PropertyInfo p = Property(o, name);
                if (p == null) continue;
                if (value.StartsWith("{Binding"))
                    ((FrameworkElement)o).Bind(p, value.Trim('{', '}').Substring(8).Split(',')[0].Trim(), value.Contains("Mode=TwoWay"));
                else if (value.StartsWith("{StaticResource"))
                    p.SetValue(o, Application.Current.Resources[value.Trim('{', '}').Split(' ')[1]]);
                else
                    p.SetValue(o, Convert(value, p.PropertyType));
            }
            foreach (XElement c in e.Elements())
            {
                if (!c.Name.LocalName.Contains('.'))
                {
                    // The content property is the first name from a fixed list that the object
                    // has. Silverlight reads it from ContentPropertyAttribute instead.
                    Add(o, contentProperties.Select(n => Property(o, n)).First(p => p != null), Create(c, root));
                    continue;
                }
                // A property element; the visual states go to the root control, other attached ones (grid rows) are left out.
                if (c.Name.LocalName == "VisualStateManager.VisualStateGroups" && root is Control control)
                    control.States = c.Descendants().Where(s => s.Name.LocalName == "VisualState").ToDictionary(s => (string)s.Attribute(X + "Name"),
                        s => s.Descendants().Where(a => a.Name.LocalName == "ObjectAnimationUsingKeyFrames" && (string)a.Attribute("Storyboard.TargetProperty") == "(UIElement.Visibility)")
                            .Select(a => ((string)a.Attribute("Storyboard.TargetName"), (Visibility)Convert(a.Descendants().Last().Value, typeof(Visibility)))).ToList());
                PropertyInfo p = Property(o, c.Name.LocalName.Split('.')[1]);
                if (p != null)
                    foreach (XElement v in c.Elements()) Add(o, p, Create(v, root));
            }
        }

        static PropertyInfo Property(object o, string name)
        {
            return o.GetType().GetProperties().FirstOrDefault(p => p.Name == name);
        }

        static void Add(object o, PropertyInfo p, object child)
        {
            if (p.GetValue(o) is IList list) list.Add(child);
            else p.SetValue(o, child);
            if (o is FrameworkElement parent && child is FrameworkElement element) parent.AddChild(element);
        }

        static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(Uri)) return new Uri(value, UriKind.RelativeOrAbsolute);
            if (type == typeof(object)) return value;
            if (!typeof(Brush).IsAssignableFrom(type)) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Only three colour names are known here, while Silverlight knows all its named
            // colours.
            uint argb = colors.TryGetValue(value, out uint named) ? named : uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber);
            return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        }
    }
}
