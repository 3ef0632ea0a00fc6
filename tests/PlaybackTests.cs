using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xunit;

namespace SLMediaPlayer.Tests
{
    /// <summary>
    /// The jobs that play media through the MediaElement stand-in.
    /// </summary>
    public class PlaybackTests : PluginTest
    {
        private MediaElementState State
        {
            get { return OnUi(() => Player.mediaElement.CurrentState); }
        }

        private void Open(int bytes)
        {
            OnUi(() => Player.SetMediaPath(Clip(bytes)));
            WaitForPageCall("_onStateChanged_(3)");
        }

        [Fact]
        public void FilePlaysReportsProgressAndStopsAtTheEnd()
        {
            // 16,000 bytes make a one-second clip, so it plays to the end while the test waits.
            Open(16000);
            Assert.Equal("00:00:01", OnUi(() => Player.lblTotalTime.Text));
            WaitForPageCall("_onStateChanged_(8)");
            // At least one progress call must end with the argument 1 once the clip has played
            // through.
            Assert.Contains(PageCalls, call => call.StartsWith("_onProgressChanged_(") && call.EndsWith(", 1)"));
            Assert.Equal("00:00:00", OnUi(() => Player.lblTotalTime.Text));
            Assert.Equal("00:00:00", OnUi(() => Player.lblPlayTime.Text));
        }

        [Fact]
        public void EmptyFileFailsAndEmptyPathDoesNothing()
        {
            // An empty path leaves the player Closed and shows no message, since Messages later
            // holds exactly one entry.
            OnUi(() => Player.SetMediaPath(""));
            Assert.Equal(MediaElementState.Closed, State);
            // A zero-byte file fails asynchronously, so the test waits for the message before it
            // checks the text.
            OnUi(() => Player.SetMediaPath(Clip(0)));
            WaitFor(() => Messages.Any());
            Assert.StartsWith("Failed: ", Messages.Single());
            Assert.Equal(MediaElementState.Closed, State);
        }

