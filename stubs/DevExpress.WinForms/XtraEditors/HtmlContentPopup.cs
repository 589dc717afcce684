// Stand-in for DevExpress WinForms (not on NuGet): an HTML popup, kept.
using System.ComponentModel;
using DevExpress.Utils.Html;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A popup drawn from an HTML template; kept, not shown, by the stand-in (nothing opens it).
    /// </summary>
    public class HtmlContentPopup : Component, ISupportInitialize
    {
        public HtmlContentPopup(IContainer container)
        {
            container.Add(this);
        }

        public HtmlTemplate HtmlTemplate { get; } = new HtmlTemplate();

        public void BeginInit() { }

        public void EndInit() { }
    }
}
