// Stand-in for DevExpress WinForms (not on NuGet): a plain user control.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraUserControl : UserControl
    {
    }
}
