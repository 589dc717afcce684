/*
 * Mutable struct for one dashboard tile; Number, Percent and AssignedEmployee are nullable,
 * GraphNumbers stays null until a list is assigned, and ItemType and GraphType default to 0,
 * outside their enum values.
 */
using System.Collections.Generic;

namespace Models.Dashboard
{
    public struct DashboardItem
    {
        public int Id { get; set; }
        public DashboardItemType ItemType { get; set; }
        public DashboardItemFunctionType functionType { get; set; }
        public int? Number { get; set; }
        public double? Percent { get; set; }
        public int Position { get; set; }
        public List<decimal> GraphNumbers { get; set; }
        public DashboardGraphType GraphType { get; set; }
        public int? AssignedEmployee { get; set; }
    }
}
