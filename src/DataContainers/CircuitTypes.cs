namespace Encore.DataContainers
{
    /// <summary>
    /// Circuit types of a prescription.
    /// </summary>
    public enum CircuitTypes
    {
        NA
    }
}
