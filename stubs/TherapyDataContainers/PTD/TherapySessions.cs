// Stand-in for the maker's therapy data container library: only the members this project calls.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// A device's sessions, kept in date order.
    /// </summary>
    public class TherapySessions
    {
        public SortedList<DateTime, TherapySession> Sessions { get; } = new SortedList<DateTime, TherapySession>();
    }
}
