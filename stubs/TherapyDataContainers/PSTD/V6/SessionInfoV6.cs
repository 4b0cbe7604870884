// Stand-in for the maker's therapy data container library: only the members this project calls.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V6
{
    /// <summary>
    /// A version 6 session summary.
    /// </summary>
    public class SessionInfoV6 : SessionInfo
    {
        public DeviceDataSource DataSource { get; set; }

        public DateTime EndTime { get; set; }

        public TherapyModes TherapyMode { get; set; }

        public string DeviceModelNumber { get; set; }

        public string DeviceSerialNumber { get; set; }

        public Dictionary<string, string> Prescription { get; set; } = new Dictionary<string, string>();
    }
}
