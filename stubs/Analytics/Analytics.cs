// Stand-in for the analytics library (RG.ControlIO.Analytics.Data/.Helpers/.Tracking): an analytics service is not rebuilt, so nothing is sent.
namespace RG.ControlIO.Analytics.Data
{
    /// <summary>
    /// An event to report. Nothing is sent, so the values are not kept.
    /// </summary>
    public class GoogleEvent
    {
        public GoogleEvent(string domain, string category, string action, string label, int value)
        {
        }
    }
}

namespace RG.ControlIO.Analytics.Helpers
{
    using RG.ControlIO.Analytics.Data;

    /// <summary>
    /// A request that reports one event.
    /// </summary>
    public class TrackingRequest
    {
        internal TrackingRequest(GoogleEvent googleEvent)
        {
        }
    }

    /// <summary>
    /// Makes requests from events.
    /// </summary>
    public class RequestFactory
    {
        /// <summary>
        /// The request that would report the event.
        /// </summary>
        public TrackingRequest BuildRequest(GoogleEvent googleEvent)
        {
            return new TrackingRequest(googleEvent);
        }
    }
}

namespace RG.ControlIO.Analytics.Tracking
{
    using RG.ControlIO.Analytics.Helpers;

    /// <summary>
    /// Sends requests; the stand-in sends nothing.
    /// </summary>
    public static class GoogleTracking
    {
        /// <summary>
        /// Does nothing: no analytics service is contacted.
        /// </summary>
        public static void FireTrackingEvent(TrackingRequest request)
        {
        }
    }
}
