/*
 * Pairs a numeric command ID with a command Type for host registration.
 */
using System;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Hosting
{
    public interface ICommandSpecification
    {
        int CommandId { get; }
        Type CommandType { get; }
    }
}
