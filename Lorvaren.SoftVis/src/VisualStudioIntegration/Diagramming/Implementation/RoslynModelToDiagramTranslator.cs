/*
 * Builds the labels drawn at the target end of diagram connectors from Roslyn relationships.
 * GetConnectorTargetLabels picks a builder by stereotype. An association yields a single label
 * made of a multiplicity marker, the member's display text, the member's full name as tooltip, and
 * a flag telling whether the label can be hidden. A generic construction yields one label per type
 * parameter, each paired with its type argument. Any other stereotype yields no labels. The
 * helpers are static and share only two static read-only settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Lorvaren.SoftVis.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation
{
    /// <summary>
    /// Translates Roslyn objects to diagram objects.
    /// </summary>
    public sealed class RoslynModelToDiagramTranslator : IRoslynModelToDiagramTranslator
    {
        /// <summary>
        /// Leading prefixes are removed, with ignoreCase set, from member names before they are
        /// compared with the related type's name, so a field named _order can match a type named
        /// Order.
        /// </summary>
        private static readonly string[] IgnoredMemberPrefixes = { "_", "m_" };
        /// <summary>
        /// Renders the relationship member as its bare name, without containing type or namespace.
        /// Methods show parameter names only, generics keep their type parameters, and built-in
        /// types use keywords such as int.
        /// </summary>
        private static readonly SymbolDisplayFormat ConnectorLabelDisplayFormat = new SymbolDisplayFormat(
            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameOnly,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            memberOptions: SymbolDisplayMemberOptions.IncludeParameters,
            delegateStyle: SymbolDisplayDelegateStyle.NameOnly,
            extensionMethodStyle: SymbolDisplayExtensionMethodStyle.Default,
            parameterOptions: SymbolDisplayParameterOptions.IncludeName,
            propertyStyle: SymbolDisplayPropertyStyle.NameOnly,
            localOptions: SymbolDisplayLocalOptions.None,
            kindOptions: SymbolDisplayKindOptions.None,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

        public IReadOnlyCollection<ConnectorEndLabel> GetConnectorTargetLabels(RoslynRelationship roslynRelationship)
        {
            switch (roslynRelationship.Stereotype)
            {
                case "Association":
                    return new[] { GetAssociationConnectorEndLabel(roslynRelationship) };

                case "GenericConstruction":
                    // ToList runs the lazy iterator once, so the caller gets a fixed collection.
                    return GetConstructedTypeRelationshipConnectorEndLabels(roslynRelationship).ToList();

                // Unlabelled stereotypes still get a non-null empty collection.
                default:
                    return Array.Empty<ConnectorEndLabel>();
            }
        }

		/// <summary>
		/// Pairs each type parameter with the type argument at the same index. For example,
		/// List&lt;T&gt; constructed with string gives the label "T:", the argument's name as text
		/// and its full name as tooltip. These labels are never hideable.
		/// </summary>
		private static IEnumerable<ConnectorEndLabel> GetConstructedTypeRelationshipConnectorEndLabels(RoslynRelationship roslynRelationship)
        {
            var namedTypeSymbol = roslynRelationship.SourceSymbol.GetNativeSymbolAs<INamedTypeSymbol>();

            var typeParameters = namedTypeSymbol.TypeParameters;
            var typeArguments = namedTypeSymbol.TypeArguments;

			for (int i = 0; i < typeParameters.Length; i++)
			{
				yield return new ConnectorEndLabel(
					typeParameters[i].Name + ":",
					typeArguments[i].GetName(),
                    typeArguments[i].GetFullName(),
                    false);
			}
        }

        private static ConnectorEndLabel GetAssociationConnectorEndLabel(RoslynRelationship roslynRelationship)
        {
            var associationDetails = roslynRelationship.RelationshipSymbol.NativeSymbol.GetAssociationDetails();

            var multiplicityMarker = GetMultiplicityMarker(associationDetails);
            var labelText = GetLabelText(associationDetails);
            var labelTooltip = GetAssociationLabelTooltip(associationDetails);
            var canBeHidden = MemberNameMatchesAssociatedTypeName(associationDetails, labelText, multiplicityMarker);

            return new ConnectorEndLabel(multiplicityMarker, labelText, labelTooltip, canBeHidden);
        }

        /// <summary>
        /// The label is hideable only when there is no multiplicity marker and the member name,
        /// without the prefix, equals the related type's name ignoring case. For example, a plain
        /// field _customer of type ICustomer is hideable.
        /// </summary>
        private static bool MemberNameMatchesAssociatedTypeName(AssociationDetails associationDetails, string memberName, string multiplicityMarker)
        {
            var simpleMemberName = memberName.RemovePrefixes(ignoreCase: true, prefixes: IgnoredMemberPrefixes);
            var relatedTypeName = GetRelatedTypeName(associationDetails.ModeledRelatedTypeSymbol);

            return string.IsNullOrEmpty(multiplicityMarker) &&
                   string.Equals(simpleMemberName, relatedTypeName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Normal associations get no marker, optional ones get "0..1" and collections get "*".
        /// Dictionaries get the key type's name in brackets, so a Guid key gives "[Guid]". Any
        /// unknown kind throws.
        /// </summary>
        private static string GetMultiplicityMarker(AssociationDetails associationDetails)
        {
            switch (associationDetails.AssociationKind)
            {
                case AssociationKind.Normal:
                    return string.Empty;
                case AssociationKind.Optional:
                    return "0..1";
                case AssociationKind.ToCollection:
                    return "*";
                case AssociationKind.ToDictionary:
                    return "[" + associationDetails.RelatedKeyTypeSymbol.GetName() + "]";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string GetLabelText(AssociationDetails associationDetails)
        {
            return associationDetails.RelationshipSymbol.ToDisplayString(ConnectorLabelDisplayFormat);
        }

        private static string GetRelatedTypeName(ITypeSymbol typeSymbol)
        {
            // Interfaces drop a leading I, so IOrder compares as Order; other type kinds keep
            // their name.
            return typeSymbol.TypeKind == TypeKind.Interface 
                ? typeSymbol.Name.RemovePrefix("I", false) 
                : typeSymbol.Name;
        }

        private static string GetAssociationLabelTooltip(AssociationDetails associationDetails)
        {
            return associationDetails.RelationshipSymbol.GetFullName();
        }
    }
}
