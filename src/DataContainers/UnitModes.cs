/*
 * Members are matched to TherapyModes by name, not by number. TherapyModes.CPAP is 0 while
 * UnitModes.CPAP is 1, and every value here is one above its namesake there.
 */
namespace Encore.DataContainers
{
    /// <summary>
    /// Therapy modes of a unit. Each value is the ID of the mode's row in the mode table.
    /// </summary>
    public enum UnitModes
    {
        /// <summary>
        /// Unknown has no TherapyModes namesake; MapTherapyModes returns it for any value outside
        /// the defined names, such as (TherapyModes)99.
        /// </summary>
        Unknown = 0,
        CPAP = 1,
        AutoCPAP = 2,
        CPAPPlus = 3,
        AutoCPAPPlus = 4,
        CPAPPlusExtended = 5,
        AutoCPAPPlusExtended = 6,
        CPAPTrial = 7,
        AutoCPAPTrial = 8,
        CPAPPlusTrial = 9,
        AutoCPAPPlusTrial = 10,
        S = 11,
        ST = 12,
        T = 13,
        ASV = 14,
        /// <summary>
        /// ASV and Asv differ only in case and stay separate, because the name match is
        /// case-sensitive: TherapyModes.Asv maps to 15, not 14.
        /// </summary>
        Asv = 15,
        TimedAsvDiscreteCurve = 16,
        AVAPS = 17,
        ResMed_S9_ASV = 18,
        ResMed_S9_CPAP = 19,
        Mandibular_Repositioning = 20,
        Auto_with_EPAP = 21,
        CPAP_Trial = 22,
        Bi_Level_Trial = 23,
        Auto_Adjust_Pressure_Trial = 24,
        Auto_Flex_Lock_Trial = 25,
        BackUp = 26,
        CPAPRamp = 27,
        DualLevel = 28,
        PressurePressureSupportVariable = 29,
        PressureEnablePressureSupportVariable = 30,
        AutoCpapPressureSupportVariable = 31,
        PressureEnableAutoPressureSupportVariable = 32,
        PressurePressureSupportFixed = 33,
        AutoCpapPressureSupportFixed = 34,
        BiLevelPsvAutoTrial = 35,
        BiLevelSpontaneousAutoTrial = 36,
        BiLevelTimedAutoTrial = 37,
        BiLevelSpontaneousTimedAutoTrial = 38
    }
}
