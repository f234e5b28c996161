/*
 * Builds a combined hash by chaining calls: Of hashes the first item, And and AndEach fold further
 * hashes into a new immutable value, and the result converts implicitly to int.
 */
using System.Collections.Generic;

namespace Selvinix.Utilities
{
    /// <summary>
    /// Baut einen Hashcode aus mehreren Werten: HashCode.Of(a).And(b).AndEach(c).
    /// </summary>
    public struct HashCode
    {
        private readonly int _value;

        private HashCode(int value)
        {
            _value = value;
        }

        public static HashCode Of<T>(T item)
        {
            return new HashCode(Hash(item));
        }

        public HashCode And<T>(T item)
        {
            return new HashCode(Combine(_value, Hash(item)));
        }

        public HashCode AndEach<T>(IEnumerable<T> items)
        {
            // A null sequence adds nothing, but a null item inside a sequence still adds hash 0.
            if (items == null)
                return this;
            int value = _value;
            foreach (T item in items)
                value = Combine(value, Hash(item));
            return new HashCode(value);
        }

        public static implicit operator int(HashCode hashCode)
        {
            return hashCode._value;
        }

        private static int Hash<T>(T item)
        {
            return item == null ? 0 : item.GetHashCode();
        }

        private static int Combine(int h1, int h2)
        {
            unchecked
            {
                // Multiply-and-XOR wraps on overflow and keeps order significant: Of(1).And(2)
                // gives 397 ^ 2 = 399, while Of(2).And(1) gives 794 ^ 1 = 795.
                return (h1 * 397) ^ h2;
            }
        }
    }
}
