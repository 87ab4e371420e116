/*
 * Parses a version-1 symbol id string into the immutable tree with a single left-to-right scan
 * driven by a small state machine. A stack of builders tracks nesting: the top builder is the node
 * that receives characters, each '<' pushes a type argument, and each '>' pops one. Separators
 * such as '.' or "::" push the current content down into a prefix, so name chains nest to the
 * left. The input is accepted only if exactly the root builder remains and the scan stopped in a
 * state that may end the string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.Util.Collections;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV1
{
    public static class RoslynSymbolIdParserV1
    {
        /// <summary>
        /// Initial allows a leading '(' for an assembly name; BeforeParameters reads names,
        /// separators and type arguments; Parameters copies raw text up to ')'; Finished rejects
        /// anything more.
        /// </summary>
        private enum ParserState { Initial, AssemblyOrModuleName, BeforeParameters, Parameters, Finished }

        public static ParsedRoslynSymbolIdTreeV1 Parse(string s)
        {
            var parserState = ParserState.Initial;
            var stack = new Stack<ParsedRoslynSymbolIdTreeV1Builder>();
            stack.Push(new ParsedRoslynSymbolIdTreeV1Builder());

            // The handlers take i by ref so that one of them can consume a two-character token
            // such as "::".
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];

                if (stack.Count == 0)
                    throw new FormatException(GetErrorMessage(s, c, i));

                parserState = parserState switch
                {
                    ParserState.Initial => ProcessCharInInitialState(c, s, ref i, stack),
                    ParserState.AssemblyOrModuleName => ProcessCharInAssemblyOrModuleNameState(c, s, ref i, stack),
                    ParserState.BeforeParameters => ProcessCharInBeforeParametersState(c, s, ref i, stack),
                    ParserState.Parameters => ProcessCharInParametersState(c, s, ref i, stack),
                    ParserState.Finished => throw new FormatException(
                        $"Error parsing '{s}', expected end of string."),
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            // An empty string ends in Initial, an unclosed assembly name or parameter list ends in
            // its own state, and an unclosed '<' leaves more than one builder; each of these
            // throws here.
            if (!(stack.Count == 1 && !parserState.In(ParserState.Initial, ParserState.AssemblyOrModuleName, ParserState.Parameters)))
                throw new FormatException($"Error parsing '{s}', unexpected end of string.");

            return stack.Pop().ToParsedRoslynSymbolIdTree();
        }

        private static ParserState ProcessCharInBeforeParametersState(char c, string s, ref int i, Stack<ParsedRoslynSymbolIdTreeV1Builder> stack)
        {
            switch (c)
            {
                case '.':
                    // For "A.B.C", each '.' copies the current node into the prefix and clears it,
                    // giving ((A).B).C.
                    MoveContentToPrefix(c, s, i, stack, ".");
                    return ParserState.BeforeParameters;

                case ':':
                {
                    // A single ':' is an error; only "::" counts as a separator.
                    if (i + 1 >= s.Length)
                        throw new FormatException(GetErrorMessage(s, c, i));
                    c = s[++i];
                    if (c != ':')
                        throw new FormatException(GetErrorMessage(s, c, i));

                    MoveContentToPrefix(c, s, i, stack, "::");
                    return ParserState.BeforeParameters;
                }
                // Spaces, such as those after commas between type arguments, are dropped.
                case ' ':
                    return ParserState.BeforeParameters;

                case ',':
                {
                    // A ',' is only valid inside type arguments after a named argument. The
                    // finished argument is popped and a new sibling is added to the parent's list,
                    // which the '<' that opened it created.
                    if (stack.Count < 2 || stack.Peek().SymbolName is null)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    stack.Pop();
                    var newType = new ParsedRoslynSymbolIdTreeV1Builder();
                    stack.Peek().TypeArguments.Add(newType);
                    stack.Push(newType);
                    return ParserState.BeforeParameters;
                }
                case '<':
                {
                    if (stack.Count == 0)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    var newType = new ParsedRoslynSymbolIdTreeV1Builder();
                    // This replaces any earlier type-argument list on the current node with a new
                    // one holding the first argument.
                    stack.Peek().TypeArguments = new List<ParsedRoslynSymbolIdTreeV1Builder> { newType };
                    stack.Push(newType);
                    return ParserState.BeforeParameters;
                }
                case '>':
                {
                    // Closing needs an open type argument with a name, so "A<>" fails here.
                    if (stack.Count < 2 || stack.Peek().SymbolName is null)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    stack.Pop();
                    return ParserState.BeforeParameters;
                }
                case '(':
                {
                    if (stack.Count == 0)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    // An empty string, not null, marks that parentheses were present, so "M()"
                    // keeps its "()".
                    stack.Peek().ParametersPart = string.Empty;
                    return ParserState.Parameters;
                }
                case ')':
                    throw new FormatException(GetErrorMessage(s, c, i));

                default:
                {
                    if (stack.Count == 0)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    stack.Peek().SymbolName += c;
                    return ParserState.BeforeParameters;
                }
            }
        }

        private static void MoveContentToPrefix(char c, string s, int i, Stack<ParsedRoslynSymbolIdTreeV1Builder> stack, string separator)
        {
            if (stack.Count == 0)
                throw new FormatException(GetErrorMessage(s, c, i));

            var item = stack.Peek();
            // The copy takes over every current field, including the existing prefix and
            // type-argument list. The fields are then reset so that the following characters start
            // a fresh name.
            item.Prefix = new ParsedRoslynSymbolIdTreeV1Builder(item);
            item.IsAssemblyOrModuleName = default;
            item.PrefixSeparator = separator;
            item.SymbolName = default;
            item.ParametersPart = default;
            item.TypeArguments = default;
        }

        private static ParserState ProcessCharInParametersState(char c, string s, ref int i, Stack<ParsedRoslynSymbolIdTreeV1Builder> stack)
        {
            switch (c)
            {
                case '(':
                    throw new FormatException(GetErrorMessage(s, c, i));
                // Parameter text ends at the first ')'; because of the '(' case, nested
                // parentheses are never accepted.
                case ')':
                    return ParserState.Finished;
                default:
                {
                    if (stack.Count == 0)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    stack.Peek().ParametersPart += c;
                    return ParserState.Parameters;
                }
            }
        }

        private static ParserState ProcessCharInAssemblyOrModuleNameState(char c, string s, ref int i, Stack<ParsedRoslynSymbolIdTreeV1Builder> stack)
        {
            switch (c)
            {
                case '(':
                    throw new FormatException(GetErrorMessage(s, c, i));
                // A ')' as the last character means the whole id was just an assembly or module
                // name.
                case ')' when i == s.Length - 1:
                    return ParserState.Finished;
                case ')':
                    // Otherwise the assembly name becomes a prefix with no separator: "(asm)N.T"
                    // renders as "(asm)" then "N" then ".T".
                    MoveContentToPrefix(c, s, i, stack, null);
                    return ParserState.BeforeParameters;
                default:
                {
                    if (stack.Count == 0)
                        throw new FormatException(GetErrorMessage(s, c, i));

                    stack.Peek().SymbolName += c;
                    return ParserState.AssemblyOrModuleName;
                }
            }
        }

        private static ParserState ProcessCharInInitialState(char c, string s, ref int i, Stack<ParsedRoslynSymbolIdTreeV1Builder> stack)
        {
            // Only the first character can open an assembly or module name; any other first
            // character is handled as an ordinary name.
            if (c == '(')
            {
                if (stack.Count == 0)
                    throw new FormatException(GetErrorMessage(s, c, i));

                stack.Peek().IsAssemblyOrModuleName = true;
                return ParserState.AssemblyOrModuleName;
            }
            else
            {
                return ProcessCharInBeforeParametersState(c, s, ref i, stack);
            }
        }

        private static string GetErrorMessage(string s, char c, int i)
        {
            // Position is the zero-based index into s.
            return $"Error parsing '{s}', unexpected character '{c}' at position {i}.";
        }
    }
}
