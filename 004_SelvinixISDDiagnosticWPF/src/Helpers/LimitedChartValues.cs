using System;
using LiveCharts;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// Chart values that hold at most <see cref="Limit"/> points and drop the oldest ones beyond it.
    /// Changes are made and raised on the UI thread, so points may be added from a worker thread
    /// while a chart is bound.
    /// </summary>
    public class LimitedChartValues<T> : ChartValues<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedChartValues{T}"/> class.
        /// </summary>
        /// <param name="limit">The maximum number of points.</param>
        public LimitedChartValues(int limit)
        {
            if (limit < 1)
                throw new ArgumentOutOfRangeException(nameof(limit));

            Limit = limit;
        }

        /// <summary>
        /// Gets the maximum number of points.
        /// </summary>
        public int Limit { get; }

        protected override void InsertItem(int index, T item)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                base.InsertItem(Math.Min(index, Count), item);

                while (Count > Limit)
                    base.RemoveItem(0);
            });
        }

        protected override void ClearItems()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => base.ClearItems());
        }
    }
}
