/*
 * A value that may be absent, used for the results of pickers and dialogs: Empty stands for
 * "cancelled / nothing chosen", so a chosen null or empty value is never confused with it.
 */
using System;

namespace IxleLia.Framework
{
    public class Maybe<T>
    {
        public static readonly Maybe<T> Empty = new Maybe<T>();

        private readonly T _value;

        public Maybe(T value)
        {
            _value = value;
            HasValue = true;
        }

        private Maybe()
        {
        }

        public bool HasValue { get; }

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
        /// Null converts to Empty; any other value, including a value type's default, is kept.
        /// </summary>
        public static implicit operator Maybe<T>(T value)
        {
            return value == null ? Empty : new Maybe<T>(value);
        }

        /// <summary>
        /// Runs the action only when a value is present.
        /// </summary>
        public Maybe<T> WhenHasValue(Action<T> action)
        {
            if (HasValue)
            {
                action(_value);
            }
            return this;
        }
    }
}
