// Stand-in for DevExpress WinForms (not on NuGet): an HTML template as text (ItemsView shows it).
namespace DevExpress.Utils.Html
{
    /// <summary>
    /// Markup of an item: elements whose text may hold ${Field} placeholders, and its CSS.
    /// </summary>
    public class HtmlTemplate
    {
        public string Name { get; set; }
        public string Styles { get; set; }
        public string Template { get; set; }
    }
}
