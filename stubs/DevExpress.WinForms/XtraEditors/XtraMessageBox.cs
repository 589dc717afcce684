// Stand-in for DevExpress WinForms (not on NuGet): the message box, a plain one.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);
    }
}
