// Stand-in for DevExpress WinForms (not on NuGet): a context menu of its links' items, built when its initialisation
// ends.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu(IContainer container)
        {
            container.Add(this);
        }

        internal ContextMenuStrip Menu { get; } = new ContextMenuStrip();

        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();

        public BarManager Manager { get; set; }

        public string Name { get; set; }

        public void ShowPopup(Point point) => Menu.Show(point);

        public void BeginInit() { }

        public void EndInit() => Menu.Items.AddRange(LinksPersistInfo.Select(link => link.Item.CreateLink(true)).ToArray());
    }
}
