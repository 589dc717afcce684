// Stand-in for DevExpress WinForms (not on NuGet): a memo's settings, applied to its text box.
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings of a MemoEdit; font and border go to the text box when its initialisation ends. The stand-in
    /// shows no prompt in the empty box.
    /// </summary>
    public class RepositoryItemMemoEdit : RepositoryItem
    {
        private readonly TextBox owner;

        public RepositoryItemMemoEdit(TextBox owner)
        {
            this.owner = owner;
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public BorderStyles BorderStyle { get; set; }

        public string NullValuePrompt { get; set; }

        public DefaultBoolean UseAdvancedMode { get; set; }

        public override void EndInit()
        {
            if (Appearance.Options.UseFont)
            {
                owner.Font = Appearance.Font;
            }
            owner.BorderStyle = BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D;
        }
    }
}
