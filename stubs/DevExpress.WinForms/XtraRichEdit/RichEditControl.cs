// Stand-in for DevExpress WinForms (not on NuGet): a rich text box with the rich edit control's document, services
// and options. Its commands come from its IRichEditCommandFactoryService (Ctrl+S saves through it); with
// Views.SimpleView.AdjustColorsToSkins the text keeps the colours of the theme, else Appearance.Text.ForeColor
// colours it. The spell checker and the options are kept.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraSpellChecker;

namespace DevExpress.XtraRichEdit
{
    public class RichEditControl : RichTextBox
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public RichEditControl()
        {
            Document = new Document(this);
            services[typeof(IRichEditCommandFactoryService)] = new RichEditCommandFactoryService(this);
            Appearance.Text.Changed += () =>
            {
                if (Appearance.Text.Font != null)
                {
                    Font = Appearance.Text.Font;
                }
                if (!Views.SimpleView.AdjustColorsToSkins && !Appearance.Text.ForeColor.IsEmpty)
                {
                    ForeColor = Appearance.Text.ForeColor;
                }
            };
        }

        public Document Document { get; }

        public RichEditAppearance Appearance { get; } = new RichEditAppearance();

        public RichEditControlOptions Options { get; } = new RichEditControlOptions();

        public RichEditViews Views { get; } = new RichEditViews();

        public RichEditViewType ActiveViewType { get; set; }

        public DocumentLayoutUnit LayoutUnit { get; set; }

        public object MenuManager { get; set; }

        public SpellChecker SpellChecker { get; set; }

        /// <summary>
        /// In this stub a service type that was never registered throws KeyNotFoundException; the
        /// DevExpress control returns null.
        /// </summary>
        public T GetService<T>() => (T)services[typeof(T)];

        public void ReplaceService<T>(T service) => services[typeof(T)] = service;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Control && e.KeyCode == Keys.S)
            {
                GetService<IRichEditCommandFactoryService>().CreateCommand(RichEditCommandId.FileSave).Execute();
                e.Handled = true;
            }
        }
    }

    public class RichEditAppearance
    {
        public AppearanceObject Text { get; } = new AppearanceObject();
    }

    public class RichEditViews
    {
        public SimpleView SimpleView { get; } = new SimpleView();
    }

    public class SimpleView
    {
        public bool AdjustColorsToSkins { get; set; }
    }

    public class RichEditControlOptions
    {
        public ClipboardFormatOptions ClipboardFormats { get; } = new ClipboardFormatOptions();
        public ExportOptions Export { get; } = new ExportOptions();
        public PrintingOptions Printing { get; } = new PrintingOptions();
    }

    public class ClipboardFormatOptions
    {
        public bool AllowHtml { get; set; }
        public RichEditClipboardMode Html { get; set; }
        public HtmlImageSourceType HtmlImageSourceType { get; set; }
    }

    public class ExportOptions
    {
        public HtmlExportOptions Html { get; } = new HtmlExportOptions();
    }

    public class HtmlExportOptions
    {
        public bool EmbedImages { get; set; }
    }

    public class PrintingOptions
    {
        public PrintPreviewFormKind PrintPreviewFormKind { get; set; }
    }

    public enum RichEditViewType { Simple }

    public enum DocumentLayoutUnit { Pixel }

    public enum RichEditClipboardMode { Disabled }

    public enum HtmlImageSourceType { Base64 }

    public enum PrintPreviewFormKind { Bars }
}
