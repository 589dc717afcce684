namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Gives editors a shared look; the stand-in's editors keep their own.
    /// </summary>
    public interface IStyleController
    {
    }
}
