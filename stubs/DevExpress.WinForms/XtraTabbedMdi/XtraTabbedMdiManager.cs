// Stand-in for DevExpress WinForms (not on NuGet): the tabbed MDI manager, kept.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraTabbedMdi
{
    /// <summary>
    /// Shows the MDI children of its parent as tabs; the stand-in keeps the parent (none is set).
    /// </summary>
    public class XtraTabbedMdiManager : Component, ISupportInitialize
    {
        public XtraTabbedMdiManager(IContainer container)
        {
            container.Add(this);
        }

        public Form MdiParent { get; set; }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
