/*
 * Wraps an identifier string and compares it ordinally for both equality and ordering, so ids can
 * serve as dictionary keys and be sorted consistently.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using System;

    /// <summary>
    /// Identifies a Roslyn symbol.
    /// </summary>
    public sealed class RoslynSymbolId : IEquatable<RoslynSymbolId>, IComparable<RoslynSymbolId>, IComparable
    {
        private readonly string _id;

        public RoslynSymbolId(string id)
        {
            _id = id;
        }

        public override string ToString() => _id;

        public bool Equals(RoslynSymbolId other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(_id, other._id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            // Delegates to the typed Equals on obj, so null or any object of another type yields
            // false.
            return ReferenceEquals(this, obj) || (obj as RoslynSymbolId)?.Equals(this) == true;
        }

        /// <summary>
        /// The default string hash agrees with the ordinal equality used above.
        /// </summary>
        public override int GetHashCode() => _id.GetHashCode();

        public static bool operator ==(RoslynSymbolId left, RoslynSymbolId right) => Equals(left, right);
        public static bool operator !=(RoslynSymbolId left, RoslynSymbolId right) => !Equals(left, right);

        public int CompareTo(RoslynSymbolId other)
        {
            if (ReferenceEquals(this, other)) return 0;
            // A null id sorts before any non-null one.
            if (ReferenceEquals(null, other)) return 1;
            return string.Compare(_id, other._id, StringComparison.Ordinal);
        }

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(null, obj)) return 1;
            if (ReferenceEquals(this, obj)) return 0;
            if (!(obj is RoslynSymbolId otherId))
                throw new ArgumentException("Object must be of type RoslynSymbolId");
            return CompareTo(otherId);
        }

        /// <summary>
        /// Ids whose text begins with an opening brace count as version 2, all others as version 1;
        /// e.g. "{x}" gives 2 and "x" gives 1.
        /// </summary>
        public int GetVersion() => ToString()[0] == '{' ? 2 : 1;
    }
}
