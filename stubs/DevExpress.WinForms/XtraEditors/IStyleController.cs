// Stand-in for DevExpress WinForms (not on NuGet): the style controller of editors.
namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Gives editors a shared look; the stand-in's editors keep their own.
    /// </summary>
    public interface IStyleController
    {
    }
}
