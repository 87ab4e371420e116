/*
 * Walks a compiled assembly as a Roslyn symbol visitor, going from modules to the global
 * namespace, through nested namespaces, into named types. For each modeled type it goes into the
 * base type, interfaces, type arguments and members. Events, properties and fields lead on to
 * their types, and arrays and pointers lead on to their element types. The visited-name set and
 * depth counter persist on the instance across all visits, so reusing one walker skips types it
 * has already seen.
 */
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Walks down the whole symbol hierarchy, descending into modeled Roslyn symbols.
    /// </summary>
    public abstract class SymbolDeclarationWalker : SymbolVisitor
    {
        // Due to circular dependencies we need a max recursion level, otherwise we would get a stack overflow exception.
        private const int MaxNamedTypeRecursionLevel = 100;

        /// <summary>
        /// Keyed by ToDisplayString, so closed generics such as List&lt;int&gt; and
        /// List&lt;string&gt; count as different entries.
        /// </summary>
        private readonly ISet<string> _alreadyVisitedNamedTypeSymbolNames;
        /// <summary>
        /// Current nesting depth of VisitNamedType calls, counting skipped types too.
        /// </summary>
        private int _namedTypeRecursionLevel;

        protected RoslynSymbolToModelTranslator RoslynSymbolToModelTranslator { get; }

        protected SymbolDeclarationWalker(RoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
        {
            RoslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
            _alreadyVisitedNamedTypeSymbolNames = new HashSet<string>();
            _namedTypeRecursionLevel = 0;
        }

        public override void VisitAssembly(IAssemblySymbol symbol)
        {
            foreach (var module in symbol.Modules)
                module.Accept(this);
        }

        public override void VisitModule(IModuleSymbol symbol)
        {
            symbol.GlobalNamespace.Accept(this);
        }

        public override void VisitNamespace(INamespaceSymbol symbol)
        {
            foreach (var member in symbol.GetMembers())
                member.Accept(this);
        }

        public override void VisitNamedType(INamedTypeSymbol symbol)
        {
            _namedTypeRecursionLevel++;

            // The depth test runs first, so at call depth 101 a type is skipped without asking the
            // translator.
            if (_namedTypeRecursionLevel <= MaxNamedTypeRecursionLevel 
                && RoslynSymbolToModelTranslator.IsModeledSymbol(symbol))
            {
                var symbolFullName = symbol.ToDisplayString();

                if (!_alreadyVisitedNamedTypeSymbolNames.Contains(symbolFullName))
                {
                    // Recorded before descending, so a type that refers back to itself hits the
                    // Contains test instead of recursing again.
                    _alreadyVisitedNamedTypeSymbolNames.Add(symbolFullName);

                    symbol.BaseType?.Accept(this);
                    
                    foreach (var implementedInterface in symbol.Interfaces)
                        implementedInterface.Accept(this);

                    foreach (var typeArgument in symbol.TypeArguments)
                        typeArgument.Accept(this);

                    foreach (var member in symbol.GetMembers())
                        member.Accept(this);
                }
            }

            // Outside the if, so every increment is paired even when the type was skipped.
            _namedTypeRecursionLevel--;
        }

        public override void VisitEvent(IEventSymbol symbol)
        {
            symbol.Type.Accept(this);
        }

        /// <summary>
        /// Methods are not overridden here, so their parameter and return types are not walked by
        /// this class.
        /// </summary>
        public override void VisitProperty(IPropertySymbol symbol)
        {
            symbol.Type.Accept(this);
        }

        public override void VisitField(IFieldSymbol symbol)
        {
            symbol.Type.Accept(this);
        }

        public override void VisitArrayType(IArrayTypeSymbol symbol)
        {
            symbol.ElementType.Accept(this);
        }

        public override void VisitPointerType(IPointerTypeSymbol symbol)
        {
            symbol.PointedAtType.Accept(this);
        }
    }
}
