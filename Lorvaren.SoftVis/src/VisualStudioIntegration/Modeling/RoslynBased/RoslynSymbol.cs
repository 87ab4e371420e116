namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using System;
    using Lorvaren.Util;
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// Wraps a system symbol.
    /// Provides symbol equality comparison (currently Roslyn's symbol equality comparer does not make a good job of it.
    /// </summary>
    public sealed class RoslynSymbol : IEquatable<RoslynSymbol>
    {
        /// <summary>Identifies a symbol across runs, can be used for persistence.</summary>
        public RoslynSymbolId Id { get; }

        /// <summary>The native symbol of the symbol (Microsoft.CodeAnalysis.ISymbol).</summary>
        public ISymbol NativeSymbol { get; }

        /// <summary>Parent solution.</summary>
        public Solution Solution { get; }

        /// <summary>Readable name of the parent project.</summary>
        public string ProjectDisplayName { get; }

        /// <summary>Unique name of the parent project.</summary>
        public string ProjectUniqueName { get; }

        public RoslynSymbol(RoslynSymbolId roslynSymbolId, ISymbol nativeSymbol, Solution solution,
            string projectDisplayName, string projectUniqueName)
        {
            Id = roslynSymbolId;
            NativeSymbol = nativeSymbol;
            Solution = solution;
            ProjectDisplayName = projectDisplayName;
            ProjectUniqueName = projectUniqueName;
        }

        public TSymbol GetNativeSymbolAs<TSymbol>()
            where TSymbol : ISymbol
            => NativeSymbol.CastTo<TSymbol>();

        public Maybe<TSymbol> TryGetNativeSymbolAs<TSymbol>()
            where TSymbol : ISymbol
            => NativeSymbol.TryCastTo<TSymbol>();

        public override string ToString()
        {
            // The project part is left out whenever the display name is null, even if a unique
            // name is set.
            var projectData = ProjectDisplayName == null
                ? null
                : $", ProjectDisplayName=\"{ProjectDisplayName}\", ProjectUniqueName=\"{ProjectUniqueName}\"";
            // The solution appears only as its hash code, which is enough to tell solutions apart
            // within one log.
            return $"{NativeSymbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)} in solution {Solution.GetHashCode()}{projectData}";
        }

        /// <summary>
        /// Equality is determined based on the IDs and parent Solutions of the symbols.
        /// </summary>
        public bool Equals(RoslynSymbol other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Project names are part of identity. A copy made by WithProjectName with other names
            // is unequal to the original, and the same Id in another Solution is unequal too.
            return Id == other.Id && Solution.Equals(other.Solution) && ProjectDisplayName == other.ProjectDisplayName && ProjectUniqueName == other.ProjectUniqueName;
        }

        /// <summary>
        /// Equality is determined based on the IDs and parent Solutions of the symbols.
        /// </summary>
        public override bool Equals(object obj) => ReferenceEquals(this, obj) || Equals(obj as RoslynSymbol);

        /// <summary>
        /// Hashes the same four fields that Equals compares, so equal instances hash alike. Each
        /// step multiplies by 397 before XOR-ing in the next field, and a null project name
        /// contributes 0.
        /// </summary>
        public override int GetHashCode()
            => (((Id.GetHashCode() * 397 ^ Solution.GetHashCode()) * 397 ^
               (ProjectDisplayName != null ? ProjectDisplayName.GetHashCode() : 0))
               * 397 ^ (ProjectUniqueName != null ? ProjectUniqueName.GetHashCode() : 0));

        /// <summary>
        /// This resolves to static object.Equals, so null on both sides is equal and null on one
        /// side is unequal before the typed Equals runs.
        /// </summary>
        public static bool operator ==(RoslynSymbol left, RoslynSymbol right) => Equals(left, right);

        public static bool operator !=(RoslynSymbol left, RoslynSymbol right) => !Equals(left, right);

        public RoslynSymbol WithProjectName(string projectDisplayName, string projectUniqueName) 
            => new(Id, NativeSymbol, Solution, projectDisplayName, projectUniqueName);

        public RoslynSymbol WithId(RoslynSymbolId newId)
        {
            // Returns this same instance when the Id is unchanged, which avoids an allocation.
            return Id == newId ? this : new RoslynSymbol(newId, NativeSymbol, Solution, ProjectDisplayName, ProjectUniqueName);
        }
    }
}
