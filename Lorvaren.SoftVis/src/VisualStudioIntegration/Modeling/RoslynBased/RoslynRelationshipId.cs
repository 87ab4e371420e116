/*
 * Wraps the pipe-joined string built by RoslynRelationshipIdFactory as a relationship identifier
 * with ordinal equality, hashing and ordering. TrySplit parses the string back into source id,
 * stereotype and target id. It accepts three parts, or four when a relationship symbol id is
 * appended. ToRoslynConnectorId uses that split to drop the fourth part, and a string that does
 * not split into three or four parts passes through unchanged.
 */
using System;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public sealed class RoslynRelationshipId : IEquatable<RoslynRelationshipId>, IComparable<RoslynRelationshipId>,
        IComparable
    {
        private readonly string _id;

        public RoslynRelationshipId(string id)
        {
            _id = id;
        }

        public override string ToString() => _id;

        /// <summary>
        /// A connector stands for the relationships between the same two symbols with the same stereotype, so its id
        /// leaves out the relationship symbol part.
        /// </summary>
        public RoslynConnectorId ToRoslynConnectorId()
            => TrySplit().Match(
                i => new RoslynConnectorId($"{i.SourceSymbolId}|{i.Stereotype}|{i.TargetSymbolId}"),
                () => new RoslynConnectorId(_id));

        /// <summary>
        /// The source symbol id, the stereotype and the target symbol id that RoslynRelationshipIdFactory joined.
        /// </summary>
        public Maybe<(RoslynSymbolId SourceSymbolId, string Stereotype, RoslynSymbolId TargetSymbolId)> TrySplit()
        {
            // The split lines up with what the factory joined only if no part contains '|'. Any
            // other count, such as five parts, yields Nothing.
            var parts = _id.Split('|');
            return parts.Length == 3 || parts.Length == 4
                ? (new RoslynSymbolId(parts[0]), parts[1], new RoslynSymbolId(parts[2])).ToMaybe()
                : Maybe<(RoslynSymbolId, string, RoslynSymbolId)>.Nothing;
        }

        #region Equality

        public bool Equals(RoslynRelationshipId other)
        {
            if (other is null)
                return false;

            // Ordinal comparison matches CompareTo, so ids that are equal here also compare as 0.
            return ReferenceEquals(this, other) || string.Equals(_id, other._id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            return obj is RoslynRelationshipId other && Equals(other);
        }

        public override int GetHashCode() => _id.GetHashCode();

        public static bool operator ==(RoslynRelationshipId left, RoslynRelationshipId right) => Equals(left, right);
        public static bool operator !=(RoslynRelationshipId left, RoslynRelationshipId right) => !Equals(left, right);

        #endregion

        #region Comparison

        public int CompareTo(RoslynRelationshipId other)
        {
            if (ReferenceEquals(this, other))
                return 0;

            if (other is null)
                return 1;

            // Ordinal ordering sorts by character code, so for ASCII text uppercase ids sort
            // before lowercase ones.
            return string.Compare(_id, other._id, StringComparison.Ordinal);
        }

        public int CompareTo(object obj)
        {
            if (obj is null)
                return 1;

            if (ReferenceEquals(this, obj))
                return 0;

            // A non-null object of another type is rejected with ArgumentException instead of
            // being ordered.
            if (!(obj is RoslynRelationshipId other))
                throw new ArgumentException("Object must be of type " + nameof(RoslynRelationshipId));

            return CompareTo(other);
        }

        #endregion
    }
}
