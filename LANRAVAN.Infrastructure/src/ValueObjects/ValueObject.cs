/*
 * Gives subclasses value equality. Each subclass supplies its components in order, and Equals,
 * GetHashCode and == all come from that sequence, so equal components give equal hashes.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Infrastructure.ValueObjects
{
    /// <summary>
    /// Equality by the components a subclass yields, not by reference.
    /// </summary>
    public abstract class ValueObject<T> where T : ValueObject<T>
    {
        protected abstract IEnumerable<object> GetEqualityComponents();

        public override bool Equals(object obj)
        {
            var other = obj as T;
            if (ReferenceEquals(other, null))
                return false;
            return GetEqualityComponents().SequenceEqual(other.GetEqualityComponents());
        }

        public override int GetHashCode()
        {
            // Starts at 17, then for each component multiplies by 23 and adds that component's
            // hash, with null counting as 0. Unchecked lets overflow wrap.
            return GetEqualityComponents()
                .Aggregate(17, (current, component) => unchecked(current * 23 + (component?.GetHashCode() ?? 0)));
        }

        public static bool operator ==(ValueObject<T> a, ValueObject<T> b)
        {
            // Two nulls are equal, and a null left operand equals nothing else.
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(ValueObject<T> a, ValueObject<T> b)
        {
            return !(a == b);
        }
    }
}
