using System.Collections.Generic;

namespace MellaLor.Utilities.Extensions
{
    /// <summary>
    /// Wraps a value so it can serve as a key (GroupBy, dictionaries): two wrappers are equal when
    /// their values are equal, null included.
    /// </summary>
    public class ComparableValue<T>
    {
        public ComparableValue(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ComparableValue<T>;
            return other != null && EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : EqualityComparer<T>.Default.GetHashCode(Value);
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }
}
