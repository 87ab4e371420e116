/*
 * Resolves a stored symbol id back to a live symbol in a solution. The id is parsed by its version
 * for a symbol name and whether it names an assembly; candidates with that name are gathered from
 * compilations or from per-project declaration searches. Each candidate's id is rebuilt with the
 * same version's scheme and compared with the requested one. A parse failure, or no matching
 * candidate, yields Nothing instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV1;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV2;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Newtonsoft.Json;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Resolves version 1 and version 2 symbol ids: it takes the symbol name from the id, looks up the declarations
    /// of that name in the solution and returns the one whose id is the given one. Constructed generic types are
    /// not declarations, so their ids are not resolved.
    /// </summary>
    public sealed class RoslynSymbolFinder : IRoslynSymbolFinder
    {
        private readonly IRoslynSymbolFactory _roslynSymbolFactory;
        private readonly IRoslynSymbolIdFactory _roslynSymbolIdFactory;
        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;

        public RoslynSymbolFinder(IRoslynSymbolFactory roslynSymbolFactory, IRoslynSymbolIdFactory roslynSymbolIdFactory,
            IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
        {
            _roslynSymbolFactory = roslynSymbolFactory;
            _roslynSymbolIdFactory = roslynSymbolIdFactory;
            _roslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
        }

        public async Task<Maybe<RoslynSymbol>> TryGetRoslynSymbolByIdAsync(RoslynSymbolId roslynSymbolId, Solution solution,
            CancellationToken cancellationToken = default)
        {
            // Any version other than 1 is handled as version 2.
            var isVersion1 = roslynSymbolId.GetVersion() == 1;
            var (symbolName, isAssembly) = isVersion1 ? ParseV1(roslynSymbolId) : ParseV2(roslynSymbolId);
            // A null name comes from a failed parse or an id with neither a symbol name nor a
            // method signature.
            if (symbolName == null)
                return Maybe<RoslynSymbol>.Nothing;

            var candidateSymbols = isAssembly
                ? await GetAssemblySymbolsAsync(solution, symbolName, cancellationToken).ConfigureAwait(false)
                : await GetDeclaredSymbolsAsync(solution, symbolName, cancellationToken).ConfigureAwait(false);

            // Candidates with a source location sort first, so when the same symbol appears both
            // in source and as a reference, the source one is returned.
            var symbol = candidateSymbols
                .Where(i => isVersion1 ? RoslynSymbolHelper.CreateSymbolId(i) == roslynSymbolId : CreateSymbolIdV2(i) == roslynSymbolId)
                .OrderByDescending(i => i.Locations.Any(j => j.IsInSource))
                .FirstOrDefault();

            return symbol == null ? Maybe<RoslynSymbol>.Nothing : _roslynSymbolFactory.Create(symbol, solution).ToMaybe();
        }

        /// <summary>
        /// Unmodeled candidates get a null id here, so they never match the requested id.
        /// </summary>
        private RoslynSymbolId CreateSymbolIdV2(ISymbol symbol)
            => _roslynSymbolToModelTranslator.IsModeledSymbol(symbol) ? _roslynSymbolIdFactory.Create(symbol) : null;

        /// <summary>
        /// A malformed version 1 id gives no name, so the lookup returns Nothing.
        /// </summary>
        private static (string SymbolName, bool IsAssembly) ParseV1(RoslynSymbolId roslynSymbolId)
        {
            try
            {
                var parsedId = RoslynSymbolIdParserV1.Parse(roslynSymbolId.ToString());
                return (parsedId.SymbolName, parsedId.IsAssemblyOrModuleName);
            }
            catch (FormatException)
            {
                return (null, false);
            }
        }

        private static (string SymbolName, bool IsAssembly) ParseV2(RoslynSymbolId roslynSymbolId)
        {
            try
            {
                // The signature is cut at the first '(' or '<' and then at the last '.', e.g.
                // "N.C.M<T>(int)" gives "N.C.M" and then "M".
                var idPart = RoslynSymbolIdFactoryV2.Deserialize(roslynSymbolId.ToString());
                // A method id has only its signature, e.g. "N.C.M<T>(int)".
                var symbolName = idPart?.SymbolName
                                 ?? idPart?.MethodSignature?.Split('(', '<')[0].Split('.').Last();
                // A JSON error while reading a version 2 id gives no name, so the lookup returns
                // Nothing.
                return (symbolName, idPart?.SymbolKind == nameof(SymbolKind.Assembly));
            }
            catch (JsonException)
            {
                return (null, false);
            }
        }

        private static async Task<IEnumerable<ISymbol>> GetAssemblySymbolsAsync(Solution solution, string assemblyName, CancellationToken cancellationToken)
        {
            // Each compilation's own assembly comes first, followed by its referenced assemblies,
            // so one assembly can appear once per compilation that references it; the ordering in
            // the lookup picks among these.
            var compilations = await solution.GetCompilationsAsync(cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
            return compilations
                .SelectMany(i => i.Assembly.GetReferencedAssemblySymbols().Prepend(i.Assembly))
                .Where(i => i.Name == assemblyName);
        }

        private static async Task<IEnumerable<ISymbol>> GetDeclaredSymbolsAsync(Solution solution, string symbolName, CancellationToken cancellationToken)
        {
            // All projects are searched at once with exact case; the same declaration can come
            // back from several projects, and the lookup keeps only the first match.
            var declaredSymbols = await Task.WhenAll(solution.Projects.Select(i =>
                SymbolFinder.FindDeclarationsAsync(i, symbolName, ignoreCase: false, cancellationToken))).ConfigureAwait(false);
            return declaredSymbols.SelectMany(i => i);
        }
    }
}
