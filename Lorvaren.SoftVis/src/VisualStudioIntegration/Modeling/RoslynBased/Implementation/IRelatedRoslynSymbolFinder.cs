/*
 * Contract for asynchronously finding symbols related to a given RoslynSymbol within a Solution.
 * Each query streams RoslynRelationship results as an IAsyncEnumerable, so a caller can consume
 * them one at a time and stop early. The queries are named for inheritance, interface
 * implementation, membership, association, containment, generic construction and assembly
 * references. Most come in pairs of opposite directions, such as base and derived. Every method
 * takes the same three parameters, and the cancellation token defaults to none, so a caller that
 * omits it cannot cancel a long search.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    public interface IRelatedRoslynSymbolFinder
    {
        /// <summary>
        /// Named in the singular, but it shares the streaming return type of every other query
        /// here.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetBaseClassAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetDerivedClassesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetDerivedInterfacesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        /// <summary>
        /// This is one of four WithVisitor methods, and each has a counterpart with the same
        /// signature and no suffix. An implementation must supply both forms.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetDerivedInterfacesWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetBaseInterfacesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetImplementedInterfacesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetImplementingTypesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same symbol and solution as the other queries, so a caller can run it
        /// alongside them over one Solution.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetMembersAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        /// <summary>
        /// Paired with GetAssociatingTypesAsync, which is named for the opposite direction of the
        /// same relationship.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetAssociatedTypesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetAssociatingTypesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetAssociatingTypesWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetContainersAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        /// <summary>
        /// Paired with GetConstructedGenericTypesAsync, which is named for the opposite direction
        /// from definition to constructed type.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetGenericTypeDefinitionAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetConstructedGenericTypesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetConstructedGenericTypesWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        /// <summary>
        /// Paired with GetUsagesAsTypeArgumentAsync: one lists the arguments of this type, the
        /// other the places where this symbol is used as an argument.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetGenericTypeArgumentsAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetUsagesAsTypeArgumentAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetUsagesAsTypeArgumentWithVisitorAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        /// <summary>
        /// Assembly-level pair; GetReferencingAssembliesAsync is named for the reverse direction.
        /// </summary>
        IAsyncEnumerable<RoslynRelationship> GetReferencedAssembliesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
        IAsyncEnumerable<RoslynRelationship> GetReferencingAssembliesAsync(RoslynSymbol baseSymbol, Solution solution, CancellationToken cancellationToken = default);
    }
}
