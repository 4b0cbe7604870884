#region
using Encore.DataContainers.Prescription;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
#endregion

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Interface for PTD/PSTD to encore Rx convertors
    /// </summary>
    internal interface IUDFToRxConverter
    {
        #region Operations

        /// <summary>
        ///     Methord definition to convert the PatientTherapyDeviceData(PTD) information to Rx site
        /// </summary>
        /// <param name="ptd">PatientTherapyDeviceData(PTD) Container</param>
        /// <returns>Device Prescription</returns>
        DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet);

        /// <summary>
        ///     Methord definition to convert the PSTD information to Rx site
        /// </summary>
        /// <param name="sessioninfo">PSTD Container</param>
        /// <returns>Device Prescription</returns>
        DeviceRxData Convert(int patientID, SessionInfo sessioninfo , DeviceRxData patientsPreviousRx, double timeZoneOffSet);

        #endregion
    }
}
