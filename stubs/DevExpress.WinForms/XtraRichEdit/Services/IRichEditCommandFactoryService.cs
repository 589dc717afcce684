// Stand-in for DevExpress WinForms (not on NuGet): the rich edit control's commands. The control's own service saves
// the document as RTF to a file the user picks.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraRichEdit.Services
{
    public interface IRichEditCommandFactoryService
    {
        RichEditCommand CreateCommand(RichEditCommandId id);
    }

    public enum RichEditCommandId
    {
        FileSave
    }

    public class RichEditCommand
    {
        private readonly Action execute;

        public RichEditCommand(Action execute)
        {
            this.execute = execute;
        }

        public void Execute() => execute();
    }

    internal class RichEditCommandFactoryService : IRichEditCommandFactoryService
    {
        private readonly RichTextBox control;

        public RichEditCommandFactoryService(RichTextBox control)
        {
            this.control = control;
        }

        public RichEditCommand CreateCommand(RichEditCommandId id) => new RichEditCommand(() =>
        {
            using (var dialog = new SaveFileDialog { Filter = "RTF|*.rtf" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    control.SaveFile(dialog.FileName);
                }
            }
        });
    }
}
