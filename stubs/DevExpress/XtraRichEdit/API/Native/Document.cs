// Stand-in for DevExpress Office File API (not on NuGet): the members TelviMex.Mail/TelviMex.Core call, handing on to AngleSharp/RtfPipe/PreMailer.Net.
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using DevExpress.XtraRichEdit.Export;
using DevExpress.XtraRichEdit.Export.Html;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// The document as an HTML DOM. Positions count the characters of the body's text nodes, so a search
    /// finds words that run across formatting tags.
    /// </summary>
    public class Document
    {
        private static readonly HtmlParser Parser = new();
        private static readonly string[] Hidden = { "STYLE", "SCRIPT", "TITLE" };
        private static readonly string[] Blocks = { "P", "DIV", "LI", "TR", "TABLE", "H1", "H2", "H3", "H4", "H5", "H6" };
        private readonly HtmlDocumentExporterOptions export;
        private IHtmlDocument dom = Parser.ParseDocument("");

        internal Document(HtmlDocumentExporterOptions export) => this.export = export;

        public CharacterProperties DefaultCharacterProperties { get; } = new();

        public DocumentPosition CaretPosition { get; set; }

        public string HtmlText
        {
            get
            {
                var copy = (IHtmlDocument)dom.Clone();
                var font = DefaultCharacterProperties;
                var style = (font.FontName == null ? "" : $"font-family:'{font.FontName}';")
                    + (!(font.FontSize > 0) ? "" : FormattableString.Invariant($"font-size:{font.FontSize}pt;"));
                if (style != "")
                    copy.Body.SetAttribute("style", style + copy.Body.GetAttribute("style"));
                var html = copy.DocumentElement.OuterHtml;
                return export.CssPropertiesExportType == CssPropertiesExportType.Inline ? PreMailer.Net.PreMailer.MoveCssInline(html).Html : html;
            }
            set => dom = Parser.ParseDocument(value ?? "");
        }

        internal string Text
        {
            get
            {
                var text = new StringBuilder();
                AppendText(dom.Body, text);
                return Regex.Replace(Regex.Replace(text.ToString(), " {2,}", " "), " ?\r\n ?", "\r\n").Trim();
            }
            set
            {
                dom = Parser.ParseDocument("");
                AppendText(value);
            }
        }

        /// <summary>
        /// The options are ignored and the match is always case-insensitive; DevExpress would
        /// search case-sensitively or by whole word when those flags are given.
        /// </summary>
        public DocumentRange[] FindAll(string text, SearchOptions options)
        {
            // Breaks between blocks and at <br> add no characters here, whereas DevExpress
            // positions count one for each paragraph end.
            var all = string.Concat(TextNodes().Select(t => t.Data));
            var found = new List<DocumentRange>();
            for (var i = all.IndexOf(text, StringComparison.OrdinalIgnoreCase); i >= 0; i = all.IndexOf(text, i + text.Length, StringComparison.OrdinalIgnoreCase))
                found.Add(new DocumentRange(i, text.Length));
            return found.ToArray();
        }

        public void Delete(DocumentRange range)
        {
            var offset = 0;
            foreach (var node in TextNodes())
            {
                var length = node.Length;
                var from = Math.Max(range.Start.Offset - offset, 0);
                var to = Math.Min(range.End - offset, length);
                if (from < to)
                    node.Data = node.Data.Remove(from, to - from);
                offset += length;
            }
        }

        public void ReplaceAll(string find, string replaceWith, SearchOptions options)
        {
            foreach (var range in FindAll(find, options).Reverse())
            {
                Delete(range);
                Insert(range.Start, TextToNodes(replaceWith));
            }
        }

        public void InsertHtmlText(DocumentPosition pos, string htmlText) => Insert(pos, HtmlToNodes(htmlText));

        public void AppendHtmlText(string htmlText) => dom.Body.Append(HtmlToNodes(htmlText));

        public void AppendText(string text) => dom.Body.Append(TextToNodes(text));

        private IEnumerable<IText> TextNodes() =>
            dom.Body.Descendants<IText>().Where(t => !Hidden.Contains(t.ParentElement?.TagName));

        /// <summary>
        /// Inserts into the text node at the position; an empty one there (what a deleted placeholder
        /// leaves) is taken before its neighbours, and goes once it is filled.
        /// </summary>
        private void Insert(DocumentPosition pos, INode[] nodes)
        {
            IText target = null;
            int offset = 0, at = 0;
            foreach (var node in TextNodes())
            {
                if (pos.Offset >= offset && pos.Offset <= offset + node.Length && (target == null || node.Length == 0 && target.Length > 0))
                {
                    target = node;
                    at = pos.Offset - offset;
                }
                offset += node.Length;
            }
            if (target == null)
                dom.Body.Append(nodes);
            else
            {
                var rest = target.Split(at);
                rest.Before(nodes);
                foreach (var empty in new[] { target, rest }.Where(t => t.Length == 0))
                    empty.Remove();
            }
        }

        private INode[] HtmlToNodes(string html) => Parser.ParseFragment(html ?? "", dom.Body).ToArray();

        /// <summary>Line breaks become &lt;br&gt;, as a new paragraph would; no empty text node is left to take a later insert.</summary>
        private INode[] TextToNodes(string text) =>
            (text ?? "").Replace("\r\n", "\n").Split('\n')
                .SelectMany((line, i) => i == 0 ? new INode[] { dom.CreateTextNode(line) } : new INode[] { dom.CreateElement("br"), dom.CreateTextNode(line) })
                .Where(node => node is not IText { Length: 0 })
                .ToArray();

        private static void AppendText(INode node, StringBuilder text)
        {
            foreach (var child in node.ChildNodes)
            {
                if (child is IText t)
                    text.Append(Regex.Replace(t.Data, @"\s+", " "));
                else if (child is IElement e && !Hidden.Contains(e.TagName))
                {
                    var block = Blocks.Contains(e.TagName);
                    if (e.TagName == "BR" || block && text.Length > 0 && text[^1] != '\n')
                        text.Append("\r\n");
                    AppendText(e, text);
                    if (block && text.Length > 0 && text[^1] != '\n')
                        text.Append("\r\n");
                }
            }
        }
    }

    public class CharacterProperties
    {
        public string FontName { get; set; }

        public float? FontSize { get; set; }
    }

    /// <summary>None: the search ignores case.</summary>
    public enum SearchOptions { None }
}
