// Stands in for the Silverlight runtime's MediaElement, its media pipeline and renderer: it decodes and draws
// nothing. It reads the whole source on a worker thread, and its one rule for time is a constant 128 kbit/s: the
// media lasts one second for each 16,000 bytes read.
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        private const double BytesPerSecond = 16000;
        private static readonly HttpClient Http = new HttpClient();

        private Uri _source;
        private int _opening;
        private TimeSpan _duration;
        private TimeSpan _position;
        private readonly Stopwatch _clock = new Stopwatch();
        private readonly DispatcherTimer _endTimer = new DispatcherTimer();

        public MediaElement()
        {
            Volume = 0.5;
            _endTimer.Tick += new EventHandler(endTimer_Tick);
        }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler CurrentStateChanged;

        public event RoutedEventHandler DownloadProgressChanged;

        public event RoutedEventHandler BufferingProgressChanged;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public MediaElementState CurrentState { get; private set; }

        public bool CanPause { get; private set; }

        public bool CanSeek { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public int NaturalVideoWidth { get; private set; }

        public int NaturalVideoHeight { get; private set; }

        public double DownloadProgress { get; private set; }

        public double BufferingProgress { get; private set; }

        public double DroppedFramesPerSecond { get; private set; }

        public double Volume { get; set; }

        public double Balance { get; set; }

        public bool IsMuted { get; set; }

        public TimeSpan BufferingTime { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Opens an absolute URI: a file read from disk, or an http address read through the BCL.
        /// </summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                Open(value, null);
            }
        }

        public void SetSource(Stream stream)
        {
            Open(null, stream);
        }

        /// <summary>
        /// The position moves with the clock while playing, and stays within 0..duration.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                TimeSpan position = _position + _clock.Elapsed;
                return position > _duration ? _duration : position;
            }
            set
            {
                _position = value < TimeSpan.Zero ? TimeSpan.Zero : value > _duration ? _duration : value;
                if (_clock.IsRunning)
                {
                    Start();
                }
            }
        }

        public void Play()
        {
            if (IsOpen())
            {
                Start();
            }
        }

        public void Pause()
        {
            if (IsOpen())
            {
                Halt(Position);
                SetState(MediaElementState.Paused);
            }
        }

        public void Stop()
        {
            if (IsOpen())
            {
                Halt(TimeSpan.Zero);
                SetState(MediaElementState.Stopped);
            }
        }

        private bool IsOpen()
        {
            return CurrentState != MediaElementState.Closed && CurrentState != MediaElementState.Opening;
        }

        private void Start()
        {
            _position = Position;
            _clock.Restart();
            _endTimer.Interval = _duration - _position;
            _endTimer.Start();
            SetState(MediaElementState.Playing);
        }

        private void Halt(TimeSpan position)
        {
            _endTimer.Stop();
            _clock.Reset();
            _position = position;
        }

        private void SetState(MediaElementState state)
        {
            if (CurrentState != state)
            {
                CurrentState = state;
                if (CurrentStateChanged != null)
                {
                    CurrentStateChanged(this, new RoutedEventArgs());
                }
            }
        }

        private void Open(Uri uri, Stream stream)
        {
            int opening = ++_opening;
            Halt(TimeSpan.Zero);
            _duration = TimeSpan.Zero;
            NaturalDuration = new Duration();
            CanPause = CanSeek = false;
            SetProgress(opening, 0, false);
            SetState(MediaElementState.Opening);
            Thread worker = new Thread(() => Read(opening, uri, stream));
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs on the worker thread: reads the source to its end with Read alone, then reports on the UI thread.
        /// </summary>
        private void Read(int opening, Uri uri, Stream stream)
        {
            long total = 0;
            Exception error = null;
            try
            {
                if (uri == null)
                {
                    total = ReadToEnd(opening, stream);
                }
                else
                {
                    // A relative Uri, which Silverlight resolves against the application's
                    // address, makes IsFile throw here, so it ends in MediaFailed.
                    using (Stream opened = uri.IsFile ? File.OpenRead(uri.LocalPath) : Http.GetStreamAsync(uri).GetAwaiter().GetResult())
                    {
                        total = ReadToEnd(opening, opened);
                    }
                }
                if (total == 0)
                {
                    error = new InvalidDataException("The media source holds no bytes.");
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            Dispatcher.BeginInvoke(() => Opened(opening, total, error));
        }

        private long ReadToEnd(int opening, Stream stream)
        {
            long length = stream.CanSeek ? stream.Length : 0;
            long total = 0;
            byte[] buffer = new byte[16384];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                total += read;
                // Only a seekable stream with a known length reports progress while reading;
                // others, such as the http stream, show none until Opened sets it to 1, where
                // Silverlight reports the download as it goes.
                if (length > total)
                {
                    double progress = (double)total / length;
                    Dispatcher.BeginInvoke(() => SetProgress(opening, progress, true));
                }
            }
            return total;
        }

        private void SetProgress(int opening, double progress, bool raise)
        {
            // A source that a newer one replaced reports nothing more.
            if (opening != _opening)
            {
                return;
            }
            // Buffering progress simply follows download progress, and BufferingTime is never
            // read, unlike Silverlight, where buffering progress is measured against
            // BufferingTime.
            DownloadProgress = BufferingProgress = progress;
            if (raise && DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, new RoutedEventArgs());
            }
            if (raise && BufferingProgressChanged != null)
            {
                BufferingProgressChanged(this, new RoutedEventArgs());
            }
        }

        private void Opened(int opening, long total, Exception error)
        {
            if (opening != _opening)
            {
                return;
            }
            if (error != null)
            {
                SetState(MediaElementState.Closed);
                if (MediaFailed != null)
                {
                    MediaFailed(this, new ExceptionRoutedEventArgs(error));
                }
                return;
            }
            SetProgress(opening, 1, true);
            _duration = TimeSpan.FromSeconds(total / BytesPerSecond);
            NaturalDuration = new Duration(_duration);
            CanPause = CanSeek = true;
            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs());
            }
            // Plays at once, as Silverlight's AutoPlay does.
            Start();
        }

        private void endTimer_Tick(object sender, EventArgs e)
        {
            Halt(_duration);
            if (MediaEnded != null)
            {
                MediaEnded(this, new RoutedEventArgs());
            }
        }
    }
}
