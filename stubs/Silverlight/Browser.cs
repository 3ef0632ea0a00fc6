// Stands in for the Silverlight runtime's System.Windows.Browser: the bridge between page script and the application.
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        internal static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();

        public static HtmlElement Plugin { get; } = new HtmlElement();

        /// <summary>
        /// Lets page script reach the object under the key.
        /// </summary>
        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            ScriptableObjects[scriptKey] = instance;
        }
    }

    /// <summary>
    /// The plug-in's element on the page.
    /// </summary>
    public class HtmlElement
    {
        /// <summary>
        /// Calls the page's script function of that name; throws when the page has none.
        /// </summary>
        public object Invoke(string name, params object[] args)
        {
            Func<object[], object> function;
            if (!PluginHost.PageFunctions.TryGetValue(name, out function))
            {
                throw new InvalidOperationException("Failed to Invoke: " + name + ".");
            }
            return function(args);
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }
}
