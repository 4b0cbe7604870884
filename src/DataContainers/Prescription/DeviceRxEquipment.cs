namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// The unit a prescription is for.
    /// </summary>
    public class DeviceRxEquipment
    {
        public string SerialNumber { get; set; }
    }
}
