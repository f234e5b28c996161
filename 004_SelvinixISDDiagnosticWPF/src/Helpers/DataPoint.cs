namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// An immutable pair of a key (for example a time) and a value.
    /// </summary>
    public class DataPoint<TKey, TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint{TKey, TValue}"/> class.
        /// </summary>
        public DataPoint(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public TKey Key { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public TValue Value { get; }
    }
}
