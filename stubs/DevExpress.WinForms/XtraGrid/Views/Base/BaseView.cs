// Stand-in for DevExpress WinForms (not on NuGet): a grid view, drawn into its grid control.
using System.ComponentModel;

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public GridControl GridControl { get; set; }

        public abstract void RefreshData();

        public void BeginInit() { }

        public void EndInit() => RefreshData();
    }
}
