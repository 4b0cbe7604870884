// Stand-in for the maker's therapy data container library: only the members this project calls.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// One session: its therapy mode and the settings the device reported.
    /// </summary>
    public class TherapySession
    {
        public TherapyModes TherapyMode { get; set; }

        public Dictionary<string, string> Prescription { get; set; } = new Dictionary<string, string>();
    }
}
