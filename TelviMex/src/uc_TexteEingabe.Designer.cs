using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Design;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraRichEdit.UI;
using DevExpress.XtraSpellChecker;
using DevExpress.XtraTabbedMdi;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TelviMex
{
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public class uc_TexteEingabe : DevExpress.XtraEditors.XtraUserControl
	{
        public delegate void SpeichernEventHandler();

		private bool _showEditBars;
		public bool was_bearbeitet;
		public string username;

		public uc_TexteEingabe()
		{
			InitializeComponent();
		}

		public bool ShowEditBars
		{
			get
			{
				return _showEditBars;
			}

			set
			{
				_showEditBars = value;
			}
		}

		private void ticket_text_Load(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(username))
			{
				if (System.Threading.Thread.CurrentThread.CurrentCulture.ToString() == "de-AT")
				{
					SpellChecker1.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;

				}

                if (Basic.PublicSettings.Instance != null && !Basic.PublicSettings.Instance.OpenAI.Aktiviert)
					BarManager1.Bars.Remove(barSYRINEX);

                was_bearbeitet = false;

				if (!_showEditBars)
				{
					BarManager1.BeginUpdate();

					for (int i = 0, loopTo = BarManager1.Bars.Count - 1; i <= loopTo; i++)
						BarManager1.Bars[i].Visible = false;

					BarManager1.EndUpdate();
				}

				EditStart();
                ReplaceRichEditCommandFactoryService(rec1);
			}
		}

		public void EditStart()
		{
			Color color = rec1.Appearance.Text.ForeColor;

			color = Color.FromArgb(0, color.R, color.G, color.B);
			rec1.Appearance.Text.ForeColor = color;
            Font font = Core.clFont.Load(ref color);
            if (font != null)
			{
				rec1.Appearance.Text.Font = font;
				rec1.Document.DefaultCharacterProperties.FontName = font.Name;
				rec1.Document.DefaultCharacterProperties.FontSize = font.Size;
			}
		}

        private void ReplaceRichEditCommandFactoryService(RichEditControl control)
        {
            var customCommandFactoryService = new UI.Utils.CustomRichEditCommandFactoryService(rec1, rec1.GetService<IRichEditCommandFactoryService>());
            customCommandFactoryService.Speichern += () =>
            {
                Speichern?.Invoke();
            };
            rec1.ReplaceService<IRichEditCommandFactoryService>(customCommandFactoryService);
        }

        private void rec1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.Alt & e.KeyCode == Keys.D)
			{
                string datum = DateTime.Now.ToString("dd.MM") + " / " + DateTime.Now.ToString("HH:mm:ss") + " / " + username + Environment.NewLine;
                rec1.Document.InsertText(rec1.Document.CaretPosition, datum);
			}
		}

		private void rec_KeyDown(object sender, KeyEventArgs e)
		{
			was_bearbeitet = true;
		}
        public event SpeichernEventHandler Speichern;

		private async void bbiOptimieren_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			string input = rec1.Text;
			if (rec1.Document.Selection.Length > 1)
			{
				DocumentRange selected = rec1.Document.Selection;
				input = rec1.Document.GetText(selected);
			}

			if (rec1.Text.Length > 800 & rec1.Document.Selection.Length < 2)
			{
				XtraMessageBox.Show("Bitte den zu optimierenden Text markieren.");
			}
			else
			{

                DocumentRange selection;
				if (rec1.Document.Selection.Length > 1)
				{
					selection = rec1.Document.Selection;
				}
				else
				{
					selection = rec1.Document.Range;
				}

				rec1.Document.Replace(selection, "");
				int start = selection.Start.ToInt();

                var openAIHelper = new Basic.Helper.OpenAIHelper();
                openAIHelper.OnNewMessage += new Basic.Helper.OpenAIHelper.NewMessageHandler((message) =>
                {
                    selection = rec1.Document.InsertText(selection.End, message);
                    rec1.Update();
                    Application.DoEvents();
                });

				try
				{
					await openAIHelper.WriteProfessional(input);
				}
				catch (Exception ex)
				{
					// The original text replaces what came of the answer before the failure.
					rec1.Document.Replace(rec1.Document.CreateRange(start, selection.End.ToInt() - start), input);
					XtraMessageBox.Show(ex.Message);
				}
			}
		}

		private void bbiChat_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			string text = rec1.Text;
			if (rec1.Document.Selection.Length > 1)
			{
				DocumentRange selected = rec1.Document.Selection;
				text = rec1.Document.GetText(selected);
			}

            var frm = new UI.Forms.frmOpenAI(text, false);
			frm.FormClosed += (o, args) =>
			{
                try
                {
                    if (frm.DialogResult == DialogResult.OK)
                    {
                        string answere = frm.ChatGPTAnswere;

                        Document doc = rec1.Document;

                        if (doc.Selection.Length > 1)
                        {
                            doc.Replace(doc.Selection, answere);
                        }
                        else
                        {
                            doc.Replace(doc.Range, answere);
                        }
                    }

                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);
                }
			};

            frm.Show();
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;

		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			DevExpress.XtraSpellChecker.OptionsSpelling optionsSpelling1 = new DevExpress.XtraSpellChecker.OptionsSpelling();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(uc_TexteEingabe));
			rec1 = new DevExpress.XtraRichEdit.RichEditControl();
			BarManager1 = new DevExpress.XtraBars.BarManager(components);
			ClipboardBar1 = new DevExpress.XtraRichEdit.UI.ClipboardBar();
			PasteItem1 = new DevExpress.XtraRichEdit.UI.PasteItem();
			CutItem1 = new DevExpress.XtraRichEdit.UI.CutItem();
			CopyItem1 = new DevExpress.XtraRichEdit.UI.CopyItem();
			PasteSpecialItem1 = new DevExpress.XtraRichEdit.UI.PasteSpecialItem();
			FontBar1 = new DevExpress.XtraRichEdit.UI.FontBar();
			ChangeFontSizeItem1 = new DevExpress.XtraRichEdit.UI.ChangeFontSizeItem();
			RepositoryItemRichEditFontSizeEdit2 = new DevExpress.XtraRichEdit.Design.RepositoryItemRichEditFontSizeEdit();
			FontSizeIncreaseItem1 = new DevExpress.XtraRichEdit.UI.FontSizeIncreaseItem();
			FontSizeDecreaseItem1 = new DevExpress.XtraRichEdit.UI.FontSizeDecreaseItem();
			ToggleFontBoldItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontBoldItem();
			ToggleFontItalicItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontItalicItem();
			ToggleFontUnderlineItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontUnderlineItem();
			ToggleFontStrikeoutItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontStrikeoutItem();
			ChangeFontColorItem1 = new DevExpress.XtraRichEdit.UI.ChangeFontColorItem();
			ChangeFontNameItem1 = new DevExpress.XtraRichEdit.UI.ChangeFontNameItem();
			RepositoryItemFontEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemFontEdit();
			ToggleFontDoubleUnderlineItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontDoubleUnderlineItem();
			ToggleFontDoubleStrikeoutItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontDoubleStrikeoutItem();
			ChangeFontHighlightColorItem1 = new DevExpress.XtraRichEdit.UI.ChangeFontHighlightColorItem();
			ClearFormattingItem1 = new DevExpress.XtraRichEdit.UI.ClearFormattingItem();
			ShowFontFormItem1 = new DevExpress.XtraRichEdit.UI.ShowFontFormItem();
			ParagraphBar1 = new DevExpress.XtraRichEdit.UI.ParagraphBar();
			ToggleBulletedListItem1 = new DevExpress.XtraRichEdit.UI.ToggleBulletedListItem();
			ToggleNumberingListItem1 = new DevExpress.XtraRichEdit.UI.ToggleNumberingListItem();
			ToggleMultiLevelListItem1 = new DevExpress.XtraRichEdit.UI.ToggleMultiLevelListItem();
			DecreaseIndentItem1 = new DevExpress.XtraRichEdit.UI.DecreaseIndentItem();
			IncreaseIndentItem1 = new DevExpress.XtraRichEdit.UI.IncreaseIndentItem();
			ToggleParagraphAlignmentLeftItem1 = new DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentLeftItem();
			ToggleParagraphAlignmentCenterItem1 = new DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentCenterItem();
			ToggleParagraphAlignmentRightItem1 = new DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentRightItem();
			ToggleParagraphAlignmentJustifyItem1 = new DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentJustifyItem();
			ToggleShowWhitespaceItem1 = new DevExpress.XtraRichEdit.UI.ToggleShowWhitespaceItem();
			ChangeParagraphBackColorItem1 = new DevExpress.XtraRichEdit.UI.ChangeParagraphBackColorItem();
			EditingBar1 = new DevExpress.XtraRichEdit.UI.EditingBar();
			FindItem1 = new DevExpress.XtraRichEdit.UI.FindItem();
			ReplaceItem1 = new DevExpress.XtraRichEdit.UI.ReplaceItem();
			StylesBar1 = new DevExpress.XtraRichEdit.UI.StylesBar();
			ShowEditStyleFormItem1 = new DevExpress.XtraRichEdit.UI.ShowEditStyleFormItem();
			barSYRINEX = new DevExpress.XtraBars.Bar();
			BarButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
			pmChatGPT = new DevExpress.XtraBars.PopupMenu(components);
			bbiOptimieren = new DevExpress.XtraBars.BarButtonItem();
			bbiFragen = new DevExpress.XtraBars.BarButtonItem();
			bbiChat = new DevExpress.XtraBars.BarButtonItem();
			barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			MakeTextUpperCaseItem1 = new DevExpress.XtraRichEdit.UI.MakeTextUpperCaseItem();
			MakeTextLowerCaseItem1 = new DevExpress.XtraRichEdit.UI.MakeTextLowerCaseItem();
			CapitalizeEachWordCaseItem1 = new DevExpress.XtraRichEdit.UI.CapitalizeEachWordCaseItem();
			ToggleTextCaseItem1 = new DevExpress.XtraRichEdit.UI.ToggleTextCaseItem();
			SetSingleParagraphSpacingItem1 = new DevExpress.XtraRichEdit.UI.SetSingleParagraphSpacingItem();
			SetSesquialteralParagraphSpacingItem1 = new DevExpress.XtraRichEdit.UI.SetSesquialteralParagraphSpacingItem();
			SetDoubleParagraphSpacingItem1 = new DevExpress.XtraRichEdit.UI.SetDoubleParagraphSpacingItem();
			ShowLineSpacingFormItem1 = new DevExpress.XtraRichEdit.UI.ShowLineSpacingFormItem();
			AddSpacingBeforeParagraphItem1 = new DevExpress.XtraRichEdit.UI.AddSpacingBeforeParagraphItem();
			RemoveSpacingBeforeParagraphItem1 = new DevExpress.XtraRichEdit.UI.RemoveSpacingBeforeParagraphItem();
			AddSpacingAfterParagraphItem1 = new DevExpress.XtraRichEdit.UI.AddSpacingAfterParagraphItem();
			RemoveSpacingAfterParagraphItem1 = new DevExpress.XtraRichEdit.UI.RemoveSpacingAfterParagraphItem();
			InsertPageBreakItem21 = new DevExpress.XtraRichEdit.UI.InsertPageBreakItem2();
			InsertPictureItem1 = new DevExpress.XtraRichEdit.UI.InsertPictureItem();
			InsertFloatingPictureItem1 = new DevExpress.XtraRichEdit.UI.InsertFloatingPictureItem();
			InsertBookmarkItem1 = new DevExpress.XtraRichEdit.UI.InsertBookmarkItem();
			InsertHyperlinkItem1 = new DevExpress.XtraRichEdit.UI.InsertHyperlinkItem();
			EditPageHeaderItem1 = new DevExpress.XtraRichEdit.UI.EditPageHeaderItem();
			EditPageFooterItem1 = new DevExpress.XtraRichEdit.UI.EditPageFooterItem();
			InsertPageNumberItem1 = new DevExpress.XtraRichEdit.UI.InsertPageNumberItem();
			InsertPageCountItem1 = new DevExpress.XtraRichEdit.UI.InsertPageCountItem();
			InsertTextBoxItem1 = new DevExpress.XtraRichEdit.UI.InsertTextBoxItem();
			ToggleFontSuperscriptItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontSuperscriptItem();
			ToggleFontSubscriptItem1 = new DevExpress.XtraRichEdit.UI.ToggleFontSubscriptItem();
			BarButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
			BarSubItem1 = new DevExpress.XtraBars.BarSubItem();
			RepositoryItemFontEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemFontEdit();
			RepositoryItemRichEditFontSizeEdit1 = new DevExpress.XtraRichEdit.Design.RepositoryItemRichEditFontSizeEdit();
			RepositoryItemRichEditStyleEdit1 = new DevExpress.XtraRichEdit.Design.RepositoryItemRichEditStyleEdit();
			RepositoryItemRichEditStyleEdit2 = new DevExpress.XtraRichEdit.Design.RepositoryItemRichEditStyleEdit();
			SpellChecker1 = new DevExpress.XtraSpellChecker.SpellChecker(components);
			RichEditBarController1 = new DevExpress.XtraRichEdit.UI.RichEditBarController(components);
			MakeTextUpperCaseItem2 = new DevExpress.XtraRichEdit.UI.MakeTextUpperCaseItem();
			MakeTextLowerCaseItem2 = new DevExpress.XtraRichEdit.UI.MakeTextLowerCaseItem();
			CapitalizeEachWordCaseItem2 = new DevExpress.XtraRichEdit.UI.CapitalizeEachWordCaseItem();
			ToggleTextCaseItem2 = new DevExpress.XtraRichEdit.UI.ToggleTextCaseItem();
			XtraTabbedMdiManager1 = new DevExpress.XtraTabbedMdi.XtraTabbedMdiManager(components);
			((ISupportInitialize)BarManager1).BeginInit();
			((ISupportInitialize)RepositoryItemRichEditFontSizeEdit2).BeginInit();
			((ISupportInitialize)RepositoryItemFontEdit2).BeginInit();
			((ISupportInitialize)pmChatGPT).BeginInit();
			((ISupportInitialize)RepositoryItemFontEdit1).BeginInit();
			((ISupportInitialize)RepositoryItemRichEditFontSizeEdit1).BeginInit();
			((ISupportInitialize)RepositoryItemRichEditStyleEdit1).BeginInit();
			((ISupportInitialize)RepositoryItemRichEditStyleEdit2).BeginInit();
			((ISupportInitialize)RichEditBarController1).BeginInit();
			((ISupportInitialize)XtraTabbedMdiManager1).BeginInit();
			SuspendLayout();
			// 
			// rec1
			// 
			rec1.ActiveViewType = RichEditViewType.Simple;
			rec1.Dock = DockStyle.Fill;
			rec1.LayoutUnit = DocumentLayoutUnit.Pixel;
			rec1.Location = new Point(0, 33);
			rec1.MenuManager = BarManager1;
			rec1.Name = "rec1";
			rec1.Options.ClipboardFormats.AllowHtml = true;
			rec1.Options.ClipboardFormats.Html = RichEditClipboardMode.Disabled;
			rec1.Options.ClipboardFormats.HtmlImageSourceType = HtmlImageSourceType.Base64;
			rec1.Options.Export.Html.EmbedImages = true;
			rec1.Options.Printing.PrintPreviewFormKind = PrintPreviewFormKind.Bars;
			rec1.Size = new Size(1771, 598);
			rec1.SpellChecker = SpellChecker1;
			SpellChecker1.SetSpellCheckerOptions(rec1, optionsSpelling1);
			rec1.TabIndex = 0;
			rec1.Views.SimpleView.AdjustColorsToSkins = true;
			rec1.PreviewKeyDown += new PreviewKeyDownEventHandler(rec1_PreviewKeyDown);
			rec1.KeyDown += new KeyEventHandler(rec_KeyDown);
			// 
			// BarManager1
			// 
			BarManager1.Bars.AddRange(new Bar[] { ClipboardBar1, FontBar1, ParagraphBar1, EditingBar1, StylesBar1, barSYRINEX });
			BarManager1.DockControls.Add(barDockControlTop);
			BarManager1.DockControls.Add(barDockControlBottom);
			BarManager1.DockControls.Add(barDockControlLeft);
			BarManager1.DockControls.Add(barDockControlRight);
			BarManager1.Form = this;
			BarManager1.Items.AddRange(new BarItem[] { PasteItem1, CutItem1, CopyItem1, PasteSpecialItem1, FontSizeIncreaseItem1, FontSizeDecreaseItem1, ToggleFontBoldItem1, ToggleFontItalicItem1, ToggleFontUnderlineItem1, ToggleFontStrikeoutItem1, ChangeFontColorItem1, MakeTextUpperCaseItem1, MakeTextLowerCaseItem1, CapitalizeEachWordCaseItem1, ToggleTextCaseItem1, ToggleBulletedListItem1, ToggleNumberingListItem1, ToggleMultiLevelListItem1, DecreaseIndentItem1, IncreaseIndentItem1, ToggleParagraphAlignmentLeftItem1, ToggleParagraphAlignmentCenterItem1, ToggleParagraphAlignmentRightItem1, ToggleParagraphAlignmentJustifyItem1, ToggleShowWhitespaceItem1, SetSingleParagraphSpacingItem1, SetSesquialteralParagraphSpacingItem1, SetDoubleParagraphSpacingItem1, ShowLineSpacingFormItem1, AddSpacingBeforeParagraphItem1, RemoveSpacingBeforeParagraphItem1, AddSpacingAfterParagraphItem1, RemoveSpacingAfterParagraphItem1, ChangeParagraphBackColorItem1, FindItem1, ReplaceItem1, InsertPageBreakItem21, InsertPictureItem1, InsertFloatingPictureItem1, InsertBookmarkItem1, InsertHyperlinkItem1, EditPageHeaderItem1, EditPageFooterItem1, InsertPageNumberItem1, InsertPageCountItem1, InsertTextBoxItem1, ChangeFontNameItem1, ChangeFontSizeItem1, ToggleFontDoubleUnderlineItem1, ToggleFontDoubleStrikeoutItem1, ToggleFontSuperscriptItem1, ToggleFontSubscriptItem1, ChangeFontHighlightColorItem1, ClearFormattingItem1, ShowFontFormItem1, ShowEditStyleFormItem1, BarButtonItem1, BarSubItem1, BarButtonItem2, bbiOptimieren, bbiFragen, bbiChat });
			BarManager1.MaxItemId = 84;
			BarManager1.RepositoryItems.AddRange(new RepositoryItem[] { RepositoryItemFontEdit1, RepositoryItemRichEditFontSizeEdit1, RepositoryItemRichEditStyleEdit1, RepositoryItemFontEdit2, RepositoryItemRichEditFontSizeEdit2, RepositoryItemRichEditStyleEdit2 });
			// 
			// ClipboardBar1
			// 
			ClipboardBar1.Control = rec1;
			ClipboardBar1.DockCol = 1;
			ClipboardBar1.DockRow = 0;
			ClipboardBar1.DockStyle = BarDockStyle.Top;
			ClipboardBar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, PasteItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "V", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, CutItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "X", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, CopyItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "C", ""),
				new LinkPersistInfo(PasteSpecialItem1) });
			// 
			// PasteItem1
			// 
			PasteItem1.Id = 0;
			PasteItem1.Name = "PasteItem1";
			// 
			// CutItem1
			// 
			CutItem1.Id = 1;
			CutItem1.Name = "CutItem1";
			// 
			// CopyItem1
			// 
			CopyItem1.Id = 2;
			CopyItem1.Name = "CopyItem1";
			// 
			// PasteSpecialItem1
			// 
			PasteSpecialItem1.Id = 3;
			PasteSpecialItem1.Name = "PasteSpecialItem1";
			// 
			// FontBar1
			// 
			FontBar1.Control = rec1;
			FontBar1.DockCol = 2;
			FontBar1.DockRow = 0;
			FontBar1.DockStyle = BarDockStyle.Top;
			FontBar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(ChangeFontSizeItem1),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, FontSizeIncreaseItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "FG", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, FontSizeDecreaseItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "FK", ""),
				new LinkPersistInfo(ToggleFontBoldItem1),
				new LinkPersistInfo(ToggleFontItalicItem1),
				new LinkPersistInfo(ToggleFontUnderlineItem1),
				new LinkPersistInfo(ToggleFontStrikeoutItem1),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ChangeFontColorItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "FC", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ChangeFontNameItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "FF", ""),
				new LinkPersistInfo(ToggleFontDoubleUnderlineItem1),
				new LinkPersistInfo(ToggleFontDoubleStrikeoutItem1),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ChangeFontHighlightColorItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "I", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ClearFormattingItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "E", ""),
				new LinkPersistInfo(ShowFontFormItem1) });
			// 
			// ChangeFontSizeItem1
			// 
			ChangeFontSizeItem1.Edit = RepositoryItemRichEditFontSizeEdit2;
			ChangeFontSizeItem1.Id = 63;
			ChangeFontSizeItem1.Name = "ChangeFontSizeItem1";
			// 
			// RepositoryItemRichEditFontSizeEdit2
			// 
			RepositoryItemRichEditFontSizeEdit2.AutoHeight = false;
			RepositoryItemRichEditFontSizeEdit2.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			RepositoryItemRichEditFontSizeEdit2.Control = rec1;
			RepositoryItemRichEditFontSizeEdit2.Name = "RepositoryItemRichEditFontSizeEdit2";
			// 
			// FontSizeIncreaseItem1
			// 
			FontSizeIncreaseItem1.Id = 6;
			FontSizeIncreaseItem1.Name = "FontSizeIncreaseItem1";
			// 
			// FontSizeDecreaseItem1
			// 
			FontSizeDecreaseItem1.Id = 7;
			FontSizeDecreaseItem1.Name = "FontSizeDecreaseItem1";
			// 
			// ToggleFontBoldItem1
			// 
			ToggleFontBoldItem1.Id = 8;
			ToggleFontBoldItem1.Name = "ToggleFontBoldItem1";
			// 
			// ToggleFontItalicItem1
			// 
			ToggleFontItalicItem1.Id = 9;
			ToggleFontItalicItem1.Name = "ToggleFontItalicItem1";
			// 
			// ToggleFontUnderlineItem1
			// 
			ToggleFontUnderlineItem1.Id = 10;
			ToggleFontUnderlineItem1.Name = "ToggleFontUnderlineItem1";
			// 
			// ToggleFontStrikeoutItem1
			// 
			ToggleFontStrikeoutItem1.Id = 12;
			ToggleFontStrikeoutItem1.Name = "ToggleFontStrikeoutItem1";
			// 
			// ChangeFontColorItem1
			// 
			ChangeFontColorItem1.Id = 16;
			ChangeFontColorItem1.Name = "ChangeFontColorItem1";
			// 
			// ChangeFontNameItem1
			// 
			ChangeFontNameItem1.Edit = RepositoryItemFontEdit2;
			ChangeFontNameItem1.Id = 62;
			ChangeFontNameItem1.Name = "ChangeFontNameItem1";
			// 
			// RepositoryItemFontEdit2
			// 
			RepositoryItemFontEdit2.AutoHeight = false;
			RepositoryItemFontEdit2.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			RepositoryItemFontEdit2.Name = "RepositoryItemFontEdit2";
			// 
			// ToggleFontDoubleUnderlineItem1
			// 
			ToggleFontDoubleUnderlineItem1.Id = 64;
			ToggleFontDoubleUnderlineItem1.Name = "ToggleFontDoubleUnderlineItem1";
			// 
			// ToggleFontDoubleStrikeoutItem1
			// 
			ToggleFontDoubleStrikeoutItem1.Id = 65;
			ToggleFontDoubleStrikeoutItem1.Name = "ToggleFontDoubleStrikeoutItem1";
			// 
			// ChangeFontHighlightColorItem1
			// 
			ChangeFontHighlightColorItem1.Id = 68;
			ChangeFontHighlightColorItem1.Name = "ChangeFontHighlightColorItem1";
			// 
			// ClearFormattingItem1
			// 
			ClearFormattingItem1.Id = 70;
			ClearFormattingItem1.Name = "ClearFormattingItem1";
			// 
			// ShowFontFormItem1
			// 
			ShowFontFormItem1.Id = 71;
			ShowFontFormItem1.Name = "ShowFontFormItem1";
			// 
			// ParagraphBar1
			// 
			ParagraphBar1.Control = rec1;
			ParagraphBar1.DockCol = 4;
			ParagraphBar1.DockRow = 0;
			ParagraphBar1.DockStyle = BarDockStyle.Top;
			ParagraphBar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleBulletedListItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "U", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleNumberingListItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "N", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleMultiLevelListItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "M", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, DecreaseIndentItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "AO", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, IncreaseIndentItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "AI", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleParagraphAlignmentLeftItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "AL", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleParagraphAlignmentCenterItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "AC", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleParagraphAlignmentRightItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "AR", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ToggleParagraphAlignmentJustifyItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "AJ", ""),
				new LinkPersistInfo(ToggleShowWhitespaceItem1),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ChangeParagraphBackColorItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "H", "") });
			// 
			// ToggleBulletedListItem1
			// 
			ToggleBulletedListItem1.Id = 25;
			ToggleBulletedListItem1.Name = "ToggleBulletedListItem1";
			// 
			// ToggleNumberingListItem1
			// 
			ToggleNumberingListItem1.Id = 26;
			ToggleNumberingListItem1.Name = "ToggleNumberingListItem1";
			// 
			// ToggleMultiLevelListItem1
			// 
			ToggleMultiLevelListItem1.Id = 27;
			ToggleMultiLevelListItem1.Name = "ToggleMultiLevelListItem1";
			// 
			// DecreaseIndentItem1
			// 
			DecreaseIndentItem1.Id = 28;
			DecreaseIndentItem1.Name = "DecreaseIndentItem1";
			// 
			// IncreaseIndentItem1
			// 
			IncreaseIndentItem1.Id = 29;
			IncreaseIndentItem1.Name = "IncreaseIndentItem1";
			// 
			// ToggleParagraphAlignmentLeftItem1
			// 
			ToggleParagraphAlignmentLeftItem1.Id = 30;
			ToggleParagraphAlignmentLeftItem1.Name = "ToggleParagraphAlignmentLeftItem1";
			// 
			// ToggleParagraphAlignmentCenterItem1
			// 
			ToggleParagraphAlignmentCenterItem1.Id = 31;
			ToggleParagraphAlignmentCenterItem1.Name = "ToggleParagraphAlignmentCenterItem1";
			// 
			// ToggleParagraphAlignmentRightItem1
			// 
			ToggleParagraphAlignmentRightItem1.Id = 32;
			ToggleParagraphAlignmentRightItem1.Name = "ToggleParagraphAlignmentRightItem1";
			// 
			// ToggleParagraphAlignmentJustifyItem1
			// 
			ToggleParagraphAlignmentJustifyItem1.Id = 33;
			ToggleParagraphAlignmentJustifyItem1.Name = "ToggleParagraphAlignmentJustifyItem1";
			// 
			// ToggleShowWhitespaceItem1
			// 
			ToggleShowWhitespaceItem1.Id = 34;
			ToggleShowWhitespaceItem1.Name = "ToggleShowWhitespaceItem1";
			// 
			// ChangeParagraphBackColorItem1
			// 
			ChangeParagraphBackColorItem1.Id = 44;
			ChangeParagraphBackColorItem1.Name = "ChangeParagraphBackColorItem1";
			// 
			// EditingBar1
			// 
			EditingBar1.Control = rec1;
			EditingBar1.DockCol = 5;
			EditingBar1.DockRow = 0;
			EditingBar1.DockStyle = BarDockStyle.Top;
			EditingBar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, FindItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "FD", ""),
				new LinkPersistInfo(BarLinkUserDefines.KeyTip, ReplaceItem1, "", false, true, true, 0, null, BarItemPaintStyle.Standard, "R", "") });
			EditingBar1.Offset = 1683;
			// 
			// FindItem1
			// 
			FindItem1.Id = 48;
			FindItem1.Name = "FindItem1";
			// 
			// ReplaceItem1
			// 
			ReplaceItem1.Id = 49;
			ReplaceItem1.Name = "ReplaceItem1";
			// 
			// StylesBar1
			// 
			StylesBar1.Control = rec1;
			StylesBar1.DockCol = 3;
			StylesBar1.DockRow = 0;
			StylesBar1.DockStyle = BarDockStyle.Top;
			StylesBar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] { new LinkPersistInfo(ShowEditStyleFormItem1) });
			// 
			// ShowEditStyleFormItem1
			// 
			ShowEditStyleFormItem1.Id = 75;
			ShowEditStyleFormItem1.Name = "ShowEditStyleFormItem1";
			// 
			// barSYRINEX
			// 
			barSYRINEX.BarName = "SYRINEX";
			barSYRINEX.DockCol = 0;
			barSYRINEX.DockRow = 0;
			barSYRINEX.DockStyle = BarDockStyle.Top;
			barSYRINEX.LinksPersistInfo.AddRange(new LinkPersistInfo[] { new LinkPersistInfo(BarButtonItem2) });
			barSYRINEX.Offset = 6;
			barSYRINEX.Text = "SYRINEX";
			// 
			// BarButtonItem2
			// 
			BarButtonItem2.ActAsDropDown = true;
			BarButtonItem2.ButtonStyle = BarButtonStyle.DropDown;
			BarButtonItem2.Caption = "ChatGPT";
			BarButtonItem2.DropDownControl = pmChatGPT;
			BarButtonItem2.Id = 80;
			BarButtonItem2.ImageOptions.SvgImage = (SvgImage)resources.GetObject("BarButtonItem2.ImageOptions.SvgImage");
			BarButtonItem2.Name = "BarButtonItem2";
			BarButtonItem2.PaintStyle = BarItemPaintStyle.CaptionGlyph;
			// 
			// pmChatGPT
			// 
			pmChatGPT.LinksPersistInfo.AddRange(new LinkPersistInfo[] { new LinkPersistInfo(bbiOptimieren), new LinkPersistInfo(bbiChat) });
			pmChatGPT.Manager = BarManager1;
			pmChatGPT.Name = "pmChatGPT";
			// 
			// bbiOptimieren
			// 
			bbiOptimieren.Caption = "Optimieren";
			bbiOptimieren.Id = 81;
			bbiOptimieren.ImageOptions.SvgImage = (SvgImage)resources.GetObject("bbiOptimieren.ImageOptions.SvgImage");
			bbiOptimieren.Name = "bbiOptimieren";
			bbiOptimieren.ItemClick += new ItemClickEventHandler(bbiOptimieren_ItemClick);
			// 
			// bbiFragen
			// 
			bbiFragen.Caption = "Fragen";
			bbiFragen.Id = 82;
			bbiFragen.ImageOptions.SvgImage = (SvgImage)resources.GetObject("bbiFragen.ImageOptions.SvgImage");
			bbiFragen.Name = "bbiFragen";
			// 
			// bbiChat
			// 
			bbiChat.Caption = "Chat";
			bbiChat.Id = 83;
			bbiChat.ImageOptions.SvgImage = (SvgImage)resources.GetObject("bbiChat.ImageOptions.SvgImage");
			bbiChat.Name = "bbiChat";
			bbiChat.ItemClick += new ItemClickEventHandler(bbiChat_ItemClick);
			// 
			// barDockControlTop
			// 
			barDockControlTop.CausesValidation = false;
			barDockControlTop.Dock = DockStyle.Top;
			barDockControlTop.Location = new Point(0, 0);
			barDockControlTop.Manager = BarManager1;
			barDockControlTop.Size = new Size(1771, 33);
			// 
			// barDockControlBottom
			// 
			barDockControlBottom.CausesValidation = false;
			barDockControlBottom.Dock = DockStyle.Bottom;
			barDockControlBottom.Location = new Point(0, 631);
			barDockControlBottom.Manager = BarManager1;
			barDockControlBottom.Size = new Size(1771, 0);
			// 
			// barDockControlLeft
			// 
			barDockControlLeft.CausesValidation = false;
			barDockControlLeft.Dock = DockStyle.Left;
			barDockControlLeft.Location = new Point(0, 33);
			barDockControlLeft.Manager = BarManager1;
			barDockControlLeft.Size = new Size(0, 598);
			// 
			// barDockControlRight
			// 
			barDockControlRight.CausesValidation = false;
			barDockControlRight.Dock = DockStyle.Right;
			barDockControlRight.Location = new Point(1771, 33);
			barDockControlRight.Manager = BarManager1;
			barDockControlRight.Size = new Size(0, 598);
			// 
			// MakeTextUpperCaseItem1
			// 
			MakeTextUpperCaseItem1.Id = 19;
			MakeTextUpperCaseItem1.Name = "MakeTextUpperCaseItem1";
			// 
			// MakeTextLowerCaseItem1
			// 
			MakeTextLowerCaseItem1.Id = 20;
			MakeTextLowerCaseItem1.Name = "MakeTextLowerCaseItem1";
			// 
			// CapitalizeEachWordCaseItem1
			// 
			CapitalizeEachWordCaseItem1.Id = 21;
			CapitalizeEachWordCaseItem1.Name = "CapitalizeEachWordCaseItem1";
			// 
			// ToggleTextCaseItem1
			// 
			ToggleTextCaseItem1.Id = 22;
			ToggleTextCaseItem1.Name = "ToggleTextCaseItem1";
			// 
			// SetSingleParagraphSpacingItem1
			// 
			SetSingleParagraphSpacingItem1.Id = 36;
			SetSingleParagraphSpacingItem1.Name = "SetSingleParagraphSpacingItem1";
			// 
			// SetSesquialteralParagraphSpacingItem1
			// 
			SetSesquialteralParagraphSpacingItem1.Id = 37;
			SetSesquialteralParagraphSpacingItem1.Name = "SetSesquialteralParagraphSpacingItem1";
			// 
			// SetDoubleParagraphSpacingItem1
			// 
			SetDoubleParagraphSpacingItem1.Id = 38;
			SetDoubleParagraphSpacingItem1.Name = "SetDoubleParagraphSpacingItem1";
			// 
			// ShowLineSpacingFormItem1
			// 
			ShowLineSpacingFormItem1.Id = 39;
			ShowLineSpacingFormItem1.Name = "ShowLineSpacingFormItem1";
			// 
			// AddSpacingBeforeParagraphItem1
			// 
			AddSpacingBeforeParagraphItem1.Id = 40;
			AddSpacingBeforeParagraphItem1.Name = "AddSpacingBeforeParagraphItem1";
			// 
			// RemoveSpacingBeforeParagraphItem1
			// 
			RemoveSpacingBeforeParagraphItem1.Id = 41;
			RemoveSpacingBeforeParagraphItem1.Name = "RemoveSpacingBeforeParagraphItem1";
			// 
			// AddSpacingAfterParagraphItem1
			// 
			AddSpacingAfterParagraphItem1.Id = 42;
			AddSpacingAfterParagraphItem1.Name = "AddSpacingAfterParagraphItem1";
			// 
			// RemoveSpacingAfterParagraphItem1
			// 
			RemoveSpacingAfterParagraphItem1.Id = 43;
			RemoveSpacingAfterParagraphItem1.Name = "RemoveSpacingAfterParagraphItem1";
			// 
			// InsertPageBreakItem21
			// 
			InsertPageBreakItem21.Id = 52;
			InsertPageBreakItem21.Name = "InsertPageBreakItem21";
			// 
			// InsertPictureItem1
			// 
			InsertPictureItem1.Id = 53;
			InsertPictureItem1.Name = "InsertPictureItem1";
			// 
			// InsertFloatingPictureItem1
			// 
			InsertFloatingPictureItem1.Id = 54;
			InsertFloatingPictureItem1.Name = "InsertFloatingPictureItem1";
			// 
			// InsertBookmarkItem1
			// 
			InsertBookmarkItem1.Id = 55;
			InsertBookmarkItem1.Name = "InsertBookmarkItem1";
			// 
			// InsertHyperlinkItem1
			// 
			InsertHyperlinkItem1.Id = 56;
			InsertHyperlinkItem1.Name = "InsertHyperlinkItem1";
			// 
			// EditPageHeaderItem1
			// 
			EditPageHeaderItem1.Id = 57;
			EditPageHeaderItem1.Name = "EditPageHeaderItem1";
			// 
			// EditPageFooterItem1
			// 
			EditPageFooterItem1.Id = 58;
			EditPageFooterItem1.Name = "EditPageFooterItem1";
			// 
			// InsertPageNumberItem1
			// 
			InsertPageNumberItem1.Id = 59;
			InsertPageNumberItem1.Name = "InsertPageNumberItem1";
			// 
			// InsertPageCountItem1
			// 
			InsertPageCountItem1.Id = 60;
			InsertPageCountItem1.Name = "InsertPageCountItem1";
			// 
			// InsertTextBoxItem1
			// 
			InsertTextBoxItem1.Id = 61;
			InsertTextBoxItem1.Name = "InsertTextBoxItem1";
			// 
			// ToggleFontSuperscriptItem1
			// 
			ToggleFontSuperscriptItem1.Id = 66;
			ToggleFontSuperscriptItem1.Name = "ToggleFontSuperscriptItem1";
			// 
			// ToggleFontSubscriptItem1
			// 
			ToggleFontSubscriptItem1.Id = 67;
			ToggleFontSubscriptItem1.Name = "ToggleFontSubscriptItem1";
			// 
			// BarButtonItem1
			// 
			BarButtonItem1.Caption = "BarButtonItem1";
			BarButtonItem1.Id = 76;
			BarButtonItem1.Name = "BarButtonItem1";
			// 
			// BarSubItem1
			// 
			BarSubItem1.Caption = "BarSubItem1";
			BarSubItem1.Id = 78;
			BarSubItem1.Name = "BarSubItem1";
			// 
			// RepositoryItemFontEdit1
			// 
			RepositoryItemFontEdit1.AutoHeight = false;
			RepositoryItemFontEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			RepositoryItemFontEdit1.Name = "RepositoryItemFontEdit1";
			// 
			// RepositoryItemRichEditFontSizeEdit1
			// 
			RepositoryItemRichEditFontSizeEdit1.AutoHeight = false;
			RepositoryItemRichEditFontSizeEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			RepositoryItemRichEditFontSizeEdit1.Control = rec1;
			RepositoryItemRichEditFontSizeEdit1.Name = "RepositoryItemRichEditFontSizeEdit1";
			// 
			// RepositoryItemRichEditStyleEdit1
			// 
			RepositoryItemRichEditStyleEdit1.AutoHeight = false;
			RepositoryItemRichEditStyleEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			RepositoryItemRichEditStyleEdit1.Control = rec1;
			RepositoryItemRichEditStyleEdit1.Name = "RepositoryItemRichEditStyleEdit1";
			// 
			// RepositoryItemRichEditStyleEdit2
			// 
			RepositoryItemRichEditStyleEdit2.AutoHeight = false;
			RepositoryItemRichEditStyleEdit2.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			RepositoryItemRichEditStyleEdit2.Control = rec1;
			RepositoryItemRichEditStyleEdit2.Name = "RepositoryItemRichEditStyleEdit2";
			// 
			// SpellChecker1
			// 
			SpellChecker1.Culture = new System.Globalization.CultureInfo("de-DE");
			SpellChecker1.LoadOnDemand = true;
			SpellChecker1.OptionsSpelling.CheckFromCursorPos = DefaultBoolean.False;
			SpellChecker1.ParentContainer = null;
			SpellChecker1.SpellCheckMode = SpellCheckMode.AsYouType;
			// 
			// RichEditBarController1
			// 
			RichEditBarController1.BarItems.Add(PasteItem1);
			RichEditBarController1.BarItems.Add(CutItem1);
			RichEditBarController1.BarItems.Add(CopyItem1);
			RichEditBarController1.BarItems.Add(PasteSpecialItem1);
			RichEditBarController1.BarItems.Add(FontSizeIncreaseItem1);
			RichEditBarController1.BarItems.Add(FontSizeDecreaseItem1);
			RichEditBarController1.BarItems.Add(ToggleFontBoldItem1);
			RichEditBarController1.BarItems.Add(ToggleFontItalicItem1);
			RichEditBarController1.BarItems.Add(ToggleFontUnderlineItem1);
			RichEditBarController1.BarItems.Add(ToggleFontStrikeoutItem1);
			RichEditBarController1.BarItems.Add(ChangeFontColorItem1);
			RichEditBarController1.BarItems.Add(MakeTextUpperCaseItem1);
			RichEditBarController1.BarItems.Add(MakeTextLowerCaseItem1);
			RichEditBarController1.BarItems.Add(CapitalizeEachWordCaseItem1);
			RichEditBarController1.BarItems.Add(ToggleTextCaseItem1);
			RichEditBarController1.BarItems.Add(ToggleBulletedListItem1);
			RichEditBarController1.BarItems.Add(ToggleNumberingListItem1);
			RichEditBarController1.BarItems.Add(ToggleMultiLevelListItem1);
			RichEditBarController1.BarItems.Add(DecreaseIndentItem1);
			RichEditBarController1.BarItems.Add(IncreaseIndentItem1);
			RichEditBarController1.BarItems.Add(ToggleParagraphAlignmentLeftItem1);
			RichEditBarController1.BarItems.Add(ToggleParagraphAlignmentCenterItem1);
			RichEditBarController1.BarItems.Add(ToggleParagraphAlignmentRightItem1);
			RichEditBarController1.BarItems.Add(ToggleParagraphAlignmentJustifyItem1);
			RichEditBarController1.BarItems.Add(ToggleShowWhitespaceItem1);
			RichEditBarController1.BarItems.Add(SetSingleParagraphSpacingItem1);
			RichEditBarController1.BarItems.Add(SetSesquialteralParagraphSpacingItem1);
			RichEditBarController1.BarItems.Add(SetDoubleParagraphSpacingItem1);
			RichEditBarController1.BarItems.Add(ShowLineSpacingFormItem1);
			RichEditBarController1.BarItems.Add(AddSpacingBeforeParagraphItem1);
			RichEditBarController1.BarItems.Add(RemoveSpacingBeforeParagraphItem1);
			RichEditBarController1.BarItems.Add(AddSpacingAfterParagraphItem1);
			RichEditBarController1.BarItems.Add(RemoveSpacingAfterParagraphItem1);
			RichEditBarController1.BarItems.Add(ChangeParagraphBackColorItem1);
			RichEditBarController1.BarItems.Add(FindItem1);
			RichEditBarController1.BarItems.Add(ReplaceItem1);
			RichEditBarController1.BarItems.Add(InsertPageBreakItem21);
			RichEditBarController1.BarItems.Add(InsertPictureItem1);
			RichEditBarController1.BarItems.Add(InsertFloatingPictureItem1);
			RichEditBarController1.BarItems.Add(InsertBookmarkItem1);
			RichEditBarController1.BarItems.Add(InsertHyperlinkItem1);
			RichEditBarController1.BarItems.Add(EditPageHeaderItem1);
			RichEditBarController1.BarItems.Add(EditPageFooterItem1);
			RichEditBarController1.BarItems.Add(InsertPageNumberItem1);
			RichEditBarController1.BarItems.Add(InsertPageCountItem1);
			RichEditBarController1.BarItems.Add(InsertTextBoxItem1);
			RichEditBarController1.BarItems.Add(ChangeFontNameItem1);
			RichEditBarController1.BarItems.Add(ChangeFontSizeItem1);
			RichEditBarController1.BarItems.Add(ToggleFontDoubleUnderlineItem1);
			RichEditBarController1.BarItems.Add(ToggleFontDoubleStrikeoutItem1);
			RichEditBarController1.BarItems.Add(ToggleFontSuperscriptItem1);
			RichEditBarController1.BarItems.Add(ToggleFontSubscriptItem1);
			RichEditBarController1.BarItems.Add(ChangeFontHighlightColorItem1);
			RichEditBarController1.BarItems.Add(MakeTextUpperCaseItem2);
			RichEditBarController1.BarItems.Add(MakeTextLowerCaseItem2);
			RichEditBarController1.BarItems.Add(CapitalizeEachWordCaseItem2);
			RichEditBarController1.BarItems.Add(ToggleTextCaseItem2);
			RichEditBarController1.BarItems.Add(ClearFormattingItem1);
			RichEditBarController1.BarItems.Add(ShowFontFormItem1);
			RichEditBarController1.BarItems.Add(ShowEditStyleFormItem1);
			RichEditBarController1.Control = rec1;
			// 
			// MakeTextUpperCaseItem2
			// 
			MakeTextUpperCaseItem2.Name = "MakeTextUpperCaseItem2";
			// 
			// MakeTextLowerCaseItem2
			// 
			MakeTextLowerCaseItem2.Name = "MakeTextLowerCaseItem2";
			// 
			// CapitalizeEachWordCaseItem2
			// 
			CapitalizeEachWordCaseItem2.Name = "CapitalizeEachWordCaseItem2";
			// 
			// ToggleTextCaseItem2
			// 
			ToggleTextCaseItem2.Name = "ToggleTextCaseItem2";
			// 
			// XtraTabbedMdiManager1
			// 
			XtraTabbedMdiManager1.MdiParent = null;
			// 
			// uc_TexteEingabe
			// 
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(rec1);
			Controls.Add(barDockControlLeft);
			Controls.Add(barDockControlRight);
			Controls.Add(barDockControlBottom);
			Controls.Add(barDockControlTop);
			Name = "uc_TexteEingabe";
			Size = new Size(1771, 631);
			((ISupportInitialize)BarManager1).EndInit();
			((ISupportInitialize)RepositoryItemRichEditFontSizeEdit2).EndInit();
			((ISupportInitialize)RepositoryItemFontEdit2).EndInit();
			((ISupportInitialize)pmChatGPT).EndInit();
			((ISupportInitialize)RepositoryItemFontEdit1).EndInit();
			((ISupportInitialize)RepositoryItemRichEditFontSizeEdit1).EndInit();
			((ISupportInitialize)RepositoryItemRichEditStyleEdit1).EndInit();
			((ISupportInitialize)RepositoryItemRichEditStyleEdit2).EndInit();
			((ISupportInitialize)RichEditBarController1).EndInit();
			((ISupportInitialize)XtraTabbedMdiManager1).EndInit();
			Load += new EventHandler(ticket_text_Load);
			ResumeLayout(false);
			PerformLayout();
		}

		internal DevExpress.XtraRichEdit.RichEditControl rec1;
		internal DevExpress.XtraBars.BarManager BarManager1;
		internal DevExpress.XtraBars.BarDockControl barDockControlTop;
		internal DevExpress.XtraBars.BarDockControl barDockControlBottom;
		internal DevExpress.XtraBars.BarDockControl barDockControlLeft;
		internal DevExpress.XtraBars.BarDockControl barDockControlRight;
		internal DevExpress.XtraRichEdit.UI.ClipboardBar ClipboardBar1;
		internal DevExpress.XtraRichEdit.UI.PasteItem PasteItem1;
		internal DevExpress.XtraRichEdit.UI.CutItem CutItem1;
		internal DevExpress.XtraRichEdit.UI.CopyItem CopyItem1;
		internal DevExpress.XtraRichEdit.UI.PasteSpecialItem PasteSpecialItem1;
		internal DevExpress.XtraRichEdit.UI.FontBar FontBar1;
		internal DevExpress.XtraRichEdit.UI.FontSizeIncreaseItem FontSizeIncreaseItem1;
		internal DevExpress.XtraRichEdit.UI.FontSizeDecreaseItem FontSizeDecreaseItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontBoldItem ToggleFontBoldItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontItalicItem ToggleFontItalicItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontUnderlineItem ToggleFontUnderlineItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontStrikeoutItem ToggleFontStrikeoutItem1;
		internal DevExpress.XtraRichEdit.UI.ChangeFontColorItem ChangeFontColorItem1;
		internal DevExpress.XtraRichEdit.UI.ParagraphBar ParagraphBar1;
		internal DevExpress.XtraRichEdit.UI.ToggleBulletedListItem ToggleBulletedListItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleNumberingListItem ToggleNumberingListItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleMultiLevelListItem ToggleMultiLevelListItem1;
		internal DevExpress.XtraRichEdit.UI.DecreaseIndentItem DecreaseIndentItem1;
		internal DevExpress.XtraRichEdit.UI.IncreaseIndentItem IncreaseIndentItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentLeftItem ToggleParagraphAlignmentLeftItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentCenterItem ToggleParagraphAlignmentCenterItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentRightItem ToggleParagraphAlignmentRightItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleParagraphAlignmentJustifyItem ToggleParagraphAlignmentJustifyItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleShowWhitespaceItem ToggleShowWhitespaceItem1;
		internal DevExpress.XtraRichEdit.UI.SetSingleParagraphSpacingItem SetSingleParagraphSpacingItem1;
		internal DevExpress.XtraRichEdit.UI.SetSesquialteralParagraphSpacingItem SetSesquialteralParagraphSpacingItem1;
		internal DevExpress.XtraRichEdit.UI.SetDoubleParagraphSpacingItem SetDoubleParagraphSpacingItem1;
		internal DevExpress.XtraRichEdit.UI.ShowLineSpacingFormItem ShowLineSpacingFormItem1;
		internal DevExpress.XtraRichEdit.UI.AddSpacingBeforeParagraphItem AddSpacingBeforeParagraphItem1;
		internal DevExpress.XtraRichEdit.UI.RemoveSpacingBeforeParagraphItem RemoveSpacingBeforeParagraphItem1;
		internal DevExpress.XtraRichEdit.UI.AddSpacingAfterParagraphItem AddSpacingAfterParagraphItem1;
		internal DevExpress.XtraRichEdit.UI.RemoveSpacingAfterParagraphItem RemoveSpacingAfterParagraphItem1;
		internal DevExpress.XtraRichEdit.UI.ChangeParagraphBackColorItem ChangeParagraphBackColorItem1;
		internal DevExpress.XtraRichEdit.UI.EditingBar EditingBar1;
		internal DevExpress.XtraRichEdit.UI.FindItem FindItem1;
		internal DevExpress.XtraRichEdit.UI.ReplaceItem ReplaceItem1;
		internal DevExpress.XtraRichEdit.UI.MakeTextUpperCaseItem MakeTextUpperCaseItem1;
		internal DevExpress.XtraRichEdit.UI.MakeTextLowerCaseItem MakeTextLowerCaseItem1;
		internal DevExpress.XtraRichEdit.UI.CapitalizeEachWordCaseItem CapitalizeEachWordCaseItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleTextCaseItem ToggleTextCaseItem1;
		internal DevExpress.XtraRichEdit.UI.InsertPageBreakItem2 InsertPageBreakItem21;
		internal DevExpress.XtraRichEdit.UI.InsertPictureItem InsertPictureItem1;
		internal DevExpress.XtraRichEdit.UI.InsertFloatingPictureItem InsertFloatingPictureItem1;
		internal DevExpress.XtraRichEdit.UI.InsertBookmarkItem InsertBookmarkItem1;
		internal DevExpress.XtraRichEdit.UI.InsertHyperlinkItem InsertHyperlinkItem1;
		internal DevExpress.XtraRichEdit.UI.EditPageHeaderItem EditPageHeaderItem1;
		internal DevExpress.XtraRichEdit.UI.EditPageFooterItem EditPageFooterItem1;
		internal DevExpress.XtraRichEdit.UI.InsertPageNumberItem InsertPageNumberItem1;
		internal DevExpress.XtraRichEdit.UI.InsertPageCountItem InsertPageCountItem1;
		internal DevExpress.XtraRichEdit.UI.InsertTextBoxItem InsertTextBoxItem1;
		internal DevExpress.XtraEditors.Repository.RepositoryItemFontEdit RepositoryItemFontEdit1;
		internal DevExpress.XtraRichEdit.Design.RepositoryItemRichEditFontSizeEdit RepositoryItemRichEditFontSizeEdit1;
		internal DevExpress.XtraRichEdit.Design.RepositoryItemRichEditStyleEdit RepositoryItemRichEditStyleEdit1;
		internal DevExpress.XtraRichEdit.UI.RichEditBarController RichEditBarController1;
		internal DevExpress.XtraSpellChecker.SpellChecker SpellChecker1;
		internal DevExpress.XtraRichEdit.UI.ChangeFontNameItem ChangeFontNameItem1;
		internal DevExpress.XtraEditors.Repository.RepositoryItemFontEdit RepositoryItemFontEdit2;
		internal DevExpress.XtraRichEdit.UI.ChangeFontSizeItem ChangeFontSizeItem1;
		internal DevExpress.XtraRichEdit.Design.RepositoryItemRichEditFontSizeEdit RepositoryItemRichEditFontSizeEdit2;
		internal DevExpress.XtraRichEdit.UI.ToggleFontDoubleUnderlineItem ToggleFontDoubleUnderlineItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontDoubleStrikeoutItem ToggleFontDoubleStrikeoutItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontSuperscriptItem ToggleFontSuperscriptItem1;
		internal DevExpress.XtraRichEdit.UI.ToggleFontSubscriptItem ToggleFontSubscriptItem1;
		internal DevExpress.XtraRichEdit.UI.ChangeFontHighlightColorItem ChangeFontHighlightColorItem1;
		internal DevExpress.XtraRichEdit.UI.ClearFormattingItem ClearFormattingItem1;
		internal DevExpress.XtraRichEdit.UI.ShowFontFormItem ShowFontFormItem1;
		internal DevExpress.XtraRichEdit.UI.StylesBar StylesBar1;
		internal DevExpress.XtraRichEdit.Design.RepositoryItemRichEditStyleEdit RepositoryItemRichEditStyleEdit2;
		internal DevExpress.XtraRichEdit.UI.ShowEditStyleFormItem ShowEditStyleFormItem1;
		internal DevExpress.XtraRichEdit.UI.MakeTextUpperCaseItem MakeTextUpperCaseItem2;
		internal DevExpress.XtraRichEdit.UI.MakeTextLowerCaseItem MakeTextLowerCaseItem2;
		internal DevExpress.XtraRichEdit.UI.CapitalizeEachWordCaseItem CapitalizeEachWordCaseItem2;
		internal DevExpress.XtraRichEdit.UI.ToggleTextCaseItem ToggleTextCaseItem2;
		internal DevExpress.XtraTabbedMdi.XtraTabbedMdiManager XtraTabbedMdiManager1;
		internal DevExpress.XtraBars.Bar barSYRINEX;
		internal DevExpress.XtraBars.BarButtonItem bbiGPToptimieren;
		internal DevExpress.XtraBars.BarButtonItem BarButtonItem1;
		internal DevExpress.XtraBars.BarButtonItem bbiGPTchat;
		internal DevExpress.XtraBars.BarSubItem BarSubItem1;
		internal DevExpress.XtraBars.BarButtonItem BarButtonItem2;
		internal DevExpress.XtraBars.PopupMenu pmChatGPT;
		internal DevExpress.XtraBars.BarButtonItem bbiOptimieren;
		internal DevExpress.XtraBars.BarButtonItem bbiFragen;
		internal DevExpress.XtraBars.BarButtonItem bbiChat;
	}
}
