using System;
using Zentevik.Obtedex.TherapyDataContainers;

namespace Encore.DataContainers
{
    /// <summary>
    /// Maps device therapy modes to unit modes.
    /// </summary>
    public static class TherapyModeUtilities
    {
        /// <summary>
        /// Returns the unit mode of the same name as the device's therapy mode, else Unknown.
        /// </summary>
        public static UnitModes MapTherapyModes(this TherapyModes therapyMode)
        {
            UnitModes unitMode;
            return Enum.IsDefined(therapyMode) && Enum.TryParse(therapyMode.ToString(), out unitMode) ? unitMode : UnitModes.Unknown;
        }
    }
}
