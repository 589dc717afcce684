// Stand-in for DevExpress WinForms (not on NuGet): the items view's events.
using System;
using System.Drawing;
using DevExpress.Utils.Html;

namespace DevExpress.XtraGrid.Views.Items
{
    public delegate void QueryItemTemplateEventHandler(object sender, QueryItemTemplateEventArgs e);

    public class QueryItemTemplateEventArgs : EventArgs
    {
        public QueryItemTemplateEventArgs(int rowHandle, object row, HtmlTemplate template)
        {
            RowHandle = rowHandle;
            Row = row;
            Template = template;
        }

        public int RowHandle { get; }
        public object Row { get; }
        public HtmlTemplate Template { get; set; }
    }

    public delegate void ItemsViewHtmlElementMouseEventHandler(object sender, ItemsViewHtmlElementMouseEventArgs e);

    public class ItemsViewHtmlElementMouseEventArgs : EventArgs
    {
        public ItemsViewHtmlElementMouseEventArgs(string elementId, int rowHandle, Rectangle bounds)
        {
            ElementId = elementId;
            RowHandle = rowHandle;
            Bounds = bounds;
        }

        public string ElementId { get; }
        public int RowHandle { get; }
        /// <summary>The element's bounds in the grid control's client coordinates.</summary>
        public Rectangle Bounds { get; }
    }
}
