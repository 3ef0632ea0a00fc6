/*
 * Shows MainPage as the plug-in's root visual once Startup is raised; the handler is attached in
 * the constructor, so it is in place before the host raises that event.
 */
using System.Windows;

namespace SLMediaPlayer
{
    /// <summary>
    /// 应用程序：插件创建它，启动时显示主页面
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(Application_Startup);
        }

        /// <summary>
        /// 应用程序启动
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
