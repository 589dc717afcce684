// Stand-in for DevExpress Office File API (not on NuGet): the members TelviMex.Mail/TelviMex.Core call, handing on to AngleSharp/RtfPipe/PreMailer.Net.
using System.Text;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    /// <summary>A document without a view: HTML, plain text or RTF in, HTML or plain text out.</summary>
    public class RichEditDocumentServer : IDisposable
    {
        static RichEditDocumentServer() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        public RichEditDocumentServer() => Document = new Document(Options.Export.Html);

        public RichEditDocumentServerOptions Options { get; } = new();

        public Document Document { get; }

        public string HtmlText
        {
            get => Document.HtmlText;
            set => Document.HtmlText = value;
        }

        public string Text
        {
            get => Document.Text;
            set => Document.Text = value;
        }

        public string RtfText
        {
            set => Document.HtmlText = RtfPipe.Rtf.ToHtml(value);
        }

        public void Dispose() { }
    }
}
