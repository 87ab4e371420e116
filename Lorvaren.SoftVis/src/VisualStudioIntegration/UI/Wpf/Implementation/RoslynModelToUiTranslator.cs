/*
 * Builds the labels shown at the target end of a diagram connector and works out where they sit.
 * GetConnectorTargetLabels maps the connector to its model relationship ids and takes at most one
 * Roslyn relationship per id. The stereotype of the first relationship then picks the label logic.
 * An association gets a multiplicity marker, member text and a full-name tooltip, and a generic
 * construction gets one label per type parameter. A lone association label whose member name only
 * repeats the related type name is dropped. GetConnectorTargetLabelCenter places the label a fixed
 * distance back from the last route point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util;
using Lorvaren.Util.UI.Wpf;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation
{
    public sealed class RoslynModelToUiTranslator : IRoslynModelToUiTranslator
    {
        /// <summary>
        /// Stripped from the member name before it is compared with the type name, so "_order" or
        /// "m_order" can match a type named Order.
        /// </summary>
        private static readonly string[] IgnoredMemberPrefixes = { "_", "m_" };

        /// <summary>
        /// Shows type parameters, parameter names and keywords such as int. No containing type or
        /// namespace is shown, which keeps the label short, while the tooltip carries the full
        /// name.
        /// </summary>
        private static readonly SymbolDisplayFormat ConnectorLabelDisplayFormat =
            new SymbolDisplayFormat(
                genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
                memberOptions: SymbolDisplayMemberOptions.IncludeParameters,
                parameterOptions: SymbolDisplayParameterOptions.IncludeName,
                miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

        /// <summary>
        /// Distance, in WPF units, from the connector's end point back to the label center.
        /// </summary>
        private const double ConnectorEndLabelOffset = 25;

        public IEnumerable<ConnectorEndLabel> GetConnectorTargetLabels(IModelBasedDiagramState modelBasedDiagramState,
            DiagramConnectorId connectorId)
        {
            var roslynBasedModelState = modelBasedDiagramState.ModelState.CastTo<IRoslynModelState>();
            // Take(1) keeps only the first Roslyn relationship for each model relationship id, so
            // an id with several matches adds one relationship. An id with none adds nothing.
            var relationships = modelBasedDiagramState.GetModelRelationshipIds(connectorId)
                .SelectMany(i => roslynBasedModelState.TryGetRoslynRelationshipsByModelRelationshipId(i).Take(1))
                .ToList();
            return GetConnectorEndLabels(relationships);
        }

        private static IEnumerable<ConnectorEndLabel> GetConnectorEndLabels(
            IReadOnlyCollection<RoslynRelationship> roslynRelationships)
        {
            // The first relationship's stereotype decides for the whole list. An empty list gives
            // null, which falls to the default case and yields no labels.
            switch (GetStereotype(roslynRelationships))
            {
                case "Association":
                    return GetAssociationConnectorEndLabels(roslynRelationships);
                case "GenericConstruction":
                    return roslynRelationships.SelectMany(GetConstructedTypeRelationshipConnectorEndLabels);
                default:
                    return Enumerable.Empty<ConnectorEndLabel>();
            }
        }

        private static string? GetStereotype(IReadOnlyCollection<RoslynRelationship> roslynRelationships)
        {
            return roslynRelationships.Any() ? roslynRelationships.First().Stereotype : default;
        }

        private static IEnumerable<ConnectorEndLabel> GetConstructedTypeRelationshipConnectorEndLabels(
            RoslynRelationship roslynRelationship)
        {
            var sourceNamedTypeSymbol = roslynRelationship.SourceSymbol.GetNativeSymbolAs<INamedTypeSymbol>();

            var sourceTypeParameters = sourceNamedTypeSymbol.TypeParameters;
            var sourceTypeArguments = sourceNamedTypeSymbol.TypeArguments;

            // Parameters and arguments are paired by index. For example, a constructed
            // Dictionary<string, int> gives "TKey:" with the name of string, and "TValue:" with
            // the name of int, each with the full type name as tooltip.
            for (var i = 0; i < sourceTypeParameters.Length; i++)
                yield return new ConnectorEndLabel(sourceTypeParameters[i].Name + ":",
                    sourceTypeArguments[i].GetName(),
                    sourceTypeArguments[i].GetFullName());
        }

        private static IEnumerable<ConnectorEndLabel> GetAssociationConnectorEndLabels(
            IEnumerable<RoslynRelationship> roslynRelationships)
        {
            var associationDetails = roslynRelationships
                .Select(i => i.RelationshipSymbol.NativeSymbol.GetAssociationDetails())
                .ToList();
            var associationLabels = associationDetails
                .Select(GetAssociationConnectorEndLabel)
                .ToList();

            // Either all labels or none are returned. Hiding is only tested when there is exactly
            // one.
            return EndLabelCanBeHidden(associationDetails, associationLabels)
                ? Enumerable.Empty<ConnectorEndLabel>()
                : associationLabels;
        }

        private static bool EndLabelCanBeHidden(IReadOnlyCollection<AssociationDetails> associationDetails,
            IReadOnlyCollection<ConnectorEndLabel> connectorEndLabels)
        {
            // Example: a single plain association through field "_order" to type Order has an
            // empty marker. "_order" becomes "order", which equals "Order" ignoring case, so the
            // label is hidden.
            return associationDetails.Count == 1
                   && connectorEndLabels.Count == 1
                   && MemberNameMatchesAssociatedTypeName(associationDetails.First(), connectorEndLabels.First());
        }

        private static bool MemberNameMatchesAssociatedTypeName(AssociationDetails associationDetails,
            ConnectorEndLabel connectorEndLabel)
        {
            var memberName = connectorEndLabel.TextColumn2.RemovePrefixes(true, IgnoredMemberPrefixes);
            var relatedTypeName = GetRelatedTypeName(associationDetails.ModeledRelatedTypeSymbol);

            // Optional, collection and dictionary associations have a non-empty marker, so their
            // labels are never hidden.
            return string.IsNullOrEmpty(connectorEndLabel.TextColumn1)
                   && string.Equals(memberName, relatedTypeName, StringComparison.OrdinalIgnoreCase);
        }

        private static ConnectorEndLabel GetAssociationConnectorEndLabel(AssociationDetails associationDetails)
        {
            return new ConnectorEndLabel(
                GetMultiplicityMarker(associationDetails),
                GetLabelText(associationDetails),
                GetAssociationLabelTooltip(associationDetails));
        }

        private static string GetMultiplicityMarker(AssociationDetails associationDetails)
        {
            // ToDictionary shows the key type's name in brackets. Any kind not listed throws.
            return associationDetails.AssociationKind switch
            {
                AssociationKind.Normal => string.Empty,
                AssociationKind.Optional => "0..1",
                AssociationKind.ToCollection => "*",
                AssociationKind.ToDictionary => $"[{associationDetails.RelatedKeyTypeSymbol.GetName()}]",
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private static string GetLabelText(AssociationDetails associationDetails)
        {
            return associationDetails.RelationshipSymbol.ToDisplayString(ConnectorLabelDisplayFormat);
        }

        private static string GetRelatedTypeName(ITypeSymbol typeSymbol)
        {
            // Interfaces lose a leading "I", so a member named Order also matches type IOrder.
            return typeSymbol.TypeKind == TypeKind.Interface
                ? typeSymbol.Name.RemovePrefix("I")
                : typeSymbol.Name;
        }

        private static string GetAssociationLabelTooltip(AssociationDetails associationDetails)
        {
            return associationDetails.RelationshipSymbol.GetFullName();
        }

        public Point GetConnectorTargetLabelCenter(Point[] routePoints)
        {
            // Fewer than two points give no segment to follow, so the origin is returned.
            if (routePoints.Length <= 1)
                return new Point();

            var labelPoint = routePoints.Last();
            // The label is moved back from the end along the final segment. If Normal yields a
            // unit vector, a segment from (0,0) to (100,0) puts the center at (75,0).
            var unitDirection = routePoints.ToVectors().Last().Normal();
            return labelPoint + unitDirection * -ConnectorEndLabelOffset;
        }
    }
}
