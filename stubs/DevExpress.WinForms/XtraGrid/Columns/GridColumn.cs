// Stand-in for DevExpress WinForms (not on NuGet): a grid column, kept (ItemsView reads the fields by name).
using System.ComponentModel;

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn : Component
    {
        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
    }
}
