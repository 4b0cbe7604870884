namespace Encore.DAL.Interface.Prescription
{
    /// <summary>
    /// Reads the device support data: device codes and the mode table.
    /// </summary>
    public interface IDeviceSupportDataAccess
    {
        /// <summary>
        /// Returns the device code of a unit model number, or null when there is none.
        /// </summary>
        string GetDeviceCodeFromUnitModelNumber(string modelNumber);

        /// <summary>
        /// Reads the mode name and mode attribute stored under a mode ID; both are null when there
        /// is no such mode.
        /// </summary>
        void GetModeAndModeAttributeFromDBID(int modeID, out string mode, out string modeAttribute);
    }
}
