/*
 * Wraps a reference that may be null, so absence shows as HasValue false. Any T converts to it
 * implicitly, and reading Value when it is absent throws.
 */
using System;

namespace LANRAVAN.Infrastructure.Functional
{
    /// <summary>
    /// A value that may be absent; null converts to no value.
    /// </summary>
    public struct Maybe<T> where T : class
    {
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
        }

        /// <summary>
        /// A default Maybe also has no value, because its field is null.
        /// </summary>
        public bool HasValue => _value != null;
        public bool HasNoValue => !HasValue;

        public T Value
        {
            get
            {
                if (HasNoValue)
                    throw new InvalidOperationException("Maybe has no value");
                return _value;
            }
        }

        public static implicit operator Maybe<T>(T value)
        {
            return new Maybe<T>(value);
        }
    }
}
