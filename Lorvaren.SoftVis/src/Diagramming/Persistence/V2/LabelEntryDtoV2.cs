namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    /// <summary>
    /// Label entry DTO.
    /// </summary>
    public record LabelEntryDtoV2
    {
        /// <summary>
        /// Gets the label text in the 1st column.
        /// </summary>
        public string TextColumn1 { get; init; }
        
        /// <summary>
        /// Gets the label text in the 2nd column.
        /// </summary>
        public string TextColumn2 { get; init; }

        /// <summary>
        /// Gets the label tooltip text.
        /// </summary>
        public string Tooltip { get; init; }
        
        /// <summary>
        /// Gets a value whether the label line can be hidden.
        /// </summary>
        public bool? CanBeHidden { get; init; }
        
        /// <summary>
        /// Gets the label symbol.
        /// </summary>
        public string Symbol { get; init; }
    }
}
