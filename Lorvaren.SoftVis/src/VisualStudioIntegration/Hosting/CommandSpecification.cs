using System;
using Lorvaren.SoftVis.VisualStudioIntegration.App;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Hosting
{
    /// <summary>
    /// A command with the id under which the host registers it.
    /// </summary>
    public sealed class CommandSpecification : ICommandSpecification
    {
        public int CommandId { get; }
        public CommandBase Command { get; }
        public Type CommandType => Command.GetType();

        public CommandSpecification(int commandId, CommandBase command)
        {
            CommandId = commandId;
            Command = command;
        }
    }
}
