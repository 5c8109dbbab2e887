/*
 * Contract for recording that a named view was shown.
 */
namespace ElneTo
{
    public interface IAnalytics
    {
        void TrackView(string viewName);
    }
}
