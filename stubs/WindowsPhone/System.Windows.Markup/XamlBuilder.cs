/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone's XAML handling): the
 * builder behind XamlReader and LoadComponent. It makes the object of each element, converts
 * attribute text to property values, evaluates StaticResource and Binding, fills
 * property elements, collections and content properties, keeps x:Name and x:Key, hooks events
 * to the component's methods and keeps DataTemplates as XAML text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal sealed class XamlBuilder
    {
        const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes", "System.Windows.Documents"
        };

        // Type name, then the property that takes its child elements.
        static readonly string[] ContentProperties =
        {
            "Panel", "Children", "ContentControl", "Content", "UserControl", "Content", "Storyboard", "Children"
        };

        readonly object _component;
        readonly List<ResourceDictionary> _outerScope;
        readonly List<object> _stack = new List<object>();
        object _root;

        internal XamlBuilder(object component, List<ResourceDictionary> outerScope)
        {
            _component = component;
            _outerScope = outerScope ?? new List<ResourceDictionary>();
            Names = new Dictionary<string, object>();
        }

        internal Dictionary<string, object> Names { get; private set; }

        internal object Build(XElement e, object target)
        {
            // Members are those of the type the XAML names, also on a component of a derived type.
            Type type = ResolveType(e.Name);
            object obj = target ?? Activator.CreateInstance(type);
            if (_root == null)
            {
                _root = obj;
            }
            Timeline timeline = obj as Timeline;
            if (timeline != null)
            {
                timeline.NameScopeRoot = _root as FrameworkElement;
            }
            foreach (XAttribute a in e.Attributes())
            {
                SetAttribute(obj, e, a);
            }
            DataTemplate template = obj as DataTemplate;
            if (template != null)
            {
                KeepTemplate(template, e);
                return obj;
            }
            _stack.Add(obj);
            List<XElement> content = new List<XElement>();
            foreach (XElement child in e.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    content.Add(child);
                    continue;
                }
                Type owner = ResolveType(child.Name.Namespace + child.Name.LocalName.Substring(0, dot));
                Fill(obj, owner, child.Name.LocalName.Substring(dot + 1), new List<XElement>(child.Elements()), child.Value.Trim());
            }
            string text = "";
            foreach (XNode node in e.Nodes())
            {
                XText t = node as XText;
                text += t != null ? t.Value : "";
            }
            text = text.Trim();
            if (content.Count > 0 || text.Length > 0)
            {
                string name = content.Count == 0 && FindProperty(type, "Text") != null ? "Text" : ContentPropertyOf(type);
                Fill(obj, type, name, content, text);
            }
            _stack.RemoveAt(_stack.Count - 1);
            return obj;
        }

        // Sets property name (of owner when it is attached) from child elements or, without any, from text.
        void Fill(object obj, Type owner, string name, List<XElement> children, string text)
        {
            if (children.Count == 0)
            {
                if (text.Length > 0)
                {
                    SetProperty(obj, owner, name, text);
                }
                return;
            }
            PropertyInfo p = owner == null || owner.IsInstanceOfType(obj) ? FindProperty(owner ?? obj.GetType(), name) : null;
            object current = p != null && p.GetGetMethod() != null ? p.GetValue(obj, null) : null;
            if (current is IEnumerable && !(current is string)
                && (p.GetSetMethod() == null || children.Count > 1 || !p.PropertyType.IsAssignableFrom(ResolveType(children[0].Name))))
            {
                AddItems(current, children);
                return;
            }
            SetProperty(obj, owner, name, Build(children[0], null));
        }

        // Adds each child to a collection (by its Add method) or to a ResourceDictionary (by x:Key or x:Name).
        void AddItems(object collection, List<XElement> children)
        {
            foreach (XElement child in children)
            {
                object item = Build(child, null);
                ResourceDictionary resources = collection as ResourceDictionary;
                if (resources != null)
                {
                    XAttribute key = child.Attribute(XamlNs + "Key") ?? child.Attribute(XamlNs + "Name");
                    if (key == null)
                    {
                        throw new InvalidOperationException("A resource needs an x:Key: " + child.Name.LocalName);
                    }
                    resources[key.Value] = item;
                    continue;
                }
                bool added = false;
                foreach (MethodInfo m in collection.GetType().GetMethods())
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (!added && m.Name == "Add" && ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(item))
                    {
                        m.Invoke(collection, new object[] { item });
                        added = true;
                    }
                }
            }
        }

        void SetAttribute(object obj, XElement e, XAttribute a)
        {
            string local = a.Name.LocalName;
            if (a.IsNamespaceDeclaration || (a.Name.Namespace == XamlNs && local != "Name"))
            {
                return;
            }
            if (local == "Name" && (a.Name.Namespace == XamlNs || a.Name.Namespace == XNamespace.None))
            {
                Names[a.Value] = obj;
                FrameworkElement fe = obj as FrameworkElement;
                if (fe != null)
                {
                    fe.Name = a.Value;
                }
                return;
            }
            int dot = local.IndexOf('.');
            if (dot < 0 && a.Name.Namespace != XNamespace.None)
            {
                return;
            }
            if (dot < 0)
            {
                EventInfo ev = obj.GetType().GetEvent(local);
                if (ev != null)
                {
                    Hook(obj, ev, a.Value);
                    return;
                }
                SetProperty(obj, ResolveType(e.Name), local, Evaluate(a.Value));
                return;
            }
            XNamespace ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
            SetProperty(obj, ResolveType(ns + local.Substring(0, dot)), local.Substring(dot + 1), Evaluate(a.Value));
        }

        // Handlers are instance methods of the component, public or not, with compatible parameters.
        void Hook(object obj, EventInfo ev, string handler)
        {
            if (_component == null)
            {
                throw new InvalidOperationException("Event " + ev.Name + " in XAML needs a component (XamlReader.Load has none).");
            }
            for (Type t = _component.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(handler, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, _component, m));
                    return;
                }
            }
            throw new InvalidOperationException("No method " + handler + " on " + _component.GetType().Name + ".");
        }

        // CLR setter when there is one (wrapper logic runs), else the static SetX of an attached
        // property's owner, else the dependency property; a Binding becomes a binding on the property.
        static void SetProperty(object obj, Type owner, string name, object value)
        {
            Type lookup = owner ?? obj.GetType();
            BindingBase binding = value as BindingBase;
            if (binding != null)
            {
                BindingOperations.SetBinding((DependencyObject)obj, FindDependencyProperty(lookup, name), binding);
                return;
            }
            if (owner == null || owner.IsInstanceOfType(obj))
            {
                PropertyInfo p = FindProperty(lookup, name);
                if (p != null && p.GetSetMethod() != null)
                {
                    p.SetValue(obj, Coerce(value, p.PropertyType), null);
                    return;
                }
            }
            MethodInfo set = owner == null ? null : owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            if (set != null && set.GetParameters().Length == 2)
            {
                set.Invoke(null, new object[] { obj, Coerce(value, set.GetParameters()[1].ParameterType) });
                return;
            }
            DependencyProperty dp = FindDependencyProperty(lookup, name);
            ((DependencyObject)obj).SetValue(dp, Coerce(value, dp.PropertyType));
        }

        static DependencyProperty FindDependencyProperty(Type type, string name)
        {
            DependencyProperty dp = DependencyProperty.Find(type, name);
            if (dp == null)
            {
                throw new InvalidOperationException("Unknown property " + type.Name + "." + name + ".");
            }
            return dp;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        // The table above, for the type or its nearest base there.
        static string ContentPropertyOf(Type type)
        {
            // Only the four types in the table and types derived from them take child elements;
            // Silverlight reads ContentPropertyAttribute, so a Border (Child), an ItemsControl
            // (Items) or a TextBlock with inline elements (Inlines) take content there but throw
            // here.
            for (Type t = type; t != null; t = t.BaseType)
            {
                for (int i = 0; i < ContentProperties.Length; i += 2)
                {
                    if (ContentProperties[i] == t.Name)
                    {
                        return ContentProperties[i + 1];
                    }
                }
            }
            throw new InvalidOperationException(type.Name + " takes no content.");
        }

        // Presentation xmlns: the platform namespaces; clr-namespace:X: X.Type in the stand-in, the
        // component's assembly, then every loaded assembly.
        Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            List<string> candidates = new List<string>();
            if (ns == PresentationNs)
            {
                foreach (string clr in PresentationClrNamespaces)
                {
                    candidates.Add(clr + "." + name.LocalName);
                }
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                // The ";assembly=" part is dropped and the type is looked up by its full name in
                // the assemblies listed below, whereas Silverlight loads the assembly that part
                // names.
                candidates.Add(ns.Substring(14).Split(';')[0] + "." + name.LocalName);
            }
            List<Assembly> assemblies = new List<Assembly>();
            assemblies.Add(typeof(DependencyObject).Assembly);
            if (_component != null)
            {
                assemblies.Add(_component.GetType().Assembly);
            }
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (string candidate in candidates)
            {
                foreach (Assembly assembly in assemblies)
                {
                    Type t = assembly.GetType(candidate);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML type " + name + ".");
        }

        // The template keeps its content as text, with the xmlns declarations in scope, and the
        // component and resources it was read with.
        void KeepTemplate(DataTemplate template, XElement e)
        {
            template.Component = _component;
            template.Scope = new List<ResourceDictionary>();
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                ResourceDictionary resources = ResourcesOf(_stack[i]);
                if (resources != null)
                {
                    template.Scope.Add(resources);
                }
            }
            template.Scope.AddRange(_outerScope);
            XElement content = null;
            foreach (XElement child in e.Elements())
            {
                content = child;
                break;
            }
            if (content == null)
            {
                return;
            }
            XElement copy = new XElement(content);
            for (XElement up = e; up != null; up = up.Parent)
            {
                foreach (XAttribute a in up.Attributes())
                {
                    if (a.IsNamespaceDeclaration && copy.Attribute(a.Name) == null)
                    {
                        copy.Add(new XAttribute(a));
                    }
                }
            }
            template.Xaml = copy.ToString(SaveOptions.DisableFormatting);
        }

        static ResourceDictionary ResourcesOf(object obj)
        {
            FrameworkElement fe = obj as FrameworkElement;
            if (fe != null)
            {
                return fe.Resources;
            }
            Application app = obj as Application;
            return app != null ? app.Resources : null;
        }

        // Attribute text: a markup extension ({StaticResource k}, {Binding} or {Binding Path}) or plain text.
        object Evaluate(string text)
        {
            if (!text.StartsWith("{"))
            {
                return text;
            }
            string body = text.Substring(1, text.LastIndexOf('}') - 1).Trim();
            int space = body.IndexOf(' ');
            string kind = space < 0 ? body : body.Substring(0, space);
            string arg = space < 0 ? "" : body.Substring(space + 1).Trim();
            if (kind == "StaticResource")
            {
                return FindResource(arg);
            }
            if (kind != "Binding")
            {
                // Only StaticResource and Binding are understood here: any other markup extension,
                // such as TemplateBinding or x:Null, and the "{}" escape for literal text, ends in
                // NotSupportedException, while Silverlight accepts them.
                throw new NotSupportedException("Markup extension " + kind + ".");
            }
            Binding binding = new Binding();
            if (arg.Length > 0)
            {
                // The whole text after the word Binding becomes the path, so "{Binding Name,
                // Mode=TwoWay}" gives the path "Name, Mode=TwoWay" here, where Silverlight reads
                // Mode and other named settings apart from the path.
                SetProperty(binding, null, "Path", arg);
            }
            return binding;
        }

        // The elements being built (innermost first), the template's scope, then the application.
        object FindResource(string key)
        {
            List<ResourceDictionary> scope = new List<ResourceDictionary>();
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                scope.Add(ResourcesOf(_stack[i]));
            }
            scope.AddRange(_outerScope);
            if (Application.Current != null)
            {
                scope.Add(Application.Current.Resources);
            }
            foreach (ResourceDictionary resources in scope)
            {
                if (resources != null && resources.Contains(key))
                {
                    return resources[key];
                }
            }
            throw new InvalidOperationException("Cannot find resource " + key + ".");
        }

        static object Coerce(object value, Type type)
        {
            string text = value as string;
            return text == null ? value : ConvertText(text, type);
        }

        // XAML attribute text to a value of type.
        static object ConvertText(string s, Type t)
        {
            if (t == typeof(object) || t == typeof(string))
            {
                return s;
            }
            t = Nullable.GetUnderlyingType(t) ?? t;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (t.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(Color.Parse(s));
            }
            if (t == typeof(PropertyPath))
            {
                return new PropertyPath(s);
            }
            PropertyInfo named = t.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named != null && named.PropertyType == t)
            {
                return named.GetValue(null, null);
            }
            if (t == typeof(GridLength))
            {
                return s.EndsWith("*")
                    ? new GridLength(s == "*" ? 1.0 : double.Parse(s.TrimEnd('*'), inv), GridUnitType.Star)
                    : new GridLength(double.Parse(s, inv));
            }
            if (t == typeof(Thickness))
            {
                string[] parts = s.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double[] n = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    n[i] = double.Parse(parts[parts.Length == 1 ? 0 : parts.Length == 2 ? i % 2 : i], inv);
                }
                return new Thickness(n[0], n[1], n[2], n[3]);
            }
            // Numbers, bool, enums, TimeSpan and the types with a TypeConverter (Duration...).
            return TypeDescriptor.GetConverter(t).ConvertFrom(null, inv, s);
        }
    }
}
