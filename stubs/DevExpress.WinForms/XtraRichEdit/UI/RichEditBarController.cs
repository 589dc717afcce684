// Stand-in for DevExpress WinForms (not on NuGet): joins the rich edit command items to their control.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.XtraRichEdit.UI
{
    public class RichEditBarController : Component, ISupportInitialize
    {
        private RichEditControl control;

        public RichEditBarController(IContainer container)
        {
            container.Add(this);
        }

        public List<DevExpress.XtraBars.BarItem> BarItems { get; } = new List<DevExpress.XtraBars.BarItem>();

        public RichEditControl Control
        {
            get => control;
            set
            {
                control = value;
                foreach (var item in BarItems.OfType<RichEditCommandItem>())
                {
                    item.Control = value;
                }
            }
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    /// <summary>
    /// A tool bar of rich edit commands for its control.
    /// </summary>
    public class RichEditBar : DevExpress.XtraBars.Bar
    {
        public RichEditControl Control { get; set; }
    }

    public class ClipboardBar : RichEditBar { }
    public class FontBar : RichEditBar { }
    public class ParagraphBar : RichEditBar { }
    public class EditingBar : RichEditBar { }
    public class StylesBar : RichEditBar { }
}
