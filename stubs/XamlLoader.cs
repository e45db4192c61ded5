// Stand-in for the Silverlight XAML parser that Application.LoadComponent and DataTemplate run.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Creates the element that xml names and fills it; item is the data item of a template,
        /// null outside one.
        /// </summary>
        internal static object Build(XElement xml, object root, object item) => Fill(Activator.CreateInstance(TypeOf(xml.Name)), xml, root, item);

        internal static object Fill(object target, XElement xml, object root, object item)
        {
            if (target is DataTemplate template)
            {
                template.Xml = xml;
                template.Root = root;
                return template;
            }
            Type type = target.GetType();
            foreach (XAttribute attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class"))
            {
                string name = attribute.Name.LocalName;
                EventInfo handled = type.GetEvent(name);
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    if (item == null)
                        ((FrameworkElement)root).RegisterName(attribute.Value, target);
                }
                else if (handled != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, root, handler));
                }
                else
                {
                    PropertyInfo property = type.GetProperty(name);
                    string text = attribute.Value;
                    // A {Binding Name} attribute is resolved once, as the element is built, to the
                    // item's property value as text, and nothing follows later changes;
                    // Silverlight instead makes a Binding that updates the target when the source
                    // reports a change.
                    if (text.StartsWith("{Binding "))
                        text = item.GetType().GetProperty(text.Substring(9).TrimEnd('}').Trim()).GetValue(item)?.ToString();
                    property.SetValue(target, FromText(text, property.PropertyType));
                }
            }
            foreach (XElement child in xml.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    // Owner.Property: a property of the element, or an attached one set through
                    // the owner's static SetProperty.
                    object value = Build(child.Elements().First(), root, item);
                    string propertyName = child.Name.LocalName.Substring(dot + 1);
                    PropertyInfo property = type.GetProperty(propertyName);
                    if (property != null)
                        property.SetValue(target, value);
                    else
                        TypeOf(XName.Get(child.Name.LocalName.Substring(0, dot), child.Name.NamespaceName)).GetMethod("Set" + propertyName).Invoke(null, new[] { target, value });
                    continue;
                }
                object element = Build(child, root, item);
                if (target is Panel panel)
                    panel.Children.Add(element);
                else if (target is ContentControl content)
                    content.Content = element;
                else
                    ((ItemsControl)target).Items.Add(element);
            }
            return target;
        }

        /// <summary>
        /// The presentation namespace holds System.Windows.Controls and System.Windows;
        /// "clr-namespace:N;assembly=A" holds N.
        /// </summary>
        static Type TypeOf(XName name)
        {
            string[] clrNamespaces = name.Namespace == Presentation
                ? new[] { "System.Windows.Controls", "System.Windows" }
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] };
            return clrNamespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("No type for the XAML element " + name);
        }

        static object FromText(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            // Any other type goes through Convert.ChangeType alone, so text for types such as
            // Thickness or Brush throws here, where Silverlight reads it through type converters.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
