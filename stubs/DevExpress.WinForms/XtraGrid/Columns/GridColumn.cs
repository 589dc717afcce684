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
