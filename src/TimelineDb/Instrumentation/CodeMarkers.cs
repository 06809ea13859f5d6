using System;

namespace TimelineDb.Instrumentation
{
    public static class CodeMarkers
    {
        /// <summary>
        /// A timed scope named by the marker.
        /// </summary>
        public static IDisposable Marker(string name) => ScopeFactory.Create(name, null);
    }
}
