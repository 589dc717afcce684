// Stand-in for DevExpress WinForms (not on NuGet): a tool bar, shown as a tool strip of its links' items.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class Bar
    {
        public ToolStrip ToolStrip { get; } = new ToolStrip { Dock = System.Windows.Forms.DockStyle.None, GripStyle = ToolStripGripStyle.Hidden, AutoSize = true, ShowItemToolTips = false };

        public string BarName { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public int Offset { get; set; }

        public string Text
        {
            get => ToolStrip.Text;
            set => ToolStrip.Text = value;
        }

        public bool Visible
        {
            get => ToolStrip.Visible;
            set => ToolStrip.Visible = value;
        }

        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();

        internal ToolStrip Build()
        {
            ToolStrip.Items.Clear();
            ToolStrip.Items.AddRange(LinksPersistInfo.Select(link => link.Item.CreateLink(false)).ToArray());
            return ToolStrip;
        }
    }

    public class BarDockControl : FlowLayoutPanel
    {
        public BarManager Manager { get; set; }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item)
        {
            Item = item;
        }

        /// <summary>
        /// In this stub only the item is kept; caption, visibility, width and glyph are ignored,
        /// unlike DevExpress, which applies them.
        /// </summary>
        public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool mostRecentlyUsed, int width, System.Drawing.Image glyph, BarItemPaintStyle paintStyle, string keyTip, string dropDownKeyTip) : this(item)
        {
        }

        public BarItem Item { get; }
    }

    public enum BarDockStyle
    {
        None = System.Windows.Forms.DockStyle.None,
        Top = System.Windows.Forms.DockStyle.Top,
        Bottom = System.Windows.Forms.DockStyle.Bottom,
        Left = System.Windows.Forms.DockStyle.Left,
        Right = System.Windows.Forms.DockStyle.Right
    }

    public enum BarLinkUserDefines
    {
        None,
        KeyTip
    }

    public enum BarItemPaintStyle
    {
        Standard,
        Caption,
        CaptionGlyph
    }

    public enum BarButtonStyle
    {
        Default,
        DropDown
    }
}
