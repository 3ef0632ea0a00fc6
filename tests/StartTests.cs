/*
 * Tests start-up and the volume, balance and mute calls that need no media, each run inside one
 * OnUi call. The volume and balance setters take text, clamp the number to the slider's range and
 * ignore text that is not a number. Their labels show the value as a percentage.
 */
using System.Windows;
using Xunit;

namespace SLMediaPlayer.Tests
{
    /// <summary>
    /// The start, and the volume, balance and mute jobs that need no media.
    /// </summary>
    public class StartTests : PluginTest
    {
        [Fact]
        public void StartShowsMainPageHoldingThePlayerThatBlocksTheRightClickMenu()
        {
            OnUi(() =>
            {
                MainPage page = Assert.IsType<MainPage>(Application.Current.RootVisual);
                Assert.Same(Player, Assert.Single(page.LayoutRoot.Children));
                // The test expects RaiseMouseEvent to return true for a right press on the media
                // element.
                Assert.True(PluginHost.RaiseMouseEvent(Player.mediaElement, "MouseRightButtonDown"));
            });
        }

        [Fact]
        public void SetVolumeMovesTheSliderWithinZeroToOne()
        {
            OnUi(() =>
            {
                Player.SetVolume("0.3");
                Assert.Equal(0.3, Player.GetVolume());
                Assert.Equal(0.3, Player.mediaElement.Volume);
                // A volume of 0.3 shows as 30%.
                Assert.Equal("Volume：30%", Player.lblVolume.Text);
                // 5 clamps to the top of the range, 1, and "abc" then leaves it there.
                Player.SetVolume("5");
                Assert.Equal(1, Player.GetVolume());
                Player.SetVolume("abc");
                Assert.Equal(1, Player.GetVolume());
            });
        }

        [Fact]
        public void SetBalanceMovesTheSliderWithinMinusOneToOne()
        {
            OnUi(() =>
            {
                Player.SetBalance("-0.5");
                Assert.Equal(-0.5, Player.mediaElement.Balance);
                Assert.Equal("Balance：-50%", Player.lblBalance.Text);
                // Values beyond the range clamp the slider to -1 and 1.
                Player.SetBalance("-3");
                Assert.Equal(-1, Player.balanceSlider.Value);
                Player.SetBalance("3");
                Assert.Equal(1, Player.balanceSlider.Value);
            });
        }

        [Fact]
        public void MuteFollowsSetMuteAndTheMuteButtonTogglesIt()
        {
            OnUi(() =>
            {
                Player.SetMute(true);
                Assert.True(Player.mediaElement.IsMuted);
                Player.SetMute(false);
                Assert.False(Player.mediaElement.IsMuted);
                // Each press of the volume button flips mute, and its content reads "DEmute" while
                // muted and "Mute" otherwise.
                PluginHost.RaiseMouseEvent(Player.volumeButton, "MouseLeftButtonDown");
                Assert.True(Player.mediaElement.IsMuted);
                Assert.Equal("DEmute", Player.volumeButton.Content);
                PluginHost.RaiseMouseEvent(Player.volumeButton, "MouseLeftButtonDown");
                Assert.False(Player.mediaElement.IsMuted);
                Assert.Equal("Mute", Player.volumeButton.Content);
            });
        }
    }
}
