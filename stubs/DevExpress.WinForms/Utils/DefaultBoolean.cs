// Stand-in for DevExpress WinForms (not on NuGet): a three-state setting.
namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}
