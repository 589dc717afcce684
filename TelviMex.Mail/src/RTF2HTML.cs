using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Export.Html;

namespace TelviMex.Mail
{
    /// <summary>
    /// Document servers whose HTML export suits mails: with InlineCss the style rules are moved
    /// into style attributes.
    /// </summary>
    public class RTF2HTML
    {
        public RichEditDocumentServer GetRichEditDocumentServer(bool InlineCss = false)
        {
            var server = new RichEditDocumentServer();
            server.Options.Export.Html.CssPropertiesExportType = InlineCss ? CssPropertiesExportType.Inline : CssPropertiesExportType.Style;
            return server;
        }

        /// <summary>
        /// The document as HTML, exported with the options of the server.
        /// </summary>
        public string GetCleanHTML(RichEditDocumentServer server)
        {
            return server.HtmlText;
        }
    }
}
