/*
 * Classifies a node stereotype string into a diagram node kind.
 */
using System.Collections.Generic;
using Lorvaren.Util.Collections;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    public static class RoslynDiagramNodeKindHelper
    {
        private static readonly ISet<string> TypeStereotypes = new HashSet<string>
        {
            "Class",
            "Delegate",
            "Enum",
            "Interface",
            "Struct"
        };

        /// <summary>
        /// Matches are exact and case-sensitive: "Assembly" and "Namespace" get their own kinds,
        /// the five type stereotypes map to Type, and any other string, such as "Method" or
        /// "class", falls through to Member.
        /// </summary>
        public static RoslynDiagramNodeKind GetDiagramNodeKind(this string stereotype)
        {
            switch (stereotype)
            {
                case "Assembly":
                    return RoslynDiagramNodeKind.Assembly;
                case "Namespace":
                    return RoslynDiagramNodeKind.Namespace;
                default:
                    return stereotype.In(TypeStereotypes)
                        ? RoslynDiagramNodeKind.Type
                        : RoslynDiagramNodeKind.Member;
            }
        }
    }
}
