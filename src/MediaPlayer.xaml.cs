/*
 * A video player control driven by its own buttons and sliders and by page script, which reaches
 * its ScriptableMember methods under the registered name MediaPlayer. Sources arrive three ways.
 * Paths starting with www or http are downloaded whole with WebClient; other paths are given to
 * the MediaElement as absolute Uris; SetStream plays from a NetStream. MediaElement events fill
 * status labels and a short-lived tip. State changes, and the position every 500 ms while playing,
 * are reported to page script through _onStateChanged_ and _onProgressChanged_. In full screen the
 * toolbar fades away two seconds after the pointer stops over the video.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Browser;
using System.Windows.Threading;

namespace SLMediaPlayer
{
    public partial class MediaPlayer : UserControl
    {
        #region Private variable

        /// <summary>
        /// Set when media opens, zero when it has no time span. It feeds the total-time label, the
        /// SetProgress limit, slider seeking and progress reports to script.
        /// </summary>
        private TimeSpan _duration;         //视频长度
        /// <summary>
        /// Started in Loaded and never stopped; each tick refreshes the play time and dropped-frame
        /// labels.
        /// </summary>
        private DispatcherTimer _playTimer = new DispatcherTimer(); //播放进度Timer
        /// <summary>
        /// Started by every SetPlayTip; its tick hides the tip and stops the timer, so the tip
        /// disappears one interval after the last message.
        /// </summary>
        private DispatcherTimer _tipTimer = new DispatcherTimer();  //提示消息Timer
        /// <summary>
        /// Started on full-screen entry, on mouse moves in full screen and on leaving the toolbar;
        /// its tick makes the toolbar fully transparent.
        /// </summary>
        private DispatcherTimer _toolsBarTimer = new DispatcherTimer();  //工具栏隐藏Timer
        /// <summary>
        /// Kept so the next SetStream can close the previous stream before opening another.
        /// </summary>
        private NetStream _stream;     // 网络流

        #endregion

        public MediaPlayer()
        {
            InitializeComponent();
            //标识为可脚本访问对象
            HtmlPage.RegisterScriptableObject("MediaPlayer", this);
            this.Loaded += new RoutedEventHandler(MediaPlayer_Loaded);
            // Raised on every full-screen change, however it was triggered; the handler adjusts
            // the layout and toolbar to match.
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);

            #region 设置播放器事件

            // A double-click on the video toggles full screen through SetScreenState.
            DoubleClickHelper dbClickHelper = new DoubleClickHelper(mediaElement);
            dbClickHelper.DoubleClick += new EventHandler<MouseButtonEventArgs>(dbClickHelper_DoubleClick);
            mediaElement.MediaOpened += new RoutedEventHandler(mediaElement_MediaOpened);
            mediaElement.CurrentStateChanged += new RoutedEventHandler(mediaElement_CurrentStateChanged);
            mediaElement.DownloadProgressChanged += new RoutedEventHandler(mediaElement_DownloadProgressChanged);
            mediaElement.MediaEnded += new RoutedEventHandler(mediaElement_MediaEnded);
            mediaElement.BufferingProgressChanged += new RoutedEventHandler(mediaElement_BufferingProgressChanged);
            mediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(mediaElement_MediaFailed);
            mediaElement.MouseMove += new MouseEventHandler(mediaElement_MouseMove);

            #endregion

            InitPage();
        }

        #region 初始设值

        /// <summary>
        /// 初始页面
        /// </summary>
        /// <returns>无</returns>
        private void InitPage()
        {
            // SetScreenState toggles, so when already in full screen this leaves it. Every reset
            // (Stop, or a Stopped or Closed state) therefore also exits full screen.
            if (Application.Current.Host.Content.IsFullScreen)
            {
                SetScreenState();
            }

            lblPlayTime.Text = "00:00:00";
            lblTotalTime.Text = "00:00:00";
            // Setting the slider raises playSlider_ValueChanged, which checks for the Stopped
            // state so this reset does not seek and play.
            playSlider.Value = 0;
        }

        /// <summary>
        /// 设置视频全屏或退出全屏
        /// </summary>
        /// <returns></returns>
        private void SetScreenState()
        {
            //如果当前处于非全屏状态
            // 或当前音频/视频的状态不是“正在播放”也不是“暂停”，即为“非正常播放”时，就不让进入全屏
            if (!Application.Current.Host.Content.IsFullScreen
               && mediaElement.CurrentState != MediaElementState.Playing
               && mediaElement.CurrentState != MediaElementState.Paused)
            {
                // Leaving full screen always passes this test, because the check only refuses when
                // IsFullScreen is false.
                return;
            }

            //否则设置全屏
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        /// <summary>
        ///  设置提示信息
        /// </summary>
        /// <returns></returns>
        private void SetPlayTip(string tipMessage)
        {
            // Both labels get the same text and are shown and hidden together by this method and
            // TipTimer_Tick.
            lblTip_backgroud.Text = tipMessage;
            lblTip.Text = tipMessage;

            if (lblTip.Visibility == Visibility.Collapsed)
            {
                lblTip.Visibility = Visibility.Visible;
            }

            if (lblTip_backgroud.Visibility == Visibility.Collapsed)
            {
                lblTip_backgroud.Visibility = Visibility.Visible;
            }

            // The tip is hidden by TipTimer_Tick once the interval set in Loaded has passed.
            _tipTimer.Start();
        }

        /// <summary>
        /// 设置当前音量是否静音
        /// </summary>
        /// <param name="isMute">是否静音</param>
        /// <returns>无</returns>
        private void SetMediaMute(bool isMute)
        {
            // The button caption names the action of the next click: Mute while sound is on and
            // DEmute while muted. volumeButton_Click passes the inverse of IsMuted.
            if (!isMute)
            {
                volumeButton.Content = "Mute";
                mediaElement.IsMuted = false;
            }
            else
            {
                volumeButton.Content = "DEmute";
                mediaElement.IsMuted = true;
            }
        }

        /// <summary>
        /// 转换数值范围
        /// </summary>
        /// <param name="value">超出范围的数值</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <returns>转换后的数值</returns>
        private Double AnalysisDoubleValue(Double value, Double minValue, Double maxValue)
        {
            // Clamps into [minValue, maxValue]; for example, SetVolume("1.5") gives 1 and
            // SetBalance("-3") gives -1. A NaN input fails both comparisons and is returned
            // unchanged.
            if (value < minValue)
            {
                value = minValue;
            }
            else if (value > maxValue)  // 如果大于最大值，则值为最大值
            {
                value = maxValue;
            }

            return value;
        }

        /// <summary>
        /// 将指定的对象value转换成Double，转换失败返回空（null）。
        /// </summary>
        Double? ToDouble(object objDouble)
        {
            try
            {
                if (objDouble == null)
                    return null;
                try
                {
                    return Convert.ToDouble(objDouble);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region 视频路径分析

        /// <summary>
        /// 视频路径分析
        /// </summary>
        /// <param name="fileName">视频地址</param>
        /// <returns>无</returns>
        private void AnalysisMediaPath(string fileName)
        {
            // 判断路径是否以“www”或“http”开头
            if (fileName.ToLower().StartsWith("www") ||
               fileName.ToLower().StartsWith("http"))
            {
                // 如果是以“www”开头，则转换为以http://www的形式 
                if (fileName.ToLower().StartsWith("www"))
                {
                    // The prefix tests are case-insensitive, but only a www path gets a scheme
                    // added. A path starting with http, including https, is used as given.
                    fileName = "http://" + fileName;
                }

                // Web paths are downloaded in full first; playback starts in
                // webClient_OpenReadCompleted.
                DownloadNetVedio(fileName);
            }
            else
            {
                mediaElement.Stop();
                // Any other path must parse as an absolute Uri. A relative path throws here, and
                // the exception propagates out of SetMediaPath to its caller.
                Uri uriSource = new Uri(fileName);
                mediaElement.Source = new Uri(uriSource.ToString(), UriKind.Absolute);
                mediaElement.Play();
            }
        }

        /// <summary>
        /// 下载视频文件
        /// </summary>
        /// <param name="uri">视频文件地址</param>
        /// <returns>无</returns>
        private void DownloadNetVedio(string uri)
        {
            // Each call uses a new WebClient whose handlers update UI controls directly.
            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.OpenReadAsync(new Uri(uri));
        }

        #endregion

        #region 下载视频相关事件

        /// <summary>
        /// 视频下载进度发生改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // 计算百分比，并现实到文本框及视频进度条
            lblDownloadProgress.Text = string.Format("Downloading：{0:##%}", e.ProgressPercentage / 100.0);
            // ProgressPercentage is a whole number from 0 to 100, and the % format multiplies by
            // 100 again. For example, 45 becomes 0.45, shown as Downloading：45%.
            SetPlayTip(lblDownloadProgress.Text);
        }

        /// <summary>
        /// 视频下载完成
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // 如果下载无异常
            if (e.Error == null && !e.Cancelled && e.Result != null)
            {
                // The current playback is stopped, a 5-second buffer is set, and the downloaded
                // stream becomes the source. A cancelled download with no error shows nothing.
                mediaElement.Stop();
                mediaElement.BufferingTime = new TimeSpan(0, 0, 5);
                mediaElement.SetSource(e.Result);
            }
            else if (e.Error != null)
            {
                MessageBox.Show("Failed: " + e.Error.Message);
            }
        }

        #endregion

        #region 供JavaScript调用的公共方法

        /// <summary>
        /// Called from page script with a file name. It stops playback, closes any previous stream,
        /// opens a new one for reading and plays it with no buffering time. Any exception from
        /// opening or SetSource is shown with its full text in a message box rather than returned
        /// to the script.
        /// </summary>
        [ScriptableMemberAttribute]
        public void SetStream(string str)
        {
            try
            {
                mediaElement.Stop();
                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }
                _stream = new NetStream("127.0.0.1", 4503, this.Dispatcher);
                _stream.Open(str, FileAccess.Read, FileShare.Read, System.IO.FileMode.Open);

                mediaElement.BufferingTime = TimeSpan.Zero;
                mediaElement.SetSource(_stream);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 设置播放文件路径
        /// </summary>
        /// <param name="path">播放文件其实路径</param>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void SetMediaPath(string path)
        {
            // A null or empty path is ignored and nothing is shown.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            AnalysisMediaPath(path);
        }

        /// <summary>
        /// 开始播放
        /// </summary>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void PlayMedia()
        {
            // Closed means no source is loaded, so Play is not attempted.
            if (mediaElement.CurrentState == MediaElementState.Closed)
            {   // 当视频处于关闭状态，就不允许播放视频
                return;
            }
            mediaElement.Play();
        }
        /// <summary>
        /// 暂停播放
        /// </summary>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void PauseMedia()
        {
            // When the element reports it cannot pause, the call does nothing.
            if (mediaElement.CanPause)
            {
                mediaElement.Pause();
            }
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void StopMedia()
        {
            mediaElement.Stop();
            // Besides stopping, it resets the time labels and slider and leaves full screen.
            InitPage();
        }

        /// <summary>
        /// 设置视频播放进度
        /// </summary>
        /// <param name="value">播放进度</param>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void SetProgress(string value)
        {
            // Only honoured while playing; the value is a number of seconds given as text.
            // Unparseable text is ignored.
            if (mediaElement.CurrentState != MediaElementState.Playing)
            {
                return;
            }
            Double? doubleValue = ToDouble(value);
            if (!doubleValue.HasValue)
            {
                return;
            }
            mediaElement.Pause();

            // Limits the seek to the media length. For example, "150" on a 120-second clip seeks
            // to 120 seconds, and "-5" seeks to 0.
            doubleValue = AnalysisDoubleValue(doubleValue.Value, 0, _duration.TotalSeconds);

            // 设置视频播放进度
            mediaElement.Position = TimeSpan.FromSeconds(doubleValue.Value);
            mediaElement.Play();
        }

        /// <summary>
        /// 获取当前音量
        /// </summary>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public Double GetVolume()
        {
            // Returns the slider value from 0 to 1, which volumeSlider_ValueChanged copies into
            // mediaElement.Volume.
            return volumeSlider.Value;
        }

        /// <summary>
        /// 设置当前音量
        /// </summary>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void SetVolume(string value)
        {
            Double? doubleValue = ToDouble(value);
            if (!doubleValue.HasValue)
            {
                return;
            }
            // Only the slider is set; its ValueChanged handler applies the volume, updates the
            // label and shows a tip.
            volumeSlider.Value = AnalysisDoubleValue(doubleValue.Value, 0, 1);
        }

        /// <summary>
        /// 设置视频平衡值
        /// </summary>
        /// <param name="value">视频平衡值</param>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void SetBalance(string value)
        {
            Double? doubleValue = ToDouble(value);
            if (!doubleValue.HasValue)
            {
                return;
            }
            // Balance runs from -1 (left) to 1 (right); as with volume, the slider handler applies
            // it.
            balanceSlider.Value = AnalysisDoubleValue(doubleValue.Value, -1, 1);
        }

        /// <summary>
        /// 设置是否静音
        /// </summary>
        /// <param name="isMute">是否静音</param>
        /// <returns>无</returns>
        [ScriptableMemberAttribute()]
        public void SetMute(bool isMute)
        {
            SetMediaMute(isMute);
        }

        #endregion

        #region 播放器事件方法

        /// <summary>
        /// 视频打开后调用
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // 像素宽度
            lblWidth.Text = "Width：" + mediaElement.NaturalVideoWidth.ToString();
            // 像素高度
            lblHeight.Text = "Height：" + mediaElement.NaturalVideoHeight.ToString();
            // 视频时长
            _duration = mediaElement.NaturalDuration.HasTimeSpan ? mediaElement.NaturalDuration.TimeSpan : TimeSpan.Zero;
            // Hours, minutes and seconds of _duration. Media without a time span shows 00:00:00,
            // and SetProgress and slider seeks then land at 0.
            lblTotalTime.Text = string.Format("{0:00}:{1:00}:{2:00}", _duration.Hours, _duration.Minutes, _duration.Seconds);
            // 设置默认为80%的音量
            mediaElement.Volume = 0.8;
            // Each newly opened media starts at 80% volume. Setting the slider raises its
            // ValueChanged handler only if it held a different value; that handler then shows a
            // volume tip.
            volumeSlider.Value = 0.8;
            lblVolume.Text = "Volume：80%";
            // 设置默认为0%的平衡
            mediaElement.Balance = 0;
            // Balance is reset to centre the same way; the slider handler runs only if it was off
            // centre.
            balanceSlider.Value = 0;
            lblBalance.Text = "Balance：0%";

            // Shows 5 s for downloaded media and 0 s for SetStream sources, matching the
            // BufferingTime set before SetSource.
            lblBufferingTime.Text = string.Format("Buffer：{0}s", mediaElement.BufferingTime.TotalSeconds);
        }

        /// <summary>
        /// 视频播放状态改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void mediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // 获取视频状态信息
            lblState.Text = "Status：" + mediaElement.CurrentState.ToString();
            // Every state change is flashed as a tip as well as shown in the status label.
            SetPlayTip(lblState.Text);

            // 如果当前视频为停止状态或关闭状态，则初始化视频情况
            if (mediaElement.CurrentState == MediaElementState.Stopped || mediaElement.CurrentState == MediaElementState.Closed)
            {
                InitPage();
            }
            MediaElementState state;
            state = mediaElement.CurrentState;
            try
            {
                if (state == MediaElementState.Stopped)
                {
                    // Stopped is reported to script as 8; every other state is sent as its enum
                    // integer.
                    HtmlPage.Plugin.Invoke("_onStateChanged_", 8);
                }
                else
                {
                    // Any exception from the script call is swallowed, so the player still runs on
                    // a page without this function.
                    HtmlPage.Plugin.Invoke("_onStateChanged_", (int)state);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// 视频下载过程发生改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void mediaElement_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            // 获取视频下载进度
            lblDownloadProgress.Text = string.Format("Dowloading：{0:##%}", mediaElement.DownloadProgress);
            // DownloadProgress is a fraction from 0 to 1, shown as a percentage; for example, 0.37
            // shows as 37%.
            SetPlayTip(lblDownloadProgress.Text);
        }

        /// <summary>
        /// 视频播放完成
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Stopping raises a Stopped state change, whose handler resets the labels and slider.
            mediaElement.Stop();

            if (Application.Current.Host.Content.IsFullScreen)
            {
                // Leaves full screen if the player is still in it when playback ends.
                SetScreenState();
            }
        }

        /// <summary>
        /// 视频缓冲进度发生改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void mediaElement_BufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            lblBufferingProgress.Text = string.Format("Buffering：{0:##%}", mediaElement.BufferingProgress);
            SetPlayTip(lblBufferingProgress.Text);
        }

        /// <summary>
        /// 视频上鼠标移动
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void mediaElement_MouseMove(object sender, MouseEventArgs e)
        {
            // Ignored outside full screen, where the toolbar stays fully opaque.
            if (!Application.Current.Host.Content.IsFullScreen)
            {
                return;
            }
            ToolsBar.Opacity = 0.6;
            // Each move shows the toolbar again and starts the fade countdown.
            _toolsBarTimer.Start();
        }

        /// <summary>
        /// 视频加载失败
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Shows the failure message only; the labels are left as they were.
            MessageBox.Show("Failed: " + e.ErrorException.Message);
        }

        #endregion

        #region 窗体事件

        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void MediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // The play timer runs from the moment the control loads. The tip and toolbar timers
            // only get their interval and handler here and are started elsewhere.
            _playTimer.Interval = TimeSpan.FromMilliseconds(500);
            _playTimer.Tick += new EventHandler(PlayTimer_Tick);
            _playTimer.Start();

            _tipTimer.Interval = TimeSpan.FromMilliseconds(2000);
            _tipTimer.Tick += new EventHandler(TipTimer_Tick);

            _toolsBarTimer.Interval = TimeSpan.FromMilliseconds(2000);
            _toolsBarTimer.Tick += new EventHandler(ToolsBarTimer_Tick);
        }

        #endregion

        #region Timer事件

        /// <summary>
        /// 播放进度Timer
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            // The time label and the script report change only while playing, so a paused player
            // keeps its last values.
            if (mediaElement.CurrentState == MediaElementState.Playing)
            {
                lblPlayTime.Text = string.Format("{0:00}:{1:00}:{2:00}", mediaElement.Position.Hours, mediaElement.Position.Minutes, mediaElement.Position.Seconds);
                // Sends the current position and total length in seconds; any exception from the
                // script call is swallowed.
                try
                {
                    //当前位置秒数，文件总秒数
                    HtmlPage.Plugin.Invoke("_onProgressChanged_", mediaElement.Position.TotalSeconds, _duration.TotalSeconds);
                }
                catch (Exception ex) { }
            }
            // Refreshed on every tick whatever the state.
            lblDroppedFramesPerSecond.Text = "Dropped Frames Per Second：" + mediaElement.DroppedFramesPerSecond.ToString();
        }

        /// <summary>
        /// 提示消息Timer
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void TipTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer acts once per SetPlayTip.
            _tipTimer.Stop();

            if (lblTip.Visibility == Visibility.Visible)
            {
                lblTip.Visibility = Visibility.Collapsed;
            }

            if (lblTip_backgroud.Visibility == Visibility.Visible)
            {
                lblTip_backgroud.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 视频工具栏淡化
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void ToolsBarTimer_Tick(object sender, EventArgs e)
        {
            _toolsBarTimer.Stop();
            // The toolbar becomes invisible until a mouse move or MouseEnter in full screen sets
            // it back to 0.6.
            ToolsBar.Opacity = 0.0;
        }

        #endregion

        #region 控件事件

        /// <summary>
        /// 全屏状态改变时
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            if (Application.Current.Host.Content.IsFullScreen)
            {
                // In full screen the video spans two grid rows; on exit it returns to one.
                mediaElement.SetValue(Grid.RowSpanProperty, 2);

                FullScreenButton.Content = "Exit";
                // The toolbar starts half-visible and fades when the timer fires unless the
                // pointer is over it.
                ToolsBar.Opacity = 0.6;
                _toolsBarTimer.Start();
            }
            else
            {
                mediaElement.SetValue(Grid.RowSpanProperty, 1);

                FullScreenButton.Content = "FullScreen";
                // Outside full screen the toolbar is fully opaque and the fade timer is stopped so
                // it never hides.
                ToolsBar.Opacity = 1.0;
                _toolsBarTimer.Stop();
            }
        }

        /// <summary>
        /// 视频双被单击时间
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        void dbClickHelper_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetScreenState();
        }

        /// <summary>
        /// 停止按钮单击事件
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            StopMedia();
        }

        /// <summary>
        /// 播放按钮单击事件
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            PlayMedia();
        }

        /// <summary>
        /// 暂停按钮单击事件
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void pauseButton_Click(object sender, RoutedEventArgs e)
        {
            PauseMedia();
        }

        /// <summary>
        /// 静音按钮单击事件
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void volumeButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles: the current IsMuted is inverted, and the caption changes to match.
            SetMediaMute(!mediaElement.IsMuted);
        }

        /// <summary>
        /// 视频进度值发生改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void playSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Stop resets the slider to 0, and that reset must not start the stopped player again.
            if (mediaElement.CanSeek && mediaElement.CurrentState != MediaElementState.Stopped)
            {
                // The slider value is a fraction of the length. For example, 0.25 on a 120-second
                // clip seeks to 30 seconds. Playback resumes afterwards, even if the player was
                // paused.
                mediaElement.Pause();
                mediaElement.Position = TimeSpan.FromSeconds(_duration.TotalSeconds * playSlider.Value);
                mediaElement.Play();
            }


        }

        /// <summary>
        /// 视频音量值发生改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is applied to the element. For example, 0.8 shows as Volume：80%,
            // followed by a tip.
            mediaElement.Volume = volumeSlider.Value;
            lblVolume.Text = string.Format("Volume：{0:##%}", volumeSlider.Value);
            SetPlayTip(lblVolume.Text);
        }

        /// <summary>
        /// 视频平衡值发生改变
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void balanceSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Balance is applied the same way. For example, -0.5 shows as Balance：-50%.
            mediaElement.Balance = balanceSlider.Value;
            lblBalance.Text = string.Format("Balance：{0:##%}", balanceSlider.Value);
            SetPlayTip(lblBalance.Text);
        }

        /// <summary>
        /// 全屏按钮单击时间
        /// </summary>
        /// <param name="sender">系统自动生成的事件参数，默认写法</param>
        /// <param name="e">系统自动生成的事件参数，默认写法</param>
        /// <returns>无</returns>
        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            SetScreenState();
        }

        /// <summary>
        /// In full screen the toolbar stays half-visible while the pointer is over it, because the
        /// fade timer is stopped.
        /// </summary>
        private void ToolsBar_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!Application.Current.Host.Content.IsFullScreen)
            {
                return;
            }

            ToolsBar.Opacity = 0.6;
            _toolsBarTimer.Stop();
        }

        private void ToolsBar_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Application.Current.Host.Content.IsFullScreen)
            {
                return;
            }

            // Leaving the toolbar starts the fade countdown again.
            _toolsBarTimer.Start();
        }

        #endregion

    }
}
