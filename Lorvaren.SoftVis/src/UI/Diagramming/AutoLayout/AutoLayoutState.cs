namespace Lorvaren.SoftVis.UI.Diagramming.AutoLayout
{
    /// <summary>
    /// Represents the states of an auto-layout algorithm's state machine.
    /// </summary>
    public enum AutoLayoutState
    {
        /// <summary>
        /// Disabled is zero, so it is the default state value.
        /// </summary>
        Disabled,               // Auto-layout is disabled.
        Idle,                   // Waiting for structural change notification.
        WaitingForChange,       // Waiting for changes to settle.
        IterationPending,       // Changed found.
        Iterating,              // Currently iterating.
        /// <summary>
        /// SuspendedChanged records that changes arrived while suspended; Suspended means none did.
        /// </summary>
        Suspended,              // Not responding to change notifications and not iterating.
        SuspendedChanged,       // Not responding to change notifications and not iterating, but there were changes after suspend.
    }
}
