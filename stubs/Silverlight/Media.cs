// Stands in for the Silverlight runtime's System.Windows.Media states; the values are those the page receives.
namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed = 0,
        Opening = 1,
        Buffering = 2,
        Playing = 3,
        Paused = 4,
        Stopped = 5,
        Individualizing = 6,
        AcquiringLicense = 7
    }
}
