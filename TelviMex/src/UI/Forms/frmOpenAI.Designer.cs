using TelviMex.Basic.DTO;
using TelviMex.Basic.DTO.OpenAPIMessage;

namespace TelviMex.UI.Forms
{
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class frmOpenAI : DevExpress.XtraEditors.XtraForm
	{
		// Das Formular überschreibt den Löschvorgang, um die Komponentenliste zu bereinigen.
		[global::System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components is not null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Wird vom Windows Form-Designer benötigt.
		private System.ComponentModel.IContainer components;

		// Hinweis: Die folgende Prozedur ist für den Windows Form-Designer erforderlich.
		// Das Bearbeiten ist mit dem Windows Form-Designer möglich.  
		// Das Bearbeiten mit dem Code-Editor ist nicht möglich.

		[global::System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			var resources = new global::System.ComponentModel.ComponentResourceManager(typeof(frmOpenAI));
			this.GridControl1 = new DevExpress.XtraGrid.GridControl();
			this.OpenAIMessagesBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.ItemsView1 = new DevExpress.XtraGrid.Views.Items.ItemsView();
			this.ItemsView1.QueryItemTemplate += new DevExpress.XtraGrid.Views.Items.QueryItemTemplateEventHandler(this.ItemsView1_QueryItemTemplate);
			this.ItemsView1.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.ItemsView1_KeyDown);
			this.ItemsView1.ElementMouseClick += new DevExpress.XtraGrid.Views.Items.ItemsViewHtmlElementMouseEventHandler(this.ItemsView1_ElementMouseClick);
			this.colUserName = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colAvatar = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colMessage = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colStatusText = new DevExpress.XtraGrid.Columns.GridColumn();
			this.SvgImageCollection1 = new DevExpress.Utils.SvgImageCollection(this.components);
			this.incoming = new DevExpress.Utils.Html.HtmlTemplate();
			this.outgoing = new DevExpress.Utils.Html.HtmlTemplate();
			this.RepositoryItemButtonEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.LayoutControl1 = new DevExpress.XtraLayout.LayoutControl();
			this.messageEdit = new DevExpress.XtraEditors.MemoEdit();
			this.messageEdit.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.messageEdit_KeyDown);
			this.Root = new DevExpress.XtraLayout.LayoutControlGroup();
			this.LayoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
			this.LayoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
			this.ImageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
			this.HtmlContentPopup1 = new DevExpress.XtraEditors.HtmlContentPopup(this.components);
			this.PopupMenu1 = new DevExpress.XtraBars.PopupMenu(this.components);
			this.bbiKopieren = new DevExpress.XtraBars.BarButtonItem();
			this.bbiKopieren.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiKopieren_ItemClick);
			this.bbiInsTicketUebernehmen = new DevExpress.XtraBars.BarButtonItem();
			this.bbiInsTicketUebernehmen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiInsTicketUebernehmen_ItemClick);
			this.BarManager1 = new DevExpress.XtraBars.BarManager(this.components);
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			((global::System.ComponentModel.ISupportInitialize)GridControl1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)OpenAIMessagesBindingSource).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)ItemsView1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)SvgImageCollection1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)RepositoryItemButtonEdit1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)LayoutControl1).BeginInit();
			LayoutControl1.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)messageEdit.Properties).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)Root).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)LayoutControlItem1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)LayoutControlItem3).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)ImageCollection1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)HtmlContentPopup1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)PopupMenu1).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)BarManager1).BeginInit();
			SuspendLayout();
			// 
			// GridControl1
			// 
			this.GridControl1.DataSource = this.OpenAIMessagesBindingSource;
			this.GridControl1.Location = new global::System.Drawing.Point(12, 12);
			this.GridControl1.MainView = this.ItemsView1;
			this.GridControl1.Name = "GridControl1";
			this.GridControl1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {RepositoryItemButtonEdit1});
			this.GridControl1.Size = new global::System.Drawing.Size(586, 468);
			this.GridControl1.TabIndex = 0;
			this.GridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {ItemsView1});
			// 
			// OpenAIMessagesBindingSource
			// 
			this.OpenAIMessagesBindingSource.DataSource = typeof(OpenAIMessages);
			// 
			// ItemsView1
			// 
			this.ItemsView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {colUserName, colAvatar, colMessage, colStatusText});
			this.ItemsView1.GridControl = this.GridControl1;
			this.ItemsView1.HtmlImages = this.SvgImageCollection1;
			this.ItemsView1.HtmlTemplates.AddRange(new DevExpress.Utils.Html.HtmlTemplate[] {
				this.incoming,
				this.outgoing
			});
			this.ItemsView1.Name = "ItemsView1";
			this.ItemsView1.OptionsSelection.AllowContentSelection = DevExpress.Utils.DefaultBoolean.False;
			// 
			// colUserName
			// 
			this.colUserName.FieldName = "UserName";
			this.colUserName.Name = "colUserName";
			this.colUserName.Visible = true;
			this.colUserName.VisibleIndex = 0;
			// 
			// colAvatar
			// 
			this.colAvatar.FieldName = "Avatar";
			this.colAvatar.Name = "colAvatar";
			this.colAvatar.Visible = true;
			this.colAvatar.VisibleIndex = 1;
			// 
			// colMessage
			// 
			this.colMessage.FieldName = "Message";
			this.colMessage.Name = "colMessage";
			this.colMessage.Visible = true;
			this.colMessage.VisibleIndex = 2;
			// 
			// colStatusText
			// 
			this.colStatusText.FieldName = "StatusText";
			this.colStatusText.Name = "colStatusText";
			this.colStatusText.Visible = true;
			this.colStatusText.VisibleIndex = 3;
			// 
			// SvgImageCollection1
			// 
			this.SvgImageCollection1.Add("Menu", (DevExpress.Utils.Svg.SvgImage)resources.GetObject("SvgImageCollection1.Menu"));
			// 
			// incoming
			// 
			this.incoming.Name = "incoming";
			this.incoming.Styles = resources.GetString("incoming.Styles");
			this.incoming.Template = resources.GetString("incoming.Template");
			// 
			// outgoing
			// 
			this.outgoing.Name = "outgoing";
			this.outgoing.Styles = resources.GetString("outgoing.Styles");
			this.outgoing.Template = "<div class='message'>\r\n    <div id=\"name\" class='name'>Sie</div>\r\n    <div id=\"sent\" class='sent'>${StatusText}</div>\r\n    <div class='text'>${Message}</div>\r\n</div>";
			// 
			// RepositoryItemButtonEdit1
			// 
			this.RepositoryItemButtonEdit1.AutoHeight = false;
			this.RepositoryItemButtonEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {new DevExpress.XtraEditors.Controls.EditorButton()});
			this.RepositoryItemButtonEdit1.Name = "RepositoryItemButtonEdit1";
			// 
			// LayoutControl1
			// 
			this.LayoutControl1.Controls.Add(this.messageEdit);
			this.LayoutControl1.Controls.Add(this.GridControl1);
			this.LayoutControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.LayoutControl1.Location = new global::System.Drawing.Point(0, 0);
			this.LayoutControl1.Name = "LayoutControl1";
			this.LayoutControl1.Root = this.Root;
			this.LayoutControl1.Size = new global::System.Drawing.Size(610, 574);
			this.LayoutControl1.TabIndex = 2;
			this.LayoutControl1.Text = "LayoutControl1";
			// 
			// messageEdit
			// 
			this.messageEdit.Location = new global::System.Drawing.Point(12, 484);
			this.messageEdit.Name = "messageEdit";
			this.messageEdit.Properties.Appearance.Font = new global::System.Drawing.Font("Tahoma", 10.25f);
			this.messageEdit.Properties.Appearance.Options.UseFont = true;
			this.messageEdit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.messageEdit.Properties.NullValuePrompt = "Type your message here...";
			this.messageEdit.Properties.UseAdvancedMode = DevExpress.Utils.DefaultBoolean.False;
			this.messageEdit.Size = new global::System.Drawing.Size(586, 78);
			this.messageEdit.StyleController = this.LayoutControl1;
			this.messageEdit.TabIndex = 4;
			// 
			// Root
			// 
			this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
			this.Root.GroupBordersVisible = false;
			this.Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
				LayoutControlItem1,
				LayoutControlItem3
			});
			this.Root.Name = "Root";
			this.Root.Size = new global::System.Drawing.Size(610, 574);
			this.Root.TextVisible = false;
			// 
			// LayoutControlItem1
			// 
			this.LayoutControlItem1.Control = this.GridControl1;
			this.LayoutControlItem1.Location = new global::System.Drawing.Point(0, 0);
			this.LayoutControlItem1.Name = "LayoutControlItem1";
			this.LayoutControlItem1.Size = new global::System.Drawing.Size(590, 472);
			this.LayoutControlItem1.TextSize = new global::System.Drawing.Size(0, 0);
			this.LayoutControlItem1.TextVisible = false;
			// 
			// LayoutControlItem3
			// 
			this.LayoutControlItem3.Control = this.messageEdit;
			this.LayoutControlItem3.Location = new global::System.Drawing.Point(0, 472);
			this.LayoutControlItem3.Name = "LayoutControlItem3";
			this.LayoutControlItem3.Size = new global::System.Drawing.Size(590, 82);
			this.LayoutControlItem3.TextSize = new global::System.Drawing.Size(0, 0);
			this.LayoutControlItem3.TextVisible = false;
			// 
			// ImageCollection1
			// 
			this.ImageCollection1.ImageStream = (DevExpress.Utils.ImageCollectionStreamer)resources.GetObject("ImageCollection1.ImageStream");
			this.ImageCollection1.Images.SetKeyName(0, "ChatGPT_logo_64.png");
			// 
			// HtmlContentPopup1
			// 
			this.HtmlContentPopup1.HtmlTemplate.Styles = resources.GetString("HtmlContentPopup1.HtmlTemplate.Styles");
			this.HtmlContentPopup1.HtmlTemplate.Template = resources.GetString("HtmlContentPopup1.HtmlTemplate.Template");
			// 
			// PopupMenu1
			// 
			this.PopupMenu1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.bbiKopieren),
				new DevExpress.XtraBars.LinkPersistInfo(this.bbiInsTicketUebernehmen)
			});
			this.PopupMenu1.Manager = this.BarManager1;
			this.PopupMenu1.Name = "PopupMenu1";
			// 
			// bbiKopieren
			// 
			this.bbiKopieren.Caption = "Kopieren";
			this.bbiKopieren.Id = 0;
			this.bbiKopieren.Name = "bbiKopieren";
			// 
			// bbiInsTicketUebernehmen
			// 
			this.bbiInsTicketUebernehmen.Caption = "Ins Ticket übernehmen";
			this.bbiInsTicketUebernehmen.Id = 1;
			this.bbiInsTicketUebernehmen.Name = "bbiInsTicketUebernehmen";
			// 
			// BarManager1
			// 
			this.BarManager1.DockControls.Add(this.barDockControlTop);
			this.BarManager1.DockControls.Add(this.barDockControlBottom);
			this.BarManager1.DockControls.Add(this.barDockControlLeft);
			this.BarManager1.DockControls.Add(this.barDockControlRight);
			this.BarManager1.Form = this;
			this.BarManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
				this.bbiKopieren,
				this.bbiInsTicketUebernehmen
			});
			this.BarManager1.MaxItemId = 2;
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new global::System.Drawing.Point(0, 0);
			this.barDockControlTop.Manager = this.BarManager1;
			this.barDockControlTop.Size = new global::System.Drawing.Size(610, 0);
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			this.barDockControlBottom.Dock = global::System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlBottom.Location = new global::System.Drawing.Point(0, 574);
			this.barDockControlBottom.Manager = this.BarManager1;
			this.barDockControlBottom.Size = new global::System.Drawing.Size(610, 0);
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			this.barDockControlLeft.Dock = global::System.Windows.Forms.DockStyle.Left;
			this.barDockControlLeft.Location = new global::System.Drawing.Point(0, 0);
			this.barDockControlLeft.Manager = this.BarManager1;
			this.barDockControlLeft.Size = new global::System.Drawing.Size(0, 574);
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			this.barDockControlRight.Dock = global::System.Windows.Forms.DockStyle.Right;
			this.barDockControlRight.Location = new global::System.Drawing.Point(610, 0);
			this.barDockControlRight.Manager = this.BarManager1;
			this.barDockControlRight.Size = new global::System.Drawing.Size(0, 574);
			// 
			// frmOpenAI
			// 
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new global::System.Drawing.Size(610, 574);
			this.Controls.Add(this.LayoutControl1);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("frmOpenAI.IconOptions.SvgImage");
			this.Name = "frmOpenAI";
			this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "OpenAI Chat";
			((global::System.ComponentModel.ISupportInitialize)GridControl1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)OpenAIMessagesBindingSource).EndInit();
			((global::System.ComponentModel.ISupportInitialize)ItemsView1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)SvgImageCollection1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)RepositoryItemButtonEdit1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)LayoutControl1).EndInit();
			LayoutControl1.ResumeLayout(false);
			((global::System.ComponentModel.ISupportInitialize)messageEdit.Properties).EndInit();
			((global::System.ComponentModel.ISupportInitialize)Root).EndInit();
			((global::System.ComponentModel.ISupportInitialize)LayoutControlItem1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)LayoutControlItem3).EndInit();
			((global::System.ComponentModel.ISupportInitialize)ImageCollection1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)HtmlContentPopup1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)PopupMenu1).EndInit();
			((global::System.ComponentModel.ISupportInitialize)BarManager1).EndInit();
			Load += new global::System.EventHandler(frmOpenAI_Load);
			Shown += new global::System.EventHandler(frmOpenAI_Shown);
			ResumeLayout(false);
			PerformLayout();
		}

		internal DevExpress.XtraGrid.GridControl GridControl1;
		internal global::System.Windows.Forms.BindingSource OpenAIMessagesBindingSource;
		internal DevExpress.XtraGrid.Views.Items.ItemsView ItemsView1;
		internal DevExpress.XtraGrid.Columns.GridColumn colUserName;
		internal DevExpress.XtraGrid.Columns.GridColumn colAvatar;
		internal DevExpress.XtraGrid.Columns.GridColumn colMessage;
		internal DevExpress.XtraGrid.Columns.GridColumn colStatusText;
		internal DevExpress.Utils.Html.HtmlTemplate incoming;
		internal DevExpress.Utils.Html.HtmlTemplate outgoing;
		internal DevExpress.XtraLayout.LayoutControl LayoutControl1;
		internal DevExpress.XtraLayout.LayoutControlGroup Root;
		internal DevExpress.XtraLayout.LayoutControlItem LayoutControlItem1;
		internal DevExpress.Utils.ImageCollection ImageCollection1;
		private DevExpress.XtraEditors.MemoEdit messageEdit;
		internal DevExpress.XtraLayout.LayoutControlItem LayoutControlItem3;
		internal DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit RepositoryItemButtonEdit1;
		internal DevExpress.Utils.SvgImageCollection SvgImageCollection1;
		internal DevExpress.XtraEditors.HtmlContentPopup HtmlContentPopup1;
		internal DevExpress.XtraBars.PopupMenu PopupMenu1;
		internal DevExpress.XtraBars.BarButtonItem bbiKopieren;
		internal DevExpress.XtraBars.BarButtonItem bbiInsTicketUebernehmen;
		internal DevExpress.XtraBars.BarManager BarManager1;
		internal DevExpress.XtraBars.BarDockControl barDockControlTop;
		internal DevExpress.XtraBars.BarDockControl barDockControlBottom;
		internal DevExpress.XtraBars.BarDockControl barDockControlLeft;
		internal DevExpress.XtraBars.BarDockControl barDockControlRight;
	}
}
