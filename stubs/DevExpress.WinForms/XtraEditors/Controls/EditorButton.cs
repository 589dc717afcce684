// Stand-in for DevExpress WinForms (not on NuGet): editor buttons and border styles, kept.
namespace DevExpress.XtraEditors.Controls
{
    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis)
        {
        }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; }
    }

    public enum ButtonPredefines
    {
        Ellipsis,
        Combo
    }

    public enum BorderStyles
    {
        Default,
        NoBorder
    }
}
