// Stand-in for DevExpress Office File API (not on NuGet): the members TelviMex.Mail/TelviMex.Core call, handing on to AngleSharp/RtfPipe/PreMailer.Net.
using DevExpress.XtraRichEdit.Export.Html;

namespace DevExpress.XtraRichEdit.Export
{
    public class HtmlDocumentExporterOptions
    {
        /// <summary>Inline moves the style sheet rules into style attributes on export.</summary>
        public CssPropertiesExportType CssPropertiesExportType { get; set; }

        public void CopyFrom(HtmlDocumentExporterOptions value) => CssPropertiesExportType = value.CssPropertiesExportType;
    }
}

namespace DevExpress.XtraRichEdit.Export.Html
{
    public enum CssPropertiesExportType { Style, Inline }
}
