/*
 * Declares serializable records that persist connector descriptors and the labels shown at a
 * connector's ends.
 */
using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// CanBeHidden is a nullable bool, so a persisted label may leave it unset.
    /// </summary>
    public sealed record ConnectorEndLabelDto(string Text1, string Text2, string Tooltip, bool? CanBeHidden);

    /// <summary>
    /// A serializable DTO of connector descriptors.
    /// </summary>
    public sealed record RoslynDiagramConnectorDescriptorDto(RoslynDiagramConnectorDescriptorDiscriminator Discriminator, string Relationship,
        IReadOnlyCollection<LabelWithSymbolDto> TargetLabels);
}
