using System;
using LiveCharts;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// Chart values that hold at most the given number of points and drop the oldest ones beyond it.
    /// Changes are made and raised on the UI thread, so points may be added from a worker thread
    /// while a chart is bound.
    /// </summary>
    public class LimitedChartValues<T> : ChartValues<T>
    {
        private readonly int _limit;

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedChartValues{T}"/> class.
        /// </summary>
        /// <param name="limit">The maximum number of points.</param>
        public LimitedChartValues(int limit)
        {
            _limit = limit;
        }

        protected override void InsertItem(int index, T item)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                base.InsertItem(Math.Min(index, Count), item);

                while (Count > _limit)
                    base.RemoveItem(0);
            });
        }

        protected override void ClearItems()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => base.ClearItems());
        }
    }
}
