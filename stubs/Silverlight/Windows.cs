// Stands in for the Silverlight runtime's System.Windows types: the application, the element tree and its events.
// It draws nothing; it keeps the tree, its values and its events so that the hosted code runs as in the plug-in.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// The hosted application: one per plug-in, reached through Current.
    /// </summary>
    public class Application
    {
        private UIElement _rootVisual;

        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public event StartupEventHandler Startup;

        /// <summary>
        /// The element shown by the plug-in; setting it raises Loaded on every element of its tree.
        /// </summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                _rootVisual = value;
                _rootVisual.RaiseLoaded();
            }
        }

        /// <summary>
        /// Builds the tree of an embedded page ("/Assembly;component/Page.xaml") into the page itself.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            const string Marker = ";component/";
            string path = resourceLocator.OriginalString;
            int split = path.IndexOf(Marker);
            Assembly assembly = Assembly.Load(path.Substring(1, split - 1));
            using (Stream xaml = assembly.GetManifestResourceStream(path.Substring(split + Marker.Length)))
            {
                XamlLoader.Load((FrameworkElement)component, xaml);
            }
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    /// <summary>
    /// The deployment of the running application; its Dispatcher is the one UI thread.
    /// </summary>
    public class Deployment : DependencyObject
    {
        internal static readonly Dispatcher UiThread = new Dispatcher();

        public static Deployment Current { get; } = new Deployment();
    }

    public class DependencyProperty
    {
        internal DependencyProperty()
        {
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.UiThread; }
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            _values[dp] = value;
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            _values.TryGetValue(dp, out value);
            return value;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        public UIElement()
        {
            Opacity = 1.0;
        }

        public double Opacity { get; set; }

        public Visibility Visibility { get; set; }

        public event Input.MouseButtonEventHandler MouseLeftButtonDown;

        public event Input.MouseButtonEventHandler MouseRightButtonDown;

        public event Input.MouseEventHandler MouseMove;

        public event Input.MouseEventHandler MouseEnter;

        public event Input.MouseEventHandler MouseLeave;

        /// <summary>
        /// The element that holds this one, through which mouse events bubble.
        /// </summary>
        internal UIElement Parent { get; set; }

        internal virtual IEnumerable<UIElement> ChildElements
        {
            get { return new UIElement[0]; }
        }

        internal virtual void RaiseLoaded()
        {
            foreach (UIElement child in ChildElements)
            {
                child.RaiseLoaded();
            }
        }

        internal void RaiseMouseEvent(string eventName, Input.MouseButtonEventArgs e)
        {
            switch (eventName)
            {
                case "MouseLeftButtonDown":
                    if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e);
                    break;
                case "MouseRightButtonDown":
                    if (MouseRightButtonDown != null) MouseRightButtonDown(this, e);
                    break;
                case "MouseMove":
                    if (MouseMove != null) MouseMove(this, e);
                    break;
                case "MouseEnter":
                    if (MouseEnter != null) MouseEnter(this, e);
                    break;
                case "MouseLeave":
                    if (MouseLeave != null) MouseLeave(this, e);
                    break;
                default:
                    throw new ArgumentException("No mouse event " + eventName);
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public event RoutedEventHandler Loaded;

        /// <summary>
        /// The names of a loaded page; each page has its own.
        /// </summary>
        internal Dictionary<string, FrameworkElement> NameScope { get; set; }

        /// <summary>
        /// Finds a named element in the name scope of the page that holds this element.
        /// </summary>
        public object FindName(string name)
        {
            UIElement element = this;
            while (element != null && ((FrameworkElement)element).NameScope == null)
            {
                element = element.Parent;
            }
            FrameworkElement found = null;
            if (element != null)
            {
                ((FrameworkElement)element).NameScope.TryGetValue(name, out found);
            }
            return found;
        }

        internal override void RaiseLoaded()
        {
            base.RaiseLoaded();
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    /// <summary>
    /// A length of time, or none (HasTimeSpan false) while no media is open.
    /// </summary>
    public struct Duration
    {
        private readonly TimeSpan? _timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        public bool HasTimeSpan
        {
            get { return _timeSpan.HasValue; }
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan.Value; }
        }
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            if (PluginHost.MessageBoxShown != null)
            {
                PluginHost.MessageBoxShown(messageBoxText);
            }
        }
    }

    /// <summary>
    /// Stand-in only: what the browser plug-in does for the hosted application, for the host example and the tests.
    /// </summary>
    public static class PluginHost
    {
        /// <summary>
        /// The page's script functions, by name, that HtmlPage.Plugin.Invoke calls.
        /// </summary>
        public static readonly Dictionary<string, Func<object[], object>> PageFunctions =
            new Dictionary<string, Func<object[], object>>();

        /// <summary>
        /// Shows the text of MessageBox.Show.
        /// </summary>
        public static Action<string> MessageBoxShown;

        /// <summary>
        /// Raises the application's Startup; call it on the UI thread.
        /// </summary>
        public static void Start(Application application)
        {
            application.RaiseStartup();
        }

        public static object GetScriptableObject(string scriptKey)
        {
            return Browser.HtmlPage.ScriptableObjects[scriptKey];
        }

        /// <summary>
        /// Raises a mouse event (MouseLeftButtonDown, MouseRightButtonDown, MouseMove, MouseEnter, MouseLeave) on the
        /// element; the button and move events bubble to the parents until handled. Returns whether it was handled.
        /// </summary>
        public static bool RaiseMouseEvent(UIElement element, string eventName)
        {
            Input.MouseButtonEventArgs e = new Input.MouseButtonEventArgs();
            bool bubbles = eventName != "MouseEnter" && eventName != "MouseLeave";
            for (UIElement target = element; target != null && !e.Handled; target = bubbles ? target.Parent : null)
            {
                target.RaiseMouseEvent(eventName, e);
            }
            return e.Handled;
        }
    }
}
