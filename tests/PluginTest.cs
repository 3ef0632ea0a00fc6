using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using Xunit;

// The plug-in is one per process: its UI thread, page functions and application are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SLMediaPlayer.Tests
{
    /// <summary>
    /// Starts the application as the plug-in does for each test, and records what it calls on the page.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected readonly ConcurrentQueue<string> PageCalls = new ConcurrentQueue<string>();
        protected readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        protected readonly MediaPlayer Player;

        protected PluginTest()
        {
            foreach (string name in new[] { "_onStateChanged_", "_onProgressChanged_" })
            {
                PluginHost.PageFunctions[name] = args =>
                {
                    PageCalls.Enqueue(name + "(" + string.Join(", ", args) + ")");
                    return null;
                };
            }
            PluginHost.MessageBoxShown = text => Messages.Enqueue(text);
            Player = OnUi(() =>
            {
                PluginHost.Start(new App());
                return (MediaPlayer)PluginHost.GetScriptableObject("MediaPlayer");
            });
        }

        public void Dispose()
        {
            OnUi(() => Player.StopMedia());
        }

        /// <summary>
        /// Runs the function on the UI thread, as page script and input run, and returns its result.
        /// </summary>
        protected T OnUi<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        protected void OnUi(Action action)
        {
            OnUi(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Polls the condition on the UI thread until it holds; fails after a generous time-out.
        /// </summary>
        protected void WaitFor(Func<bool> condition)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); !OnUi(condition); Thread.Sleep(20))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting");
            }
        }

        protected void WaitForPageCall(string call)
        {
            WaitFor(() => PageCalls.Contains(call));
        }

        protected void Press(UIElement element, string eventName)
        {
            OnUi(() => PluginHost.RaiseMouseEvent(element, eventName));
        }

        /// <summary>
        /// A media file of that many bytes: 16,000 bytes a second for the MediaElement stand-in.
        /// </summary>
        protected static string Clip(int bytes)
        {
            string path = Path.Combine(Path.GetTempPath(), "slmediaplayer-" + bytes + ".bin");
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }
    }
}
