namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// The state of a prescription.
    /// </summary>
    public enum PrescriptionState
    {
        Confirmed,
        Ordered,
        BeingTested,
        Production,
        Active,
        Completed,
        UDFRxEntered,
        AllocatedInUnit,
        Unlocked
    }
}
