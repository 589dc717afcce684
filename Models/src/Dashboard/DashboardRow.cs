/*
 * One dashboard row with a RowType layout, a position, an item list and seven nullable item slots.
 * The slots are Nullable<DashboardItem>, so assigning one stores a copy of the item's fields.
 */
using System.Collections.Generic;

namespace Models.Dashboard
{
    public struct DashboardRow
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public RowType Type { get; set; }
        public int Position { get; set; }
        public List<DashboardItem> Items { get; set; }
        public DashboardItem? Item { get; set; }
        public DashboardItem? ItemLeftTop { get; set; }
        public DashboardItem? ItemLeftBottom { get; set; }
        public DashboardItem? ItemRight { get; set; }
        public DashboardItem? ItemRightTop { get; set; }
        public DashboardItem? ItemRightBottom { get; set; }
        public DashboardItem? ItemLeft { get; set; }
    }
}
