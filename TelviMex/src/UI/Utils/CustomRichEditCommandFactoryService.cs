using System;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Services;

namespace TelviMex.UI.Utils
{
    /// <summary>
    /// Hands the rich edit control's commands on to its former service, except saving (Ctrl+S), which raises
    /// Speichern instead: the text is saved by the owner of the control.
    /// </summary>
    public class CustomRichEditCommandFactoryService : IRichEditCommandFactoryService
    {
        private readonly IRichEditCommandFactoryService service;

        public CustomRichEditCommandFactoryService(RichEditControl control, IRichEditCommandFactoryService service)
        {
            this.service = service;
        }

        public event Action Speichern;

        public RichEditCommand CreateCommand(RichEditCommandId id)
        {
            if (id == RichEditCommandId.FileSave)
            {
                return new RichEditCommand(() => Speichern?.Invoke());
            }
            return service.CreateCommand(id);
        }
    }
}
