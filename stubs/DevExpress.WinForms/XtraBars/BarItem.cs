// Stand-in for DevExpress WinForms (not on NuGet): bar items; each link of an item is a tool strip item (a menu item
// in a popup menu) whose click raises the item's ItemClick. Vector images are kept, not drawn.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace DevExpress.XtraBars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public class BarItemImageOptions
    {
        public SvgImage SvgImage { get; set; }
    }

    public class BarItem : Component
    {
        public string Caption { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public BarItemPaintStyle PaintStyle { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();

        public event ItemClickEventHandler ItemClick;

        internal virtual ToolStripItem CreateLink(bool inMenu)
        {
            ToolStripItem link = inMenu ? new ToolStripMenuItem(Caption) : (ToolStripItem)new ToolStripButton(Caption);
            link.Name = Name;
            link.Click += (sender, e) => OnClick();
            return link;
        }

        protected virtual void OnClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarButtonItem : BarItem
    {
        public bool ActAsDropDown { get; set; }
        public BarButtonStyle ButtonStyle { get; set; }
        public PopupMenu DropDownControl { get; set; }

        /// <summary>
        /// A drop-down button opens its popup menu.
        /// </summary>
        internal override ToolStripItem CreateLink(bool inMenu)
        {
            if (ButtonStyle != BarButtonStyle.DropDown || DropDownControl == null)
            {
                return base.CreateLink(inMenu);
            }
            return new ToolStripDropDownButton(Caption) { Name = Name, DropDown = DropDownControl.Menu };
        }
    }

    public class BarSubItem : BarItem
    {
    }
}
