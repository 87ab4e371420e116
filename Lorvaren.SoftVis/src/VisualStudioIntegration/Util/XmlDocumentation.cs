/*
 * Extracts a readable summary from a symbol's documentation XML. The constructor parses the string
 * once, and Summary joins the text of the first summary element, turning see-cref references into
 * names and dropping other elements.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.Util
{
    using System.Linq;
    using System.Xml.Linq;
    using Lorvaren.Util;

    /// <summary>
    /// Access to documentation coming from symbol.GetDocumentationCommentXml().
    /// </summary>
    public sealed class XmlDocumentation
    {
        private readonly XDocument _xml;

        public XmlDocumentation(string xmlAsString)
        {
            // Null, empty or whitespace input leaves no document, and Summary then passes null on
            // to ToSingleWhitespaces. Malformed XML makes XDocument.Parse throw here.
            _xml = string.IsNullOrWhiteSpace(xmlAsString) ? null : XDocument.Parse(xmlAsString);
        }

        /// <summary>
        /// A readable document summary.
        /// </summary>
        public string Summary => GetSummary(_xml);

        private static string GetSummary(XContainer xml)
        {
            var summaryXml = xml?.Descendants(XName.Get("summary")).FirstOrDefault();
            // DescendantNodes also visits text inside nested elements, so that text is kept, while
            // each nested element itself contributes an empty part.
            var summaryTextParts = summaryXml?.DescendantNodes().Select(GetDocumentationText);
            return (summaryTextParts == null ? null : string.Join(" ", summaryTextParts)).ToSingleWhitespaces();
        }

        private static string GetDocumentationText(XNode xNode)
        {
            if (xNode == null)
                return string.Empty;

            if (!(xNode is XElement xElement))
                return xNode is XText xText ? xText.Value : xNode.ToString();

            if (xElement.Name != XName.Get("see"))
                return string.Empty;

            var xAttribute = xElement.Attribute(XName.Get("cref"));
            // Example: a see element with cref "T:Ns.Foo" yields "Ns.Foo"; a see element without
            // cref yields null, which string.Join treats as empty.
            return xAttribute?.Value.RemovePrefix("T:");
        }
    }
}
