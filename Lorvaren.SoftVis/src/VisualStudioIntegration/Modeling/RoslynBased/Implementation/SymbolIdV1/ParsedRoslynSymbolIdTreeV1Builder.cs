/*
 * Provides a mutable counterpart of the symbol id tree. The parser fills its fields one character
 * at a time and then turns the finished tree into immutable nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV1
{
    public sealed class ParsedRoslynSymbolIdTreeV1Builder
    {
        public string SymbolName { get; set; }
        public bool IsAssemblyOrModuleName { get; set; }
        public ParsedRoslynSymbolIdTreeV1Builder Prefix { get; set; }
        public string PrefixSeparator { get; set; }
        public string ParametersPart { get; set; }
        public List<ParsedRoslynSymbolIdTreeV1Builder> TypeArguments { get; set; }

        public ParsedRoslynSymbolIdTreeV1Builder()
        {
        }

        /// <summary>
        /// Makes a shallow copy: Prefix and the TypeArguments list are shared with the source, not
        /// duplicated.
        /// </summary>
        public ParsedRoslynSymbolIdTreeV1Builder(ParsedRoslynSymbolIdTreeV1Builder other)
        {
            SymbolName = other.SymbolName;
            IsAssemblyOrModuleName = other.IsAssemblyOrModuleName;
            Prefix = other.Prefix;
            PrefixSeparator = other.PrefixSeparator;
            ParametersPart = other.ParametersPart;
            TypeArguments = other.TypeArguments;
        }

        public ParsedRoslynSymbolIdTreeV1 ToParsedRoslynSymbolIdTree()
        {
            // A node that never received a name, for example the empty prefix left by a leading
            // '.', is rejected here and not at parse time.
            if (SymbolName is null)
                throw new FormatException($"{nameof(ParsedRoslynSymbolIdTreeV1Builder)}.{nameof(SymbolName)} should not be null.");

            // An assembly or module node drops any prefix, parameters and type arguments. Other
            // nodes convert their prefix and type arguments recursively, and an empty list becomes
            // null.
            return IsAssemblyOrModuleName
                ? ParsedRoslynSymbolIdTreeV1.CreateAssemblyOrModuleName(SymbolName)
                : ParsedRoslynSymbolIdTreeV1.CreateWithPrefix(SymbolName, Prefix?.ToParsedRoslynSymbolIdTree(), PrefixSeparator, ParametersPart,
                    TypeArguments?.Any() == true ? TypeArguments.Select(i => i.ToParsedRoslynSymbolIdTree()) : null);
        }
    }
}
