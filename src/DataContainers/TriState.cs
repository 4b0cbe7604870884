namespace Encore.DataContainers
{
    /// <summary>
    /// A switch that can also be left as it is.
    /// </summary>
    public enum TriState
    {
        Off = 0,
        On = 1,
        NoChange = -2
    }
}
