// Stand-in for the maker's therapy data container library: only the members this project calls.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// The device family whose data a container holds.
    /// </summary>
    public enum DeviceDataSource
    {
        ASV4,
        ASV4I,
        ASV4SystemOne,
        ESS1,
        FCV0,
        FCV3,
        QSeries,
        HTQSeries,
        F2,
        F5,
        BLUES,
        AlwaysOnAutoSet,
        OmniLab,
        DreamMapper,
        Q50,
        Q50P,
        Q60Series,
        QSmart,
        Burke,
        Nirvana,
        Santiago
    }
}
