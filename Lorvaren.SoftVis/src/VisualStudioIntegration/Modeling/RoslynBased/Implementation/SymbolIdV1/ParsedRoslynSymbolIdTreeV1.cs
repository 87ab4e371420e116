/*
 * Holds one parsed Roslyn symbol id as an immutable tree of nodes and rebuilds its canonical
 * string. Each node keeps a prefix node and the separator before it, its own name, optional
 * type-argument nodes and an optional parameter text. The constructor renders that string at once
 * and stores it as RoslynSymbolId, so every node carries its id from creation on. The factory
 * overloads funnel into one constructor and turn an empty type-argument array into null, so "<>"
 * never appears in the output. Equality and hashing compare the type-argument lists item by item
 * and recurse into the prefix.
 */
using Lorvaren.Util;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV1
{
    /// <summary>
    /// Every node is built through the static factories because the constructor is private; the
    /// tree is meant to be read, not changed.
    /// </summary>
    public sealed record ParsedRoslynSymbolIdTreeV1 : IEquatable<ParsedRoslynSymbolIdTreeV1>
    {
        /// <summary>
        /// The part of the id to the left of this node, for example the namespace before a type
        /// name, or null for the outermost part.
        /// </summary>
        public ParsedRoslynSymbolIdTreeV1 Prefix { get; }
        public string PrefixSeparator { get; }
        public string SymbolName { get; }
        public bool IsAssemblyOrModuleName { get; }
        /// <summary>
        /// Null rather than empty when there are no type arguments, so the "&lt;...&gt;" part is
        /// left out of the rendered string.
        /// </summary>
        public IImmutableList<ParsedRoslynSymbolIdTreeV1> TypeArguments { get; }
        /// <summary>
        /// Raw text between the parentheses. An empty string still renders as "()", which is
        /// different from null.
        /// </summary>
        public string ParametersPart { get; }
        public RoslynSymbolId RoslynSymbolId { get; }

        private ParsedRoslynSymbolIdTreeV1(
            string symbolName,
            bool isAssemblyOrModuleName,
            ParsedRoslynSymbolIdTreeV1 prefix = null,
            string prefixSeparator = null,
            string parametersPart = null,
            IImmutableList<ParsedRoslynSymbolIdTreeV1> typeArguments = null)
        {
            SymbolName = symbolName;
            IsAssemblyOrModuleName = isAssemblyOrModuleName;
            Prefix = prefix;
            PrefixSeparator = prefixSeparator;
            ParametersPart = parametersPart;
            TypeArguments = typeArguments;
            // Type-argument nodes must already be built, because their own RoslynSymbolId is read
            // while this string is composed.
            RoslynSymbolId = new RoslynSymbolId(GetRoslynSymbolIdString(symbolName, isAssemblyOrModuleName, prefix, prefixSeparator, typeArguments, parametersPart));
        }

        public static ParsedRoslynSymbolIdTreeV1 CreateAssemblyOrModuleName(string symbolName)
        {
            return new ParsedRoslynSymbolIdTreeV1(symbolName, true);
        }

        public static ParsedRoslynSymbolIdTreeV1 CreateWithPrefix(string symbolName, ParsedRoslynSymbolIdTreeV1 prefix, string prefixSeparator = null,
            string parametersPart = null, IEnumerable<ParsedRoslynSymbolIdTreeV1> typeArguments = null)
        {
            return new ParsedRoslynSymbolIdTreeV1(symbolName, false, prefix, prefixSeparator, parametersPart, typeArguments?.ToImmutableList());
        }

        public static ParsedRoslynSymbolIdTreeV1 CreateWithPrefix(string symbolName, ParsedRoslynSymbolIdTreeV1 prefix, string prefixSeparator = null,
            string parametersPart = null, params ParsedRoslynSymbolIdTreeV1[] typeArguments)
        {
            // An empty params array becomes null, so Create("A") and Create("A", args) with no
            // args give equal nodes. The cast makes the call bind to the IEnumerable overload and
            // not back to this one.
            return CreateWithPrefix(symbolName, prefix, prefixSeparator, parametersPart, typeArguments is { } && typeArguments.Any() ? typeArguments : (IEnumerable<ParsedRoslynSymbolIdTreeV1>)null);
        }

        public static ParsedRoslynSymbolIdTreeV1 CreateWithPrefix(string symbolName, string prefix, string prefixSeparator = null,
            string parametersPart = null, params ParsedRoslynSymbolIdTreeV1[] typeArguments)
        {
            // A string prefix becomes a bare one-name node; for example CreateWithPrefix("M", "N",
            // ".", "int") renders as "N.M(int)".
            return CreateWithPrefix(symbolName, prefix == null ? null : Create(prefix), prefixSeparator, parametersPart, typeArguments);
        }

        public static ParsedRoslynSymbolIdTreeV1 Create(string symbolName, params ParsedRoslynSymbolIdTreeV1[] typeArguments)
        {
            return CreateWithPrefix(symbolName, (string)null, (string)null, null, typeArguments);
        }

        private static string GetRoslynSymbolIdString(string symbolName, bool isAssemblyOrModuleName, ParsedRoslynSymbolIdTreeV1 prefix, string prefixSeparator, IImmutableList<ParsedRoslynSymbolIdTreeV1> typeArguments, string parametersPart)
        {
            // The prefix renders recursively through ToString, so a chain like A.B.C nests left to
            // right.
            var prefixPart = prefix?.ToString();
            var parametersStr = parametersPart == null ? null : $"({parametersPart})";

            // Type arguments are joined with ", " whatever spacing the parsed input had.
            var typeArgumentsStr = typeArguments == null
                ? null
                : $"<{typeArguments.Select(i => i.RoslynSymbolId.ToString()).ToDelimitedString(", ")}>";

            // Assembly or module names are wrapped in parentheses:
            // CreateAssemblyOrModuleName("mscorlib") renders "(mscorlib)".
            var symbolNameStr = isAssemblyOrModuleName ? $"({symbolName})" : symbolName;

            return $"{prefixPart}{prefixSeparator}{symbolNameStr}{typeArgumentsStr}{parametersStr}";
        }

        public override string ToString()
        {
            return GetRoslynSymbolIdString(SymbolName, IsAssemblyOrModuleName, Prefix, PrefixSeparator, TypeArguments, ParametersPart);
        }

        public bool Equals(ParsedRoslynSymbolIdTreeV1 other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Compares fields explicitly so that TypeArguments is checked by item and not by list
            // reference; the Prefix check recurses through the whole chain.
            return Equals(Prefix, other.Prefix) &&
                PrefixSeparator == other.PrefixSeparator &&
                SymbolName == other.SymbolName &&
                IsAssemblyOrModuleName == other.IsAssemblyOrModuleName &&
                TypeArguments.EqualsByItems(other.TypeArguments) &&
                ParametersPart == other.ParametersPart;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes each field with the multiplier 397, wrapping on overflow inside unchecked.
                // The list part uses an item-based hash so that it matches Equals.
                var hashCode = ParametersPart is null ? 0 : ParametersPart.GetHashCode();
                hashCode = hashCode * 397 ^ (Prefix != null ? Prefix.GetHashCode() : 0);
                hashCode = hashCode * 397 ^ (PrefixSeparator != null ? PrefixSeparator.GetHashCode() : 0);
                hashCode = hashCode * 397 ^ SymbolName.GetHashCode();
                hashCode = hashCode * 397 ^ IsAssemblyOrModuleName.GetHashCode();
                hashCode = hashCode * 397 ^ (TypeArguments is { } ? TypeArguments.GetHashCodeOfItems() : 0);
                return hashCode;
            }
        }
    }
}
