/*
 * Turns left-button presses on one element into Click and DoubleClick events by comparing each
 * press time with the previous one. Two presses less than 200 ms apart raise DoubleClick. Without
 * IsSpecial, each press that does not complete a double click raises Click at once. With
 * IsSpecial, Click waits for a DispatcherTimer and fires only if no second press arrives in that
 * window. The press handler, the timer tick and the two raise helpers share the stored press time,
 * the timer and the saved sender and arguments.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SLMediaPlayer
{
    /// <summary>
    /// 双击事件帮助类
    /// </summary>
    public class DoubleClickHelper
    {
        /// <summary>
        /// 双击操作的计算基准时间
        /// </summary>
        private const long m_DoubleClickInterval = 2000000;
        /// <summary>
        /// 双击事件的事件实体
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> DoubleClick;
        /// <summary>
        /// 单击事件的事件实体
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> Click;
        /// <summary>
        /// 面板类
        /// </summary>
        private FrameworkElement m_Element;
        /// <summary>
        /// 上次鼠标点击的时间的存储字段
        /// </summary>
        private long m_DoubleClickTicks;
        /// <summary>
        /// 单击时间使用的计时器
        /// </summary>
        private DispatcherTimer m_Timer;
        /// <summary>
        /// 传递参数使用的临时字段
        /// </summary>
        private object Temp_Sender;
        /// <summary>
        /// Holds the sender and arguments of the last press until the timer tick raises the delayed
        /// Click with them, so that Click reports the original press rather than the timer.
        /// </summary>
        private MouseButtonEventArgs Temp_EventArgs;

        /// <summary>
        /// 判断是否需要激活单击事件
        /// </summary>
        private bool m_IsSpecial;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Element"></param>
        public DoubleClickHelper(FrameworkElement Element)
            : this(Element, false)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="IsSpecial"></param>
        public DoubleClickHelper(FrameworkElement Element, bool IsSpecial)
        {
            this.Element = Element;
            this.IsSpecial = IsSpecial;
        }

        #endregion

        #region 属性
        /// <summary>
        /// 面板实体对象，仅接受一个FrameworkElement
        /// </summary>
        private FrameworkElement Element
        {
            get { return m_Element; }
            set
            {
                // Null is ignored, and the handler is attached only when the element changes, so
                // assigning the same element again does not add a second handler.
                if (value != null
                    && m_Element != value)
                {
                    m_Element = value;
                    m_Element.MouseLeftButtonDown
                        += new MouseButtonEventHandler(OnMouseLeftButtonDown);
                }
            }
        }

        /// <summary>
        /// 判断是否需要激活单击事件
        /// </summary>
        public bool IsSpecial
        {
            get
            {
                return this.m_IsSpecial;
            }
            set
            {
                this.m_IsSpecial = value;
                // The timer exists only in special mode, so m_Timer stays null otherwise and every
                // use of it sits behind an IsSpecial check.
                if (this.IsSpecial)
                {
                    m_Timer = new DispatcherTimer();
                    // 2,000,000 ticks of 100 ns each is 200 ms, the same window that
                    // OnMouseLeftButtonDown uses to detect a double click, so the pending Click
                    // fires just as the chance of a second press ends.
                    m_Timer.Interval = System.TimeSpan.FromTicks(m_DoubleClickInterval);
                    m_Timer.Tick += new EventHandler(m_Timer_Tick);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs only when no second press stopped the timer, which turns the saved press into a
        /// single click. Stop keeps the timer from firing again every 200 ms.
        /// </summary>
        void m_Timer_Tick(object sender, EventArgs e)
        {
            RaiseSingleClick(this.Temp_Sender, this.Temp_EventArgs);
            m_Timer.Stop();
        }

        #region 事件
        /// <summary>
        /// 鼠标左键按下事件的处理程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is saved and the countdown starts before the double-click test, so a first
            // press always schedules a Click that a second press can cancel.
            if (this.IsSpecial)
            {
                this.Temp_Sender = sender;
                this.Temp_EventArgs = e;
                m_Timer.Start();
            }

            // m_DoubleClickTicks starts at 0, so the first press always fails this test. For
            // example, presses at t and t+150 ms differ by 1,500,000 ticks, which is under
            // 2,000,000, so the second press raises DoubleClick.
            if (DateTime.Now.Ticks - m_DoubleClickTicks < m_DoubleClickInterval)
            {
                if (this.IsSpecial)
                {
                    // Cancels the Click that the first press scheduled, so in special mode a
                    // double click raises only DoubleClick.
                    m_Timer.Stop();
                }
                RaiseDoubleClick(sender, e);
            }
            else
                if (!this.IsSpecial)
                {
                    // In normal mode, a quick pair of presses raises Click for the first press and
                    // then DoubleClick for the second.
                    RaiseSingleClick(sender, e);
                }

            // Recorded after every press, including one that completes a double click. A third
            // press within 200 ms of the second therefore raises DoubleClick again.
            m_DoubleClickTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// 触发双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RaiseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.DoubleClick != null)
            {
                DoubleClick(sender, e);
            }
        }

        /// <summary>
        /// 触发单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RaiseSingleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.Click != null)
            {
                Click(sender, e);
            }
        }
        #endregion
    }
}
