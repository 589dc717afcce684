// Stand-in for DevExpress WinForms (not on NuGet): puts each bar, as a tool strip, into the dock control of its side
// (in the order of DockRow, DockCol) when its initialisation ends; a bar removed later leaves its dock control.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container)
        {
            container.Add(this);
        }

        public Bars Bars { get; } = new Bars();

        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();

        public Control Form { get; set; }

        public List<BarItem> Items { get; } = new List<BarItem>();

        public int MaxItemId { get; set; }

        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();

        public void BeginUpdate() => Form?.SuspendLayout();

        public void EndUpdate() => Form?.ResumeLayout(true);

        public void BeginInit() { }

        public void EndInit()
        {
            foreach (var bar in Bars.OrderBy(b => b.DockRow).ThenBy(b => b.DockCol))
            {
                var dock = DockControls.FirstOrDefault(d => d.Dock == (DockStyle)bar.DockStyle);
                if (dock != null)
                {
                    dock.AutoSize = true;
                    dock.Controls.Add(bar.Build());
                }
            }
        }
    }

    public class Bars : Collection<Bar>
    {
        public void AddRange(Bar[] bars)
        {
            foreach (var bar in bars)
            {
                Add(bar);
            }
        }

        protected override void RemoveItem(int index)
        {
            this[index].ToolStrip.Parent?.Controls.Remove(this[index].ToolStrip);
            base.RemoveItem(index);
        }
    }
}
