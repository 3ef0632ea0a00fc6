// Stands in for the Silverlight runtime's System.Windows.Controls: the controls keep their values and raise their
// events; they draw nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set
            {
                _content = value;
                // Setting null throws here, while Silverlight's UserControl accepts null content.
                _content.Parent = this;
            }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return new UIElement[] { _content }; }
        }
    }

    /// <summary>
    /// The children of a panel; each knows the panel as its parent.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowSpanProperty = new DependencyProperty();
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = "";
        }

        public string Text { get; set; }
    }

    /// <summary>
    /// A press of the left button on the button is its click.
    /// </summary>
    public class Button : FrameworkElement
    {
        public Button()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(Button_MouseLeftButtonDown);
        }

        public object Content { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>
        /// Click fires on the press here and marks the press handled; Silverlight's Button, whose
        /// ClickMode defaults to Release, raises Click when the left button is released.
        /// </summary>
        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    /// <summary>
    /// Value stays within Minimum..Maximum, and each change raises ValueChanged.
    /// </summary>
    public class Slider : FrameworkElement
    {
        private double _minimum;
        private double _maximum = 1;
        private double _value;

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum
        {
            get { return _minimum; }
            set
            {
                _minimum = value;
                Value = _value;
            }
        }

        public double Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                Value = _value;
            }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                double oldValue = _value;
                _value = Math.Max(_minimum, Math.Min(_maximum, value));
                if (_value != oldValue && ValueChanged != null)
                {
                    // These arguments carry no old or new value, unlike Silverlight's, whose
                    // OldValue and NewValue give both.
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>());
                }
            }
        }
    }
}
