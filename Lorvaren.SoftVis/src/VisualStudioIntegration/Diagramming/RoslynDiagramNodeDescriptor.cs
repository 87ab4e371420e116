/*
 * Holds the display data for one diagram node built from code symbols: name, full name, symbol
 * ids, description and its visibility, modifiers, accessibility and origin. It is a record, but
 * equality and hashing are written out by hand so the symbol id list is compared with SetEquals
 * and hashed item by item rather than by reference.
 */
using System;
using System.Collections.Immutable;
using Lorvaren.Util;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using MoreLinq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    public record RoslynDiagramNodeDescriptor(
        string SymbolName, 
        string FullName = null,
        IImmutableList<RoslynSymbolId> SymbolIds = null,
        string Description = null, 
        bool IsDescriptionVisible = false,
        bool IsAbstract = false,
        bool IsStatic = false,
        ModelNodeAccessibility Accessibility = ModelNodeAccessibility.NotApplicable,
        ModelOrigin Origin = ModelOrigin.Unknown) : IEquatable<RoslynDiagramNodeDescriptor>
    {
        /// <summary>
        /// The base record returns itself unchanged; the namespace descriptor overrides this to
        /// return a copy with the flag set.
        /// </summary>
        public virtual RoslynDiagramNodeDescriptor WithIsDescriptionVisible(bool newValue) => this;

        public virtual bool Equals(RoslynDiagramNodeDescriptor other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return Accessibility == other.Accessibility &&
                   Description == other.Description &&
                   IsDescriptionVisible == other.IsDescriptionVisible &&
                   FullName == other.FullName &&
                   IsAbstract == other.IsAbstract &&
                   IsStatic == other.IsStatic &&
                   Origin == other.Origin &&
                   SymbolIds.SetEquals(other.SymbolIds) &&
                   SymbolName == other.SymbolName;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies the running hash by 397 and XORs in the next property,
                // wrapping on overflow inside unchecked; null strings and a null id list add 0.
                var hashCode = (int)Accessibility;
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsDescriptionVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ (FullName != null ? FullName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsAbstract.GetHashCode();
                hashCode = (hashCode * 397) ^ IsStatic.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Origin;
                hashCode = (hashCode * 397) ^ (SymbolIds != null ? SymbolIds.GetHashCodeOfOrderedItems() : 0);
                hashCode = (hashCode * 397) ^ SymbolName.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Lists the symbol ids separated by ", ", or gives an empty string when SymbolIds is null.
        /// </summary>
        public override string ToString() => SymbolIds == null ? string.Empty : SymbolIds.ToDelimitedString(", ");
    }
}
