using System;
using System.Collections.ObjectModel;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}"/> that holds at most <see cref="Limit"/> items and drops the
    /// oldest ones (from the start) beyond it. Changes are made and raised on the UI thread, so
    /// items may be added from a worker thread while a view is bound.
    /// </summary>
    public class LimitedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="limit">The maximum number of items.</param>
        public LimitedObservableCollection(int limit)
        {
            Limit = limit;
        }

        /// <summary>
        /// Gets the maximum number of items.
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
    }
}
