// Stand-in for DevExpress WinForms (not on NuGet): a plain form; its vector icon is kept, not drawn.
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public FormIconOptions IconOptions { get; } = new FormIconOptions();
    }

    public class FormIconOptions
    {
        public SvgImage SvgImage { get; set; }
    }
}
