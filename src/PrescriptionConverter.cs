/*
 * Picks a converter class from the data source of a therapy record or session and passes the
 * conversion to it. When the source has no converter, the result is null. The class also holds the
 * time helper that the converters use to turn a session time into an interaction time.
 */
using System;
using Encore.BL.PrescriptionConversion;
using Encore.DataContainers.Prescription;
using PTD = Zentevik.Obtedex.TherapyDataContainers.PTD;
using PSTD = Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Encore.Utilities;

namespace Encore.BL.PrescriptionConversion
{
    public static class PrescriptionConverter
    {
        /// <summary>
        /// A null record throws ArgumentNullException before its data source is read; a source with
        /// no converter gives null rather than an exception.
        /// </summary>
        public static DeviceRxData ConvertUDFRxToEncoreRx(int patientID, PTD.PatientTherapyDeviceData ptd,
            DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            if (ptd == null)
            {
                throw new ArgumentNullException("ptd");
            }

            IUDFToRxConverter converter = GetConverter(ptd.DataSource);

            if (converter == null)
            {
                return null;
            }

            return converter.Convert(patientID, ptd, patientsPreviousRx, timeZoneOffSet);
        }
        /// <summary>
        /// The session must be a SessionInfoV6, because its DataSource is read through that cast.
        /// The session is then passed to the converter as its base type.
        /// </summary>
        public static DeviceRxData ConvertUDFRxToEncoreRx(int patientID, PSTD.SessionInfo sessioninfo,
           DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            IUDFToRxConverter converter = GetConverter(((PSTD.V6.SessionInfoV6)sessioninfo).DataSource);

            if (converter == null)
            {
                return null;
            }

            return converter.Convert(patientID, sessioninfo, patientsPreviousRx, timeZoneOffSet);
        }

        /// <summary>
        /// The time goes through Utility.ToLocalTime and then Utility.ToUTCTime, both with the same
        /// offset, and the second result is returned.
        /// </summary>
        public static DateTime ConvertToLocalThenUTCTime(DateTime originalTime, double timeZoneOffset)
        {
            var sessionTimeNormalizedToCurrentTimezone = Utility.ToLocalTime(originalTime, timeZoneOffset);
            var sessionTimeInLocalTimezoneAndNormalizedToUniversalTimeZone = Utility.ToUTCTime(sessionTimeNormalizedToCurrentTimezone, timeZoneOffset);
            return sessionTimeInLocalTimezoneAndNormalizedToUniversalTimeZone;
        }

        /// <summary>
        /// A new converter is created on every call. Some sources share a converter, such as Q50
        /// and Q50P. F2, F5, BLUES, AlwaysOnAutoSet and any source without a case leave the
        /// converter null.
        /// </summary>
        private static IUDFToRxConverter GetConverter(DeviceDataSource dataSource)
        {
            IUDFToRxConverter converter = null;

            switch (dataSource)
            {
                case DeviceDataSource.ASV4:
                case DeviceDataSource.ASV4I:
                case DeviceDataSource.ASV4SystemOne:
                case DeviceDataSource.ESS1:
                    converter = new ASV4Converter();
                    break;
                case DeviceDataSource.FCV0:
                    converter = new VentFCV0Converter();
                    break;
                case DeviceDataSource.QSeries:
                    converter = new MerlinSeriesConverter();
                    break;
                case DeviceDataSource.FCV3:
                    converter = new VentFCV3Converter();
                    break;

                // These sources break out with no converter, so their data produces no
                // prescription.
                case DeviceDataSource.F2:
                    break;
                case DeviceDataSource.F5:
                    break;

                case DeviceDataSource.HTQSeries:
                    converter = new MerlinHTSeriesConverter();
                    break;

                case DeviceDataSource.BLUES:
                    break;

                case DeviceDataSource.AlwaysOnAutoSet:
                    break;

                case DeviceDataSource.OmniLab:
                    converter = new OmnilabConverter();
                    break;

                case DeviceDataSource.DreamMapper:
                    converter = new DreamStationVentConverter();
                    break;
                case DeviceDataSource.Q50:
                case DeviceDataSource.Q50P:
                    converter = new Q50SeriesConverter();
                    break;
                case DeviceDataSource.Q60Series:
                case DeviceDataSource.QSmart:
                case DeviceDataSource.Burke:
                    converter = new Q60AndTorchAutoSeriesConverter();
                    break;
                case DeviceDataSource.Nirvana:
                case DeviceDataSource.Santiago:
                    converter = new NirvanaConverter();
                    break;
            }

            return converter;
        }
    }
}
