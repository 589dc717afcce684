// Stand-in for DevExpress WinForms (not on NuGet): the rich edit bars' font size and style editors, kept.
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraRichEdit.Design
{
    public class RepositoryItemRichEditFontSizeEdit : RepositoryItemButtonEdit
    {
        public RichEditControl Control { get; set; }
    }

    public class RepositoryItemRichEditStyleEdit : RepositoryItemButtonEdit
    {
        public RichEditControl Control { get; set; }
    }
}
