// Stand-in for DevExpress WinForms (not on NuGet): a multi-line text box, set up from its Properties.
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class MemoEdit : TextBox
    {
        public MemoEdit()
        {
            Multiline = true;
            AcceptsReturn = true;
            ScrollBars = ScrollBars.Vertical;
            Properties = new RepositoryItemMemoEdit(this);
        }

        public RepositoryItemMemoEdit Properties { get; }

        public IStyleController StyleController { get; set; }
    }
}
