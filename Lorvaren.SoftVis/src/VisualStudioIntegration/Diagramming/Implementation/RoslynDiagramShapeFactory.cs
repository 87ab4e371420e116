/*
 * Builds the diagram nodes and connectors that show a Roslyn model's nodes and relationships. Both
 * create methods cast the diagram's model state to IRoslynModelState, so they work only over a
 * Roslyn model. They take the Roslyn symbol or relationships mapped to the model element and turn
 * them into a descriptor that becomes the shape's payload. Each new shape gets a fresh id from the
 * injected generator. CreateConnector merges every Roslyn relationship behind one model
 * relationship into one descriptor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.Util;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation
{
    /// <summary>
    /// Creates the diagram nodes and connectors of a Roslyn model, with the Roslyn descriptors of
    /// their symbols and relationships as payloads. New nodes get their stereotype's minimal header
    /// size until the UI measures them.
    /// </summary>
    public sealed class RoslynDiagramShapeFactory : IModelBasedDiagramShapeFactory
    {
        /// <summary>
        /// Source of the ids of every node and connector that this factory creates.
        /// </summary>
        private readonly IDiagramShapeIdGenerator _diagramShapeIdGenerator;
        /// <summary>
        /// Used only for connector end labels; node descriptors are built from the symbol alone.
        /// </summary>
        private readonly IRoslynModelToDiagramTranslator _roslynModelToDiagramTranslator;

        public RoslynDiagramShapeFactory(IDiagramShapeIdGenerator diagramShapeIdGenerator,
            IRoslynModelToDiagramTranslator roslynModelToDiagramTranslator)
        {
            _diagramShapeIdGenerator = diagramShapeIdGenerator;
            _roslynModelToDiagramTranslator = roslynModelToDiagramTranslator;
        }

        /// <summary>
        /// Expects the model node to be mapped to a Roslyn symbol, because it reads the lookup's
        /// Value without checking it.
        /// </summary>
        public IDiagramNode CreateNode(IModelBasedDiagramState diagramState, ModelNodeId modelNodeId, Size2D? initialSize, Point2D? initialCenter)
        {
            var modelNode = diagramState.ModelState.GetNode(modelNodeId);
            var roslynSymbol = ((IRoslynModelState)diagramState.ModelState).TryGetRoslynSymbolByModelNodeId(modelNodeId).Value;
            // A diagram that has never set the property has a null value here, so its nodes start
            // with descriptions hidden.
            var isDescriptionVisible = DiagramProperties.GetAreNodeDescriptionsVisible(diagramState) ?? false;
            var descriptor = CreateNodeDescriptor(roslynSymbol, modelNode.Stereotype, isDescriptionVisible);

            // A size passed by the caller wins. Otherwise the stereotype's header minimum size is
            // used.
            var size = initialSize ?? diagramState.DiagramFeatureProvider.GetHeaderMinSize(modelNode.Stereotype);
            // The caller gives a center, but the node stores its top-left corner. A node with no
            // center is centered on the origin.
            var topLeft = Rect2D.CreateFromCenterAndSize(initialCenter ?? new Point2D(0, 0), size).TopLeft;

            // The display name comes from the model node, and the full name comes from the
            // descriptor built above. The node starts in automatic layout mode.
            return new DiagramNode(_diagramShapeIdGenerator.CreateDiagramNodeId(), modelNode.Name, modelNode.Stereotype, descriptor.FullName,
                descriptor, DateTime.UtcNow, topLeft, size, size, size, new Vector2D(0, size.Height), Size2D.Zero,
                DiagramShapeLayoutMode.Automatic);
        }

        public IDiagramConnector CreateConnector(IModelBasedDiagramState diagramState, ModelRelationshipId relationshipId,
            IDiagramNode sourceNode, IDiagramNode targetNode)
        {
            var relationship = diagramState.ModelState.GetRelationship(relationshipId);
            // The list is materialized once because both First and the descriptor read it. First
            // needs at least one Roslyn relationship behind the model relationship.
            var roslynRelationships = ((IRoslynModelState)diagramState.ModelState).TryGetRoslynRelationshipsByModelRelationshipId(relationshipId).ToList();

            // The connector's stereotype is the model relationship's. Its payload is built from
            // the first Roslyn relationship together with all of them.
            return new DiagramConnector(_diagramShapeIdGenerator.CreateDiagramConnectorId(), sourceNode.Id, targetNode.Id,
                relationship.Stereotype, null, default, CreateConnectorDescriptor(roslynRelationships.First(), roslynRelationships));
        }

        /// <summary>
        /// One association connector stands for every field and property that relate the same two
        /// types, each with its own label.
        /// </summary>
        private IRoslynDiagramConnectorDescriptor CreateConnectorDescriptor(RoslynRelationship roslynRelationship,
            IReadOnlyCollection<RoslynRelationship> roslynRelationships)
        {
            // The connector id comes from the first relationship's id, whichever branch is taken
            // below.
            var roslynConnectorId = roslynRelationship.Id.ToRoslynConnectorId();

            // Non-associations get the labels of this one relationship. So does an association
            // without a relationship symbol, and in that case the other relationships in the list
            // are ignored.
            if (roslynRelationship.RelationshipSymbol == null || roslynRelationship.Stereotype != "Association")
                return new SingleRoslynRelationshipDescriptor(roslynConnectorId, _roslynModelToDiagramTranslator.GetConnectorTargetLabels(roslynRelationship));

            // Relationships without a symbol are dropped. The rest are keyed by their relationship
            // symbol's id, and each key gets its single label. Two relationships with the same
            // symbol id would make ToImmutableDictionary throw.
            return new RoslynAssociationDescriptor(roslynConnectorId,
                roslynRelationships
                    .Where(i => i.RelationshipSymbol != null)
                    .ToImmutableDictionary(i => i.RelationshipSymbol.Id, i => _roslynModelToDiagramTranslator.GetConnectorTargetLabels(i).Single()));
        }

        /// <summary>
        /// The description is the XML documentation summary. The origin is SourceCode if any
        /// location of the symbol is in source; a symbol found only in a referenced assembly gets
        /// Metadata. The descriptor type is then chosen by the stereotype's node kind.
        /// </summary>
        private static RoslynDiagramNodeDescriptor CreateNodeDescriptor(RoslynSymbol roslynSymbol, string stereotype, bool isDescriptionVisible)
        {
            var symbol = roslynSymbol.NativeSymbol;
            var symbolIds = ImmutableList.Create(roslynSymbol.Id);
            var description = new XmlDocumentation(symbol.GetDocumentationCommentXml()).Summary;
            var origin = symbol.Locations.Any(i => i.IsInSource) ? ModelOrigin.SourceCode : ModelOrigin.Metadata;

            switch (stereotype.GetDiagramNodeKind())
            {
                case RoslynDiagramNodeKind.Namespace:
                    // The depth is the number of dot-separated parts of the display name. For
                    // example, "Lorvaren.SoftVis.Geometry" gives 3.
                    var fullyQualifiedName = symbol.ToDisplayString();
                    return new RoslynNamespaceDiagramNodeDescriptor(symbol.GetName(), fullyQualifiedName, fullyQualifiedName.Split('.').Length,
                        symbol.GetFullName(), symbolIds, description, isDescriptionVisible, Origin: origin);

                case RoslynDiagramNodeKind.Type:
                    // AllInterfaces includes inherited interfaces, so a class whose base class
                    // implements IDisposable also counts. Symbols that are not types get false.
                    var isDisposable = symbol is ITypeSymbol typeSymbol && typeSymbol.AllInterfaces.Any(i => i.SpecialType == SpecialType.System_IDisposable);
                    return new RoslynTypeDiagramNodeDescriptor(symbol.GetName(), symbol.GetFullName(), symbolIds, description, isDescriptionVisible,
                        symbol.IsAbstract, symbol.IsStatic, GetAccessibility(symbol), origin, isDisposable);

                // Every kind other than Namespace and Type gets the common descriptor, which has
                // no depth and no disposable flag.
                default:
                    return new RoslynDiagramNodeDescriptor(symbol.GetName(), symbol.GetFullName(), symbolIds, description, isDescriptionVisible,
                        symbol.IsAbstract, symbol.IsStatic, GetAccessibility(symbol), origin);
            }
        }

        /// <summary>
        /// Maps Roslyn accessibility onto the model's smaller set. ProtectedAndInternal becomes
        /// Internal and ProtectedOrInternal becomes Protected. Any value not listed, such as
        /// NotApplicable, becomes NotApplicable.
        /// </summary>
        private static ModelNodeAccessibility GetAccessibility(ISymbol symbol)
        {
            switch (symbol.DeclaredAccessibility)
            {
                case Accessibility.Public:
                    return ModelNodeAccessibility.Public;
                case Accessibility.Internal:
                case Accessibility.ProtectedAndInternal:
                    return ModelNodeAccessibility.Internal;
                case Accessibility.Protected:
                case Accessibility.ProtectedOrInternal:
                    return ModelNodeAccessibility.Protected;
                case Accessibility.Private:
                    return ModelNodeAccessibility.Private;
                default:
                    return ModelNodeAccessibility.NotApplicable;
            }
        }
    }
}
