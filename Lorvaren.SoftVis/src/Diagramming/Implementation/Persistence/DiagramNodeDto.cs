namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// An object for node serialization.
    /// </summary>
    public sealed record DiagramNodeDto<TPayloadDto>
    {
        /// <summary>
        /// Diagram node id.
        /// </summary>
        public string Id { get; init; }

        /// <summary>
        /// Parent id.
        /// </summary>
        public string ParentId { get; init; }

        /// <summary>
        /// Diagram node name.
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Diagram node stereotype.
        /// </summary>
        public string Stereotype { get; init; }

        /// <summary>
        /// Utc creation date and time.
        /// </summary>
        public string CreatedAtUtc { get; init; }

        /// <summary>
        /// Diagram node position.
        /// </summary>
        public string AbsoluteTopLeft { get; init; }

        /// <summary>
        /// Header content size.
        /// </summary>
        public string HeaderContentSize { get; init; }

        /// <summary>
        /// Preferred header size.
        /// </summary>
        public string PreferredHeaderSize { get; init; }

        /// <summary>
        /// Diagram node tooltip.
        /// </summary>
        public string Tooltip { get; init; }

        /// <summary>
        /// Node total size.
        /// </summary>
        public string NodeTotalSize { get; init; }

        /// <summary>
        /// Top left if the children area.
        /// </summary>
        public string ChildrenAreaTopLeft { get; init; }

        /// <summary>
        /// Children area size.
        /// </summary>
        public string ChildrenAreaSize { get; init; }

        /// <summary>
        /// Is pinned.
        /// </summary>
        public bool? IsPinned { get; init; }

        /// <summary>
        /// Custom payload.
        /// </summary>
        public TPayloadDto Payload { get; init; }

        /// <summary>
        /// Positions, sizes and the creation time are held as strings, so their text format is
        /// fixed by whatever writes and parses them, not by this record. Parameter names match
        /// properties in case to allow name-based constructor binding during deserialization.
        /// </summary>
        public DiagramNodeDto(string Id, string ParentId, string Name, string Stereotype, string CreatedAtUtc, string AbsoluteTopLeft, string HeaderContentSize, string PreferredHeaderSize, string Tooltip, string NodeTotalSize, string ChildrenAreaTopLeft, string ChildrenAreaSize, bool? IsPinned, TPayloadDto Payload)
        {
            this.Id = Id;
            // A null parent id is kept as null; this record does not check that the id names
            // another node in the same diagram.
            this.ParentId = ParentId;
            this.Name = Name;
            this.Stereotype = Stereotype;
            this.CreatedAtUtc = CreatedAtUtc;
            this.AbsoluteTopLeft = AbsoluteTopLeft;
            this.HeaderContentSize = HeaderContentSize;
            this.PreferredHeaderSize = PreferredHeaderSize;
            this.Tooltip = Tooltip;
            this.NodeTotalSize = NodeTotalSize;
            this.ChildrenAreaTopLeft = ChildrenAreaTopLeft;
            this.ChildrenAreaSize = ChildrenAreaSize;
            // IsPinned is nullable so a stored record without the flag can be told apart from one
            // saved as false.
            this.IsPinned = IsPinned;
            this.Payload = Payload;
        }

        /// <summary>
        /// The out parameters follow the constructor's order exactly, so a positional pattern can
        /// rebuild the node from its parts. Any new field must be added at the same position in
        /// both signatures.
        /// </summary>
        public void Deconstruct(out string Id, out string ParentId, out string Name, out string Stereotype, out string CreatedAtUtc, out string AbsoluteTopLeft, out string HeaderContentSize, out string PreferredHeaderSize, out string Tooltip, out string NodeTotalSize, out string ChildrenAreaTopLeft, out string ChildrenAreaSize, out bool? IsPinned, out TPayloadDto Payload)
        {
            Id = this.Id;
            ParentId = this.ParentId;
            Name = this.Name;
            Stereotype = this.Stereotype;
            CreatedAtUtc = this.CreatedAtUtc;
            AbsoluteTopLeft = this.AbsoluteTopLeft;
            HeaderContentSize = this.HeaderContentSize;
            PreferredHeaderSize = this.PreferredHeaderSize;
            Tooltip = this.Tooltip;
            NodeTotalSize = this.NodeTotalSize;
            ChildrenAreaTopLeft = this.ChildrenAreaTopLeft;
            ChildrenAreaSize = this.ChildrenAreaSize;
            IsPinned = this.IsPinned;
            Payload = this.Payload;
        }
    }
}