        [Fact]
        public async Task HttpAddressIsDownloadedThenPlayed()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    // ReadLine returns "" on the blank line that ends the request headers, and
                    // only then is the reply sent.
                    while (reader.ReadLine() != "")
                    {
                    }
                    // A 32,000-byte body plays as two seconds, matching "00:00:02" once the
                    // download has finished.
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 32000\r\nConnection: close\r\n\r\n");
                    stream.Write(header, 0, header.Length);
                    stream.Write(new byte[32000], 0, 32000);
                }
            });
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            OnUi(() => Player.SetMediaPath("http://127.0.0.1:" + port + "/clip.bin"));
            WaitForPageCall("_onStateChanged_(3)");
            Assert.Equal("00:00:02", OnUi(() => Player.lblTotalTime.Text));
            await server;
            listener.Stop();
        }

        [Fact]
        public void TransportFollowsScriptAndButtons()
        {
            // Play with no media loaded does nothing, and the state stays Closed.
            OnUi(() => Player.PlayMedia());
            Assert.Equal(MediaElementState.Closed, State);
            // 160,000 bytes give a ten-second clip, long enough to stay playing through every step
            // below.
            Open(160000);
            OnUi(() => Player.PauseMedia());
            Assert.Equal(MediaElementState.Paused, State);
            OnUi(() => Player.PlayMedia());
            Assert.Equal(MediaElementState.Playing, State);
            OnUi(() => Player.StopMedia());
            Assert.Equal(MediaElementState.Stopped, State);
            Press(Player.playButton, "MouseLeftButtonDown");
            Assert.Equal(MediaElementState.Playing, State);
            Press(Player.pauseButton, "MouseLeftButtonDown");
            Assert.Equal(MediaElementState.Paused, State);
            Press(Player.stopButton, "MouseLeftButtonDown");
            Assert.Equal(MediaElementState.Stopped, State);
            // Stop by button rewinds to zero and resets the total-time label.
            Assert.Equal(TimeSpan.Zero, OnUi(() => Player.mediaElement.Position));
            Assert.Equal("00:00:00", OnUi(() => Player.lblTotalTime.Text));
        }

        [Fact]
        public void SeekClampsWhilePlayingAndFollowsThePositionSlider()
        {
            Open(160000);
            // The ranges allow up to a second of play after each seek: "4" lands at 4 s, "-5"
            // clamps to 0, and "abc" is ignored, so the position stays near 0.
            OnUi(() => Player.SetProgress("4"));
            Assert.InRange(OnUi(() => Player.mediaElement.Position.TotalSeconds), 4, 5);
            OnUi(() => Player.SetProgress("-5"));
            Assert.InRange(OnUi(() => Player.mediaElement.Position.TotalSeconds), 0, 1);
            OnUi(() => Player.SetProgress("abc"));
            Assert.InRange(OnUi(() => Player.mediaElement.Position.TotalSeconds), 0, 1);
            // The slider value is a fraction of the duration: 0.5 of 10 s is 5 s.
            OnUi(() => Player.playSlider.Value = 0.5);
            Assert.InRange(OnUi(() => Player.mediaElement.Position.TotalSeconds), 5, 6);
            OnUi(() => Player.PauseMedia());
            // While paused, SetProgress leaves the position where it was.
            OnUi(() => Player.SetProgress("8"));
            Assert.InRange(OnUi(() => Player.mediaElement.Position.TotalSeconds), 5, 6);
            // Stop resets the slider, and the player stays stopped.
            Press(Player.stopButton, "MouseLeftButtonDown");
            Assert.Equal(0, OnUi(() => Player.playSlider.Value));
            Assert.Equal(MediaElementState.Stopped, State);
            OnUi(() => Player.PlayMedia());
            // Setting and reading in one UI call keeps end-of-media handling from running in
            // between; 9999 clamps to the 10-second duration.
            Assert.Equal(TimeSpan.FromSeconds(10), OnUi(() =>
            {
                Player.SetProgress("9999");
                return Player.mediaElement.Position;
            }));
        }

        [Fact]
        public void StatusLabelsAndTheTipOverlayFollowTheMedia()
        {
            Open(160000);
            OnUi(() =>
            {
                // The texts are compared exactly, full-width colon and spelling included.
                Assert.Equal("Status：Playing", Player.lblState.Text);
                Assert.Equal("Dowloading：100%", Player.lblDownloadProgress.Text);
                Assert.Equal("Buffering：100%", Player.lblBufferingProgress.Text);
                // The tip shows right after opening with its background copy holding the same
                // text, and both collapse after a while.
                Assert.Equal(Visibility.Visible, Player.lblTip.Visibility);
                Assert.Equal(Player.lblTip.Text, Player.lblTip_backgroud.Text);
            });
            WaitFor(() => Player.lblTip.Visibility == Visibility.Collapsed && Player.lblTip_backgroud.Visibility == Visibility.Collapsed);
        }

        [Fact]
        public void FullScreenTogglesOnlyWithMediaAndHidesTheToolbar()
        {
            // With no media loaded, the full-screen button does nothing.
            Press(Player.FullScreenButton, "MouseLeftButtonDown");
            Assert.False(OnUi(() => Application.Current.Host.Content.IsFullScreen));
            Open(160000);
            Press(Player.FullScreenButton, "MouseLeftButtonDown");
            OnUi(() =>
            {
                Assert.True(Application.Current.Host.Content.IsFullScreen);
                Assert.Equal(2, Player.mediaElement.GetValue(Grid.RowSpanProperty));
                Assert.Equal("Exit", Player.FullScreenButton.Content);
                // In full screen the media spans both grid rows, and the toolbar starts at 0.6
                // opacity, then fades to 0.
                Assert.Equal(0.6, Player.ToolsBar.Opacity);
            });
            WaitFor(() => Player.ToolsBar.Opacity == 0);
            // Moving the mouse over the media brings the toolbar back to 0.6.
            Press(Player.mediaElement, "MouseMove");
            Assert.Equal(0.6, OnUi(() => Player.ToolsBar.Opacity));
            Press(Player.ToolsBar, "MouseEnter");
            // While the mouse is over the toolbar it stays shown for at least 2.5 seconds; leaving
            // lets it fade again.
            Thread.Sleep(2500);
            Assert.Equal(0.6, OnUi(() => Player.ToolsBar.Opacity));
            Press(Player.ToolsBar, "MouseLeave");
            WaitFor(() => Player.ToolsBar.Opacity == 0);

            OnUi(() =>
            {
                // Two presses in one UI call form a double-click on the media, which leaves full
                // screen and restores the single row, the button text and full opacity.
                PluginHost.RaiseMouseEvent(Player.mediaElement, "MouseLeftButtonDown");
                PluginHost.RaiseMouseEvent(Player.mediaElement, "MouseLeftButtonDown");
                Assert.False(Application.Current.Host.Content.IsFullScreen);
                Assert.Equal(1, Player.mediaElement.GetValue(Grid.RowSpanProperty));
                Assert.Equal("FullScreen", Player.FullScreenButton.Content);
                Assert.Equal(1.0, Player.ToolsBar.Opacity);
            });
            Press(Player.FullScreenButton, "MouseLeftButtonDown");
            OnUi(() => Player.SetProgress("9999"));
            // Reaching the end of the media in full screen ends full screen.
            WaitForPageCall("_onStateChanged_(8)");
            Assert.False(OnUi(() => Application.Current.Host.Content.IsFullScreen));
        }

        [Fact]
        public void DoubleClickHelperHoldsBackTheClickOfADoubleClick()
        {
            int clicks = 0;
            int doubleClicks = 0;
            TextBlock element = new TextBlock();
            OnUi(() =>
            {
                DoubleClickHelper helper = new DoubleClickHelper(element, true);
                helper.Click += new EventHandler<MouseButtonEventArgs>((sender, e) => clicks++);
                helper.DoubleClick += new EventHandler<MouseButtonEventArgs>((sender, e) => doubleClicks++);
                PluginHost.RaiseMouseEvent(element, "MouseLeftButtonDown");
                // The click is held back rather than raised on the press itself.
                Assert.Equal(0, clicks);
            });
            WaitFor(() => clicks == 1);
            // The pause keeps the next two presses from pairing with the first one.
            Thread.Sleep(300);
            OnUi(() =>
            {
                PluginHost.RaiseMouseEvent(element, "MouseLeftButtonDown");
                PluginHost.RaiseMouseEvent(element, "MouseLeftButtonDown");
            });
            // The wait gives any held-back click time to fire, so the count staying at 1 shows
            // that the pair raised only the double-click.
            Thread.Sleep(400);
            Assert.Equal(1, OnUi(() => clicks));
            Assert.Equal(1, OnUi(() => doubleClicks));
        }
    }
}
