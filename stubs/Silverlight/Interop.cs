// Stands in for the Silverlight runtime's System.Windows.Interop: the plug-in that hosts the application.
namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
        }

        public Content Content { get; private set; }
    }

    /// <summary>
    /// The plug-in's content area; it draws nothing, it keeps the full-screen flag.
    /// </summary>
    public class Content
    {
        private bool _isFullScreen;

        public event EventHandler FullScreenChanged;

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                _isFullScreen = value;
                if (FullScreenChanged != null)
                {
                    FullScreenChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
