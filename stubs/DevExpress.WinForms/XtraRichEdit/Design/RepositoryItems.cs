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
