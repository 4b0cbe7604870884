namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// How a prescription came about.
    /// </summary>
    public enum PrescriptionTypes
    {
        PrescriptionOn,
        UDF,
        UDFConversion,
        AddedFromTherapyData,
        UserAdjustmentDuringTherapy,
        AddOn,
        Unconfirmed_High,
        UnitRx,
        PTD
    }
}
