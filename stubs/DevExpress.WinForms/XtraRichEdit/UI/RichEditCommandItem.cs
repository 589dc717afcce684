// Stand-in for DevExpress WinForms (not on NuGet): the rich edit command items, captioned by their type's name. The
// commands a rich text box has run on the item's control; the others are shown disabled.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraRichEdit.UI
{
    public class RichEditCommandItem : BarButtonItem
    {
        private readonly Action<RichTextBox> command;

        public RichEditCommandItem(Action<RichTextBox> command = null)
        {
            this.command = command;
            Caption = Regex.Replace(GetType().Name, @"Item\d*$", "");
        }

        public RichEditControl Control { get; set; }

        internal override ToolStripItem CreateLink(bool inMenu)
        {
            var link = base.CreateLink(inMenu);
            link.Enabled = command != null;
            return link;
        }

        protected override void OnClick()
        {
            if (Control != null)
            {
                command(Control);
            }
            base.OnClick();
        }

        /// <summary>
        /// When the selection mixes fonts, SelectionFont is null, so in this stub the whole
        /// selection takes the box font with the style toggled. DevExpress changes only the style
        /// and keeps each run's font.
        /// </summary>
        protected static void Style(RichTextBox box, FontStyle style) => box.SelectionFont = new Font(box.SelectionFont ?? box.Font, (box.SelectionFont ?? box.Font).Style ^ style);

        protected static void Size(RichTextBox box, float change) => box.SelectionFont = new Font((box.SelectionFont ?? box.Font).FontFamily, Math.Max(1, (box.SelectionFont ?? box.Font).Size + change), (box.SelectionFont ?? box.Font).Style);
    }

    public class RichEditEditItem : RichEditCommandItem
    {
        public RepositoryItem Edit { get; set; }
    }

    public class PasteItem : RichEditCommandItem { public PasteItem() : base(box => box.Paste()) { } }
    public class CutItem : RichEditCommandItem { public CutItem() : base(box => box.Cut()) { } }
    public class CopyItem : RichEditCommandItem { public CopyItem() : base(box => box.Copy()) { } }
    public class PasteSpecialItem : RichEditCommandItem { }
    public class FontSizeIncreaseItem : RichEditCommandItem { public FontSizeIncreaseItem() : base(box => Size(box, 1)) { } }
    public class FontSizeDecreaseItem : RichEditCommandItem { public FontSizeDecreaseItem() : base(box => Size(box, -1)) { } }
    public class ToggleFontBoldItem : RichEditCommandItem { public ToggleFontBoldItem() : base(box => Style(box, FontStyle.Bold)) { } }
    public class ToggleFontItalicItem : RichEditCommandItem { public ToggleFontItalicItem() : base(box => Style(box, FontStyle.Italic)) { } }
    public class ToggleFontUnderlineItem : RichEditCommandItem { public ToggleFontUnderlineItem() : base(box => Style(box, FontStyle.Underline)) { } }
    public class ToggleFontStrikeoutItem : RichEditCommandItem { public ToggleFontStrikeoutItem() : base(box => Style(box, FontStyle.Strikeout)) { } }
    public class ToggleFontDoubleUnderlineItem : RichEditCommandItem { }
    public class ToggleFontDoubleStrikeoutItem : RichEditCommandItem { }
    public class ToggleFontSuperscriptItem : RichEditCommandItem { }
    public class ToggleFontSubscriptItem : RichEditCommandItem { }
    public class ChangeFontColorItem : RichEditCommandItem { }
    public class ChangeFontHighlightColorItem : RichEditCommandItem { }
    public class ChangeFontNameItem : RichEditEditItem { }
    public class ChangeFontSizeItem : RichEditEditItem { }
    public class ClearFormattingItem : RichEditCommandItem { public ClearFormattingItem() : base(box => box.SelectionFont = box.Font) { } }
    public class ShowFontFormItem : RichEditCommandItem { }
    public class MakeTextUpperCaseItem : RichEditCommandItem { public MakeTextUpperCaseItem() : base(box => box.SelectedText = box.SelectedText.ToUpper()) { } }
    public class MakeTextLowerCaseItem : RichEditCommandItem { public MakeTextLowerCaseItem() : base(box => box.SelectedText = box.SelectedText.ToLower()) { } }
    public class CapitalizeEachWordCaseItem : RichEditCommandItem { }
    public class ToggleTextCaseItem : RichEditCommandItem { }
    public class ToggleBulletedListItem : RichEditCommandItem { public ToggleBulletedListItem() : base(box => box.SelectionBullet = !box.SelectionBullet) { } }
    public class ToggleNumberingListItem : RichEditCommandItem { }
    public class ToggleMultiLevelListItem : RichEditCommandItem { }
    public class DecreaseIndentItem : RichEditCommandItem { public DecreaseIndentItem() : base(box => box.SelectionIndent = Math.Max(0, box.SelectionIndent - 20)) { } }
    public class IncreaseIndentItem : RichEditCommandItem { public IncreaseIndentItem() : base(box => box.SelectionIndent += 20) { } }
    public class ToggleParagraphAlignmentLeftItem : RichEditCommandItem { public ToggleParagraphAlignmentLeftItem() : base(box => box.SelectionAlignment = HorizontalAlignment.Left) { } }
    public class ToggleParagraphAlignmentCenterItem : RichEditCommandItem { public ToggleParagraphAlignmentCenterItem() : base(box => box.SelectionAlignment = HorizontalAlignment.Center) { } }
    public class ToggleParagraphAlignmentRightItem : RichEditCommandItem { public ToggleParagraphAlignmentRightItem() : base(box => box.SelectionAlignment = HorizontalAlignment.Right) { } }
    public class ToggleParagraphAlignmentJustifyItem : RichEditCommandItem { }
    public class ToggleShowWhitespaceItem : RichEditCommandItem { }
    public class SetSingleParagraphSpacingItem : RichEditCommandItem { }
    public class SetSesquialteralParagraphSpacingItem : RichEditCommandItem { }
    public class SetDoubleParagraphSpacingItem : RichEditCommandItem { }
    public class ShowLineSpacingFormItem : RichEditCommandItem { }
    public class AddSpacingBeforeParagraphItem : RichEditCommandItem { }
    public class RemoveSpacingBeforeParagraphItem : RichEditCommandItem { }
    public class AddSpacingAfterParagraphItem : RichEditCommandItem { }
    public class RemoveSpacingAfterParagraphItem : RichEditCommandItem { }
    public class ChangeParagraphBackColorItem : RichEditCommandItem { }
    public class FindItem : RichEditCommandItem { }
    public class ReplaceItem : RichEditCommandItem { }
    public class ShowEditStyleFormItem : RichEditCommandItem { }
    public class InsertPageBreakItem2 : RichEditCommandItem { }
    public class InsertPictureItem : RichEditCommandItem { }
    public class InsertFloatingPictureItem : RichEditCommandItem { }
    public class InsertBookmarkItem : RichEditCommandItem { }
    public class InsertHyperlinkItem : RichEditCommandItem { }
    public class EditPageHeaderItem : RichEditCommandItem { }
    public class EditPageFooterItem : RichEditCommandItem { }
    public class InsertPageNumberItem : RichEditCommandItem { }
    public class InsertPageCountItem : RichEditCommandItem { }
    public class InsertTextBoxItem : RichEditCommandItem { }
}
