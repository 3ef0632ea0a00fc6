/*
 * Builds the page from its XAML and swallows right mouse button presses on the layout root.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace SLMediaPlayer
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler(LayoutRoot_MouseRightButtonDown);
        }

        /// <summary>
        /// 屏蔽右键，防止鼠标右键弹出快捷菜单
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled is what keeps the plugin's built-in right-click menu from
            // opening.
            e.Handled = true;
        }
    }
}
