// Stand-in for DevExpress Office File API (not on NuGet): the members TelviMex.Mail/TelviMex.Core call, handing on to AngleSharp/RtfPipe/PreMailer.Net.
using DevExpress.XtraRichEdit.Export;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServerOptions
    {
        public RichEditDocumentExportOptions Export { get; } = new();
    }

    public class RichEditDocumentExportOptions
    {
        public HtmlDocumentExporterOptions Html { get; } = new();
    }
}
