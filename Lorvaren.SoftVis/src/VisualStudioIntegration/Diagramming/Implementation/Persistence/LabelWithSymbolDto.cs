/*
 * Pairs a connector end label with an optional symbol id string.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
    public sealed record LabelWithSymbolDto(ConnectorEndLabelDto Label, string Symbol = null);
}
