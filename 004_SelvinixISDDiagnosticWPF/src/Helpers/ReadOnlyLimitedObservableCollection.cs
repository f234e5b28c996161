using System.Collections.ObjectModel;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// A read-only view of a <see cref="LimitedObservableCollection{T}"/> that passes on its changes.
    /// </summary>
    public class ReadOnlyLimitedObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyLimitedObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="list">The collection to wrap.</param>
        public ReadOnlyLimitedObservableCollection(LimitedObservableCollection<T> list)
            : base(list)
        {
        }
    }
}
