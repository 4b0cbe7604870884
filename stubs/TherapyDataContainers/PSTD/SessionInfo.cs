// Stand-in for the maker's therapy data container library: only the members this project calls.
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// A session summary; each format version derives from it.
    /// </summary>
    public abstract class SessionInfo
    {
    }
}
