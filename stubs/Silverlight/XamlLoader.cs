// Stands in for the Silverlight runtime's XAML parser: builds a page's element tree from its embedded XAML.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Creates the elements of the default namespace and of clr-namespace prefixes, names them in the page's own name
    /// scope, sets the attributes that name a property of the element, binds event attributes to the page's methods
    /// and adds child elements to Children or Content. What only drawing uses has no property here and is skipped.
    /// </summary>
    internal static class XamlLoader
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        internal static void Load(FrameworkElement component, Stream xaml)
        {
            component.NameScope = new Dictionary<string, FrameworkElement>();
            Fill(component, XDocument.Load(xaml).Root, component);
        }

        private static void Fill(FrameworkElement element, XElement xml, FrameworkElement component)
        {
            Type type = element.GetType();
            foreach (XAttribute attribute in xml.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                if (attribute.Name.Namespace == Xaml)
                {
                    if (name == "Name")
                    {
                        element.Name = attribute.Value;
                        component.NameScope[attribute.Value] = element;
                    }
                    continue;
                }
                EventInfo eventInfo = type.GetEvent(name);
                PropertyInfo property = type.GetProperty(name);
                if (eventInfo != null)
                {
                    eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, attribute.Value));
                }
                else if (property != null && property.CanWrite)
                {
                    property.SetValue(element, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }

            foreach (XElement child in xml.Elements())
            {
                // Property elements such as Grid.RowDefinitions only serve the layout.
                if (child.Name.LocalName.Contains('.'))
                {
                    continue;
                }
                FrameworkElement created = (FrameworkElement)Activator.CreateInstance(ResolveType(child.Name, component));
                Fill(created, child, component);
                if (element is Panel)
                {
                    ((Panel)element).Children.Add(created);
                }
                else
                {
                    ((UserControl)element).Content = created;
                }
            }
        }

        private static Type ResolveType(XName name, FrameworkElement component)
        {
            if (name.Namespace == Presentation)
            {
                return typeof(XamlLoader).Assembly.GetType("System.Windows.Controls." + name.LocalName, true);
            }
            string typeNamespace = name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0];
            return component.GetType().Assembly.GetType(typeNamespace + "." + name.LocalName, true);
        }
    }
}
