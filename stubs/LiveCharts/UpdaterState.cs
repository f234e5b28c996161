// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// whether a chart is running or paused.
namespace LiveCharts
{
    /// <summary>
    /// Whether a chart is running or paused; the stand-in only holds the state.
    /// </summary>
    public enum UpdaterState
    {
        Running,
        Paused
    }
}
