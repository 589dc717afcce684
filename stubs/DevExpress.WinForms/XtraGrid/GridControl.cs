// Stand-in for DevExpress WinForms (not on NuGet): a scrolling panel in which its main view shows the rows of its
// data source, one below the other.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    public class GridControl : FlowLayoutPanel, ISupportInitialize
    {
        public GridControl()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
            BackColor = System.Drawing.SystemColors.Window;
        }

        public object DataSource { get; set; }

        public BaseView MainView { get; set; }

        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        public void RefreshDataSource() => MainView?.RefreshData();

        public void BeginInit() { }

        public void EndInit() => RefreshDataSource();

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            RefreshDataSource();
        }
    }
}
