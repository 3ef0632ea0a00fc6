// Stands in for the browser page and the Silverlight plug-in: it starts SLMediaPlayer's App, supplies the page
// functions, and turns each line of standard input into a page-script call or user input on a named element
// (the commands are in README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;

namespace SLMediaPlayer.Host
{
    class Program
    {
        static void Main()
        {
            PluginHost.MessageBoxShown = text => Console.WriteLine("MessageBox: " + text);
            foreach (string name in new[] { "_onStateChanged_", "_onProgressChanged_" })
            {
                PluginHost.PageFunctions[name] = args => PageFunction(name, args);
            }
            RunOnUiThread(() => PluginHost.Start(new App()));

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1 && words[0] == "wait")
                {
                    Thread.Sleep(int.Parse(words[1]));
                }
                else if (words.Length > 0)
                {
                    RunOnUiThread(() => Command(words));
                }
            }
        }

        static object PageFunction(string name, object[] args)
        {
            // Each page function only prints its call and returns null, where a real page's script
            // function runs its own code and may return a value.
            Console.WriteLine("page: " + name + "(" + string.Join(", ", args.Select(Text)) + ")");
            return null;
        }

        static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the action on the UI thread, as the plug-in does for page script and input, and waits for it.
        /// </summary>
        static void RunOnUiThread(Action action)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + (ex is TargetInvocationException ? ex.InnerException : ex).Message);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        static void Command(string[] words)
        {
            switch (words[0])
            {
                case "click":
                    PluginHost.RaiseMouseEvent(Find(words[1]), "MouseLeftButtonDown");
                    break;
                case "dblclick":
                    PluginHost.RaiseMouseEvent(Find(words[1]), "MouseLeftButtonDown");
                    PluginHost.RaiseMouseEvent(Find(words[1]), "MouseLeftButtonDown");
                    break;
                case "rightclick":
                    bool handled = PluginHost.RaiseMouseEvent(Find(words[1]), "MouseRightButtonDown");
                    Console.WriteLine(handled ? "plug-in menu: blocked" : "plug-in menu: opens");
                    break;
                case "move":
                    PluginHost.RaiseMouseEvent(Find(words[1]), "MouseMove");
                    break;
                case "enter":
                    PluginHost.RaiseMouseEvent(Find(words[1]), "MouseEnter");
                    break;
                case "leave":
                    PluginHost.RaiseMouseEvent(Find(words[1]), "MouseLeave");
                    break;
                case "slide":
                    ((Slider)Find(words[1])).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                    break;
                case "show":
                    foreach (FrameworkElement element in Elements(Application.Current.RootVisual).Where(e => e.Name != null))
                    {
                        Console.WriteLine("{0} = {1} ({2}, opacity {3})", element.Name, Value(element), element.Visibility, Text(element.Opacity));
                    }
                    Console.WriteLine("full screen: " + Application.Current.Host.Content.IsFullScreen);
                    break;
                default:
                    CallScriptableMember(words);
                    break;
            }
        }

        /// <summary>
        /// Calls MediaPlayer.NAME(ARG...) as page script does, each ARG converted to its parameter's type.
        /// </summary>
        static void CallScriptableMember(string[] words)
        {
            object player = PluginHost.GetScriptableObject("MediaPlayer");
            MethodInfo method = player.GetType().GetMethod(words[0]);
            if (method == null || !method.IsDefined(typeof(ScriptableMemberAttribute)))
            {
                throw new MissingMethodException("MediaPlayer has no scriptable member " + words[0]);
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = Convert.ChangeType(words[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            object result = method.Invoke(player, args);
            if (method.ReturnType != typeof(void))
            {
                Console.WriteLine(Text(result));
            }
        }

        static string Value(FrameworkElement element)
        {
            if (element is TextBlock)
            {
                return "\"" + ((TextBlock)element).Text + "\"";
            }
            if (element is Button)
            {
                return "\"" + ((Button)element).Content + "\"";
            }
            if (element is Slider)
            {
                return Text(((Slider)element).Value);
            }
            if (element is MediaElement)
            {
                MediaElement media = (MediaElement)element;
                return media.CurrentState + (media.IsMuted ? ", muted" : "") + ", row span " + (media.GetValue(Grid.RowSpanProperty) ?? 1);
            }
            return "";
        }

        static FrameworkElement Find(string name)
        {
            FrameworkElement found = Elements(Application.Current.RootVisual).FirstOrDefault(e => e.Name == name);
            if (found == null)
            {
                throw new ArgumentException("No element named " + name);
            }
            return found;
        }

        /// <summary>
        /// The elements of the tree, depth first.
        /// </summary>
        static IEnumerable<FrameworkElement> Elements(UIElement root)
        {
            yield return (FrameworkElement)root;
            IEnumerable<UIElement> children = root is Panel ? ((Panel)root).Children
                : root is UserControl ? new[] { ((UserControl)root).Content }
                : Enumerable.Empty<UIElement>();
            foreach (FrameworkElement element in children.SelectMany(Elements))
            {
                yield return element;
            }
        }
    }
}
