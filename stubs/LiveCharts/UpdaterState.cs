// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry): whether a chart draws its data.
namespace LiveCharts
{
    /// <summary>
    /// Whether a chart draws its data (Running) or holds still (Paused).
    /// </summary>
    public enum UpdaterState
    {
        Running,
        Paused
    }
}
