/*
 * Wraps a string as a connector identifier with value semantics. Equality, hashing and ordering
 * all go through the wrapped string, so two instances built from the same text work as the same
 * dictionary key and sort by ordinal character codes. The == and != operators go through the
 * static object.Equals, which handles nulls before it calls the override.
 */
using System;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public sealed class RoslynConnectorId : IEquatable<RoslynConnectorId>, IComparable<RoslynConnectorId>, IComparable
    {
        private readonly string _id;

        public RoslynConnectorId(string id)
        {
            // The string is stored as given, with no trimming or case folding, so ids that differ
            // only in case are distinct.
            _id = id;
        }

        public override string ToString() => _id;

        #region Equality

        public bool Equals(RoslynConnectorId other)
        {
            if (other is null)
                return false;

            // Ordinal comparison matches the ordinal ordering in CompareTo, so Equals and
            // CompareTo agree on which ids are the same.
            return ReferenceEquals(this, other) || string.Equals(_id, other._id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            return obj is RoslynConnectorId other && Equals(other);
        }

        public override int GetHashCode() => _id.GetHashCode();

        /// <summary>
        /// Static object.Equals returns true for two nulls and false for one null, and otherwise
        /// calls the Equals(object) override.
        /// </summary>
        public static bool operator ==(RoslynConnectorId left, RoslynConnectorId right) => Equals(left, right);
        public static bool operator !=(RoslynConnectorId left, RoslynConnectorId right) => !Equals(left, right);

        #endregion

        #region Comparison

        public int CompareTo(RoslynConnectorId other)
        {
            if (ReferenceEquals(this, other))
                return 0;

            // A non-null id sorts after null, as the usual IComparable convention has it.
            if (other is null)
                return 1;

            return string.Compare(_id, other._id, StringComparison.Ordinal);
        }

        public int CompareTo(object obj)
        {
            if (obj is null)
                return 1;

            if (ReferenceEquals(this, obj))
                return 0;

            // A non-null object of any other type is rejected with ArgumentException rather than
            // ordered.
            if (!(obj is RoslynConnectorId other))
                throw new ArgumentException("Object must be of type " + nameof(RoslynConnectorId));

            return CompareTo(other);
        }

        #endregion
    }
}
