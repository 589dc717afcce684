// Stand-in for DevExpress WinForms (not on NuGet): a document without a view, in a rich text box that is not shown.
using System.Windows.Forms;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServer
    {
        public Document Document { get; } = new Document(new RichTextBox());
    }
}
