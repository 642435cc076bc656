using System;

namespace SetupUI.Framework
{
    /// <summary>
    /// A way to strictly specify whether a value is present or not, as opposed to using null to indicate that
    /// there is no value. 
    /// </summary>
    /// <typeparam name="T">The type of the value we want to wrap around.</typeparam>
    public class Maybe<T> : IEquatable<Maybe<T>>
    {
        public static readonly Maybe<T> Empty = new Maybe<T>();
        private T _value;
        private bool _hasValue;

        /// <summary>
        /// Create an instance of Maybe that has the value set
        /// </summary>
        public Maybe(T value)
        {
            _value = value;
            _hasValue = true;
        }

        /// <summary>
        /// Create an instance of Maybe that does not have a value set.
        /// </summary>
        public Maybe()
        {
            _hasValue = false;
        }

        /// <summary>
        /// Indicates whether there is a value available
        /// </summary>
        public bool HasValue
        {
            get { return _hasValue; }
        }

        /// <summary>
        /// The value. Note that this fails miserably if you have not checked first whether a value exists.
        /// </summary>
        public T Value
        {
            get
            {
                if (!HasValue)
                {
                    throw new InvalidOperationException("There is no value available");
                }

                return _value;
            }
        }

        /// <summary>
        /// Indicates whether the other is equal to this instance.
        /// </summary>
        public bool Equals(Maybe<T> other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other._hasValue == _hasValue && Equals(other._value, _value);
        }

        /// <summary>
        /// Indicates whether the object you specify is equal to this instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != typeof (Maybe<T>))
            {
                return false;
            }
            return Equals((Maybe<T>) obj);
        }

        /// <summary>
        /// Gets the hashcode for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            if (!_hasValue)
            {
                return typeof(T).GetHashCode();
            }
            return _value == null ? 0 : _value.GetHashCode();
        }

        public static bool operator ==(Maybe<T> left, Maybe<T> right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Maybe<T> left, Maybe<T> right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Converts any item to a Maybe, i.e: you can do Maybe<int> myValue = 10;
        /// </summary>
        public static implicit operator Maybe<T>(T item)
        {
            if (item == null)
            {
                return Empty;
            }
            return new Maybe<T>(item);
        }

        /// <summary>
        /// Performs the given action when it HasValue.
        /// </summary>
        public Maybe<T> WhenHasValue(Action<T> action)
        {
            if (_hasValue)
            {
                action(_value);
            }
            return this;
        }
    }
}
