/*
 * Runs a chat window whose messages sit in an observable list bound to an item grid; user text is
 * added to that list and the whole list is sent to an assistant helper. The reply is streamed into
 * an empty placeholder row that is added just before each request. In show mode the passed text is
 * sent on its own, the answer is stored in ChatGPTAnswere and the form closes with OK without
 * showing a conversation. A "more" button on a row opens a menu that copies that row's text or
 * hands it back as the answer.
 */
using TelviMex.Basic.DTO;
using TelviMex.Basic.DTO.OpenAPIMessage;
using TelviMex.Basic.Helper;
using DevExpress.Utils.Html;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Items;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TelviMex.UI.Forms
{
    public partial class frmOpenAI
    {
        /// <summary>
        /// Only the show-mode request uses this shared helper. Streamed requests each create their
        /// own helper.
        /// </summary>
        private TelviMex.Basic.Helper.OpenAIHelper OpenAI;
        private bool _shownMode;
        /// <summary>
        /// The order of this list is the order of the conversation sent as context, and the grid
        /// shows it through the binding source.
        /// </summary>
        private ObservableCollection<OpenAIMessages> loMessages = new ObservableCollection<OpenAIMessages>();
        /// <summary>
        /// Overwritten on every send, so it always points to the latest placeholder.
        /// </summary>
        private OpenAIMessages NewMessage;
        /// <summary>
        /// Set when a row's more button is clicked and read later by the menu handlers through
        /// GetSelechtedMessage.
        /// </summary>
        private int activeMoreRowHandle;
        private string _chatGPTAnswere;
        private string _shownModeMessage = "";

        /// <summary>
        /// With frmOpenAI("Hallo") the list starts with one user message and Shown streams a reply.
        /// With frmOpenAI("Hallo", true) the list stays empty and Shown sends "Hallo" alone.
        /// </summary>
        public frmOpenAI(string Nachricht, bool ShowMode = false)
        {
            {
                OpenAI = new TelviMex.Basic.Helper.OpenAIHelper();
                InitializeComponent();
                this._shownMode = ShowMode;
                if (this._shownMode)
                {
                    this._shownModeMessage = Nachricht;
                }

                if (!string.IsNullOrEmpty(Nachricht) && !ShowMode)
                    loMessages.Add(new OpenAIMessages() { Message = Nachricht, UserName = Environment.UserName, Type = MessageType.UserMessage });
                // The designer bound the source only to the type, so the live list has to be
                // assigned after InitializeComponent.
                OpenAIMessagesBindingSource.DataSource = loMessages;
            }
        }

        private void frmOpenAI_Load(object sender, EventArgs e)
        {
        }

        private async void frmOpenAI_Shown(object sender, EventArgs e)
        {
            GridControl1.RefreshDataSource();
            if (loMessages.Count > 0)
            {
                // The list is non-empty here only when the constructor added the starting text, so
                // the streamed path sends that conversation.
                await SendNewMessage("");
            }
            else
            {
                // If show mode was opened with empty text, an empty string is passed on, and the
                // streamed path runs with only the placeholder in the list.
                if (this._shownMode)
                {
                    await SendNewMessage(this._shownModeMessage);
                }
            }
        }

        /// <summary>
        /// Appends each received chunk to the placeholder that SendNewMessage added for its stream,
        /// then refreshes and scrolls so the growing reply stays visible.
        /// </summary>
        private async void OpenAI_OnNewMessageAsync(OpenAIMessages placeholder, string message)
        {
            // Each chunk is appended, so the bubble grows as text arrives; MoveLast keeps the
            // newest row visible.
            placeholder.Message += message;
            GridControl1.RefreshDataSource();
            ItemsView1.RefreshData();
            ItemsView1.MoveLast();
            GridControl1.Update();
            await Task.Yield();
        }

        private async Task SendNewMessage(string showModeMessage = "")
        {
            try
            {
                // Neue ChatGPT-Nachricht in die Liste;
                NewMessage = new OpenAIMessages() { Message = "", UserName = "ChatGPT", Type = MessageType.AcisstenMessage, Avatar = ImageCollection1.Images[0] };
                // The empty assistant message goes into the list before the request, so streamed
                // text can be appended to it and the new bubble shows while the answer is still
                // arriving.
                loMessages.Add(NewMessage);
                // An empty argument selects the streamed conversation; non-empty text selects the
                // single show-mode request.
                if (string.IsNullOrEmpty(showModeMessage))
                {
                    // The whole conversation goes to the assistant as context, including the empty
                    // placeholder just added at the end. Each stream has its own helper, so its chunks
                    // go to its own placeholder even when a newer message was sent meanwhile.
                    var placeholder = NewMessage;
                    var stream = new TelviMex.Basic.Helper.OpenAIHelper();
                    stream.OnNewMessage += message => OpenAI_OnNewMessageAsync(placeholder, message);
                    await stream.GetHelpFromAssistant(loMessages.ToArray());
                    GridControl1.RefreshDataSource();
                    ItemsView1.MoveLast();
                }
                else
                {
                    // Only this one message is sent, with no earlier conversation; the placeholder
                    // added above stays empty.
                    string RetValue = await OpenAI.GetHelpFromAssistant(new OpenAIMessages() { Message = showModeMessage, UserName = Environment.UserName, Type = MessageType.UserMessage });

                    _chatGPTAnswere = RetValue;
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the empty placeholder remains in the list, and it is sent as context
                // on the next request.
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message);
            }
        }

        private void ItemsView1_QueryItemTemplate(object sender, QueryItemTemplateEventArgs e)
        {
            var row = e.Row as OpenAIMessages;
            if (row is null)
                return;
            // Rows named "ChatGPT" get the first template (incoming); all other rows get the
            // second, which labels the sender "Sie". Index order comes from the designer's
            // AddRange.
            if ((row.UserName == "ChatGPT"))
            {
                e.Template = ItemsView1.HtmlTemplates[0];
                return;
            }

            e.Template = ItemsView1.HtmlTemplates[1];
        }

        private async void messageEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter without Shift sends. The field is cleared before the await, so typing can
            // continue while the reply streams in.
            if (e.KeyCode == Keys.Enter & !e.Shift)
            {
                {
                    loMessages.Add(new OpenAIMessages() { Message = messageEdit.Text, UserName = Environment.UserName, Type = MessageType.UserMessage });
                    GridControl1.RefreshDataSource();
                    ItemsView1.MoveLast();
                    messageEdit.Text = "";
                    await SendNewMessage("");
                }
            }
        }

        private void ItemsView1_KeyDown(object sender, KeyEventArgs e)
        {
            var view = sender as ItemsView;
            // Copies only the text selected inside a bubble, and only when some is selected.
            if ((e.Control && e.KeyCode == Keys.C) && !string.IsNullOrEmpty(view.SelectedText))
            {
                Clipboard.SetText(view.SelectedText);
            }
        }

        private void ItemsView1_ElementMouseClick(object sender, ItemsViewHtmlElementMouseEventArgs e)
        {
            // "btnMore" is an element id in the HTML template; the row handle is kept so the menu
            // items know which message they act on.
            if ((e.ElementId == "btnMore"))
            {
                activeMoreRowHandle = e.RowHandle;
                ShowMenu(e);
            }
        }

        private void ShowMenu(ItemsViewHtmlElementMouseEventArgs e)
        {
            // Places the menu 10 DPI-scaled pixels below the top of the clicked element, converted
            // from grid coordinates to screen coordinates.
            var point = new System.Drawing.Point(e.Bounds.X, e.Bounds.Y + ScaleDPI.ScaleVertical(10));
            PopupMenu1.ShowPopup(GridControl1.PointToScreen(point));
        }

        private void bbiKopieren_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                Clipboard.SetText(GetSelechtedMessage());
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message);
            }
        }

        public string ChatGPTAnswere
        {
            get
            {
                return _chatGPTAnswere;
            }

            set
            {
                _chatGPTAnswere = value;
            }
        }

        private void bbiInsTicketUebernehmen_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            // The answer is stored before Close so the caller can read ChatGPTAnswere once it sees
            // OK.
            _chatGPTAnswere = GetSelechtedMessage();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Reads the row whose more-button opened the menu. Returns an empty string when that row
        /// holds no message.
        /// </summary>
        private string GetSelechtedMessage()
        {
            {
                // GetRow gives null for a handle that matches no row, and a row of another type
                // fails the cast; both cases fall through to the empty string.
                if (ItemsView1.GetRow(activeMoreRowHandle) is not null)
                {
                    var message = ItemsView1.GetRow(activeMoreRowHandle) as OpenAIMessages;
                    if (message is not null)
                        return message.Message;
                }
            }

            return "";
        }
    }
}
