// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// a point in time with a value.
using System;

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A chart point at a time.
    /// </summary>
    public class DateTimePoint
    {
        public DateTimePoint(DateTime dateTime, double value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; }

        public double Value { get; }
    }
}
