// Stand-in for the maker's therapy data container library: only the members this project calls.
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// A therapy device's data: the device and its sessions.
    /// </summary>
    public class PatientTherapyDeviceData
    {
        public DeviceDataSource DataSource { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }

        public TherapySessions Sessions { get; } = new TherapySessions();
    }
}
