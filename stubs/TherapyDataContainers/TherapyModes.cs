// Stand-in for the maker's therapy data container library: only the members this project calls.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// Therapy modes a device reports for a session.
    /// </summary>
    public enum TherapyModes
    {
        CPAP,
        AutoCPAP,
        CPAPPlus,
        AutoCPAPPlus,
        CPAPPlusExtended,
        AutoCPAPPlusExtended,
        CPAPTrial,
        AutoCPAPTrial,
        CPAPPlusTrial,
        AutoCPAPPlusTrial,
        S,
        ST,
        T,
        ASV,
        Asv,
        TimedAsvDiscreteCurve,
        AVAPS,
        ResMed_S9_ASV,
        ResMed_S9_CPAP,
        Mandibular_Repositioning,
        Auto_with_EPAP,
        CPAP_Trial,
        Bi_Level_Trial,
        Auto_Adjust_Pressure_Trial,
        Auto_Flex_Lock_Trial,
        BackUp,
        CPAPRamp,
        DualLevel,
        PressurePressureSupportVariable,
        PressureEnablePressureSupportVariable,
        AutoCpapPressureSupportVariable,
        PressureEnableAutoPressureSupportVariable,
        PressurePressureSupportFixed,
        AutoCpapPressureSupportFixed,
        BiLevelPsvAutoTrial,
        BiLevelSpontaneousAutoTrial,
        BiLevelTimedAutoTrial,
        BiLevelSpontaneousTimedAutoTrial
    }
}
