// The WinForms controls of TelviMex under Mono (needs DISPLAY, e.g. Xvfb) and the OpenAI stand-in (OPENAI_ENDPOINT).
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using DevExpress.XtraBars;
using TelviMex.Basic;
using TelviMex.Basic.DTO;
using TelviMex.Basic.DTO.OpenAPIMessage;
using TelviMex.Basic.DTO.Settings;
using TelviMex.UI.Forms;
using TelviMex.UI.Module;

namespace TelviMex.Tests;

public class ControlTests
{
    public ControlTests()
    {
        // With this context, continuations started by the forms come back to this thread, where
        // Pump runs the message loop.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        PublicSettings.Initialize(null, false);
        var openAI = PublicSettings.Instance.OpenAI;
        openAI.Aktiviert = true;
        openAI.ApiKey = "sk-test";
        openAI.Endpoint = Environment.GetEnvironmentVariable("OPENAI_ENDPOINT") ?? openAI.Endpoint;
        PublicSettings.Instance.DefaultFont = new SerializableFont { FamilyName = "DejaVu Sans", Size = 10 };
    }

    [Fact]
    public void Chat_TypedMessageGetsTheAnswerInTheList()
    {
        using var form = new frmOpenAI("");
        form.Show();
        var edit = form.Controls.Find("messageEdit", true)[0];
        edit.Text = "wie  richte ich den drucker ein";
        Raise(edit, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        var messages = Get<ObservableCollection<OpenAIMessages>>(form, "loMessages");
        // The expected answer is the message with a capital first letter, single spaces and a
        // closing full stop.
        Pump(() => messages.Count == 2 && messages[1].Message == "Wie richte ich den drucker ein.");
        Assert.Equal("", edit.Text);
        IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));
        // The bubble sits in the grid's second child control and is searched for at any depth.
        Assert.Contains(All(form.Controls.Find("GridControl1", true)[0].Controls[1]), c => c.Text == "Wie richte ich den drucker ein.");
    }

    [Fact]
    public void Chat_EachStreamedReplyStaysInItsOwnBubble()
    {
        using var form = new frmOpenAI("");
        form.Show();
        Send(form, "erste frage");
        Send(form, "zweite  frage");
        var messages = Get<ObservableCollection<OpenAIMessages>>(form, "loMessages");
        // The two messages are sent back to back. Each reply must end up as its own message, at
        // positions 1 and 3.
        Pump(() => messages.Count == 4 && messages[1].Message == "Erste frage." && messages[3].Message == "Zweite frage.");
    }

    [Fact]
    public void Chat_MenuTakesTheMessageWhoseButtonWasClicked()
    {
        using var form = new frmOpenAI("drucker neu starten");
        form.Show();
        var messages = Get<ObservableCollection<OpenAIMessages>>(form, "loMessages");
        Pump(() => messages.Count == 2 && messages[1].Message == "Drucker neu starten.");
        Send(form, "und der scanner");
        // The first answer's menu is opened while the second streams in and takes the focus.
        Raise(form.Controls.Find("btnMore", true)[0], "OnClick", EventArgs.Empty);
        Pump(() => messages.Count == 4 && messages[3].Message == "Und der scanner.");
        var menu = Get<ContextMenuStrip>(Get<PopupMenu>(form, "PopupMenu1"), "Menu");
        menu.Items["bbiInsTicketUebernehmen"].PerformClick();
        menu.Close();
        // The clicked button belonged to the first answer, so its text is taken even though the
        // second answer came in later.
        Assert.Equal("Drucker neu starten.", form.ChatGPTAnswere);
    }

    [Fact]
    public void Chat_CtrlCWithoutSelectedTextKeepsTheForm()
    {
        using var form = new frmOpenAI("");
        form.Show();
        // Ctrl+C with no text selected must leave the form open.
        Raise(form.Controls.Find("GridControl1", true)[0], "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));
        Assert.False(form.IsDisposed);
    }

    [Fact]
    public void Chat_FailedRequestIsShown()
    {
        // Nothing listens at this address, so the request fails and a message box must appear.
        PublicSettings.Instance.OpenAI.Endpoint = FreeAddress() + "/v1";
        using var form = new frmOpenAI("");
        form.Show();
        ShowsMessageBox(() => Send(form, "hallo"));
    }

    [Fact]
    public void Chat_SilentModeReturnsTheAnswerAndCloses()
    {
        using var form = new frmOpenAI("bitte kurz antworten", true);
        // The guard closes the dialog after 30 s, so a missing answer fails the test instead of
        // blocking it.
        using var guard = new Timer { Interval = 30000, Enabled = true };
        guard.Tick += (s, e) => form.Close();
        Assert.Equal(DialogResult.OK, form.ShowDialog());
        Assert.Equal("Bitte kurz antworten.", form.ChatGPTAnswere);
        // In silent mode the prompt is not listed; only the assistant's reply is.
        Assert.Equal(MessageType.AcisstenMessage, Get<ObservableCollection<OpenAIMessages>>(form, "loMessages").Single().Type);
    }

    [Fact]
    public void TextInput_AltDStampsDateTimeAndUser()
    {
        var (_, box) = TextInput();
        Raise(box, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Alt | Keys.D));
        // Alt+D inserts "dd.MM / HH:mm:ss / user" followed by a newline.
        Assert.Matches(@"^\d\d\.\d\d / \d\d:\d\d:\d\d / tester\n$", box.Text);
    }

    [Fact]
    public void TextInput_OptimiseReplacesSelectionOrText()
    {
        var (input, box) = TextInput();
        box.Text = "erster satz. zweiter  satz";
        // Selects "zweiter  satz" (13 characters from index 13), so only the selection is
        // optimised. With nothing selected, the whole text is optimised.
        box.Select(13, 13);
        ChatGPTMenu(input).DropDownItems["bbiOptimieren"].PerformClick();
        Pump(() => box.Text == "erster satz. Zweiter satz.");
        box.Select(0, 0);
        ChatGPTMenu(input).DropDownItems["bbiOptimieren"].PerformClick();
        Pump(() => box.Text == "Erster satz. Zweiter satz.");
    }

    [Fact]
    public void TextInput_FailedOptimiseKeepsTheText()
    {
        var (input, box) = TextInput();
        PublicSettings.Instance.OpenAI.Endpoint = FreeAddress() + "/v1";
        box.Text = "erster satz. zweiter  satz";
        box.Select(13, 13);
        ShowsMessageBox(() => ChatGPTMenu(input).DropDownItems["bbiOptimieren"].PerformClick());
        Assert.Equal("erster satz. zweiter  satz", box.Text);
    }

    [Fact]
    public void TextInput_LoadsWholeWithoutAStoredFont()
    {
        // Without a stored font the control must still load completely. The test proves this by
        // Ctrl+S raising Speichern.
        PublicSettings.Instance.DefaultFont = null;
        var (input, box) = TextInput();
        bool saved = false;
        input.Speichern += () => saved = true;
        Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.S));
        Assert.True(saved);
    }

    [Fact]
    public void TextInput_ChatTakesTheChosenAnswer()
    {
        var (input, box) = TextInput();
        box.Text = "drucker neu starten";
        ChatGPTMenu(input).DropDownItems["bbiChat"].PerformClick();
        var chat = Application.OpenForms.OfType<frmOpenAI>().Single();
        var messages = Get<ObservableCollection<OpenAIMessages>>(chat, "loMessages");
        Pump(() => messages.Count == 2 && messages[1].Message == "Drucker neu starten.");
        Raise(chat.Controls.Find("btnMore", true).Last(), "OnClick", EventArgs.Empty);
        var menu = Get<ContextMenuStrip>(Get<PopupMenu>(chat, "PopupMenu1"), "Menu");
        menu.Items["bbiInsTicketUebernehmen"].PerformClick();
        menu.Close();
        // Taking the answer writes it into the box and closes the chat.
        Pump(() => box.Text == "Drucker neu starten." && chat.IsDisposed);
    }

    [Fact]
    public void TextInput_ChatGPTBarOnlyWithOpenAIAndBarsOnlyWhenAsked()
    {
        PublicSettings.Instance.OpenAI.Aktiviert = false;
        var (input, _) = TextInput(false);
        var bars = Get<BarManager>(input, "BarManager1").Bars;
        Assert.DoesNotContain(Get<Bar>(input, "barSYRINEX"), bars);
        // With OpenAI off the ChatGPT bar is not added. The five remaining bars stay hidden
        // because ShowEditBars is false.
        Assert.Equal(5, bars.Count);
        Assert.All(bars, bar => Assert.False(bar.Visible));
    }

    [Fact]
    public void Boards_LogsInAndShowsTheBoardsWithTheToken()
    {
        string host = FreeAddress();
        using var server = new HttpListener();
        server.Prefixes.Add(host + "/");
        server.Start();
        var apps = PublicSettings.Instance.TicketApp;
        apps.Host = host;
        apps.User = "erika@example.com";
        apps.Password = Encrypt("geheim");
        string request = null;
        // Serves exactly one request and records its body, so this must be called again before
        // each login.
        void Answer(int status, string body) => server.GetContextAsync().ContinueWith(t =>
        {
            request = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
            t.Result.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            t.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
            t.Result.Response.Close();
        });

        Answer(200, """{"success":true,"message":null,"responseType":"success","data":{"token":"tok.en","refreshToken":"ref.resh"}}""");
        var (_, view) = Boards();
        Pump(() => view.Source != null);
        Assert.Equal("""{"username":"erika@example.com","password":"geheim","mobileLogin":1}""", request);
        // The token is appended to the boards URL after the theme colours, with '#' escaped as
        // %23.
        Assert.Equal(host + "/boards?theme=dark&green=%232B593F&yellow=%2389632A&red=%23ED0000&accent=%232383E2&background1=%23202020&background2=%23282828&background3=%232c2c2c&token=tok.en", view.Source.OriginalString);

        // The server's answer to a login the licence check refused: the module says it got no token.
        Answer(403, """{"success":false,"message":"licence","responseType":"licenseLimit","data":{"listType":"license"}}""");
        ShowsMessageBox(() => (_, view) = Boards());
        Assert.Null(view.Source);

        // Server not reachable: the same message, no exception.
        server.Stop();
        ShowsMessageBox(() => (_, view) = Boards());
        Assert.Null(view.Source);
    }

    private static (uc_TexteEingabe, RichTextBox) TextInput(bool showEditBars = true)
    {
        var input = new uc_TexteEingabe { username = "tester", ShowEditBars = showEditBars, Dock = DockStyle.Fill };
        new Form { Controls = { input } }.Show();
        return (input, (RichTextBox)input.Controls.Find("rec1", true)[0]);
    }

    private static (mod_Boards, Microsoft.Web.WebView2.WinForms.WebView2) Boards()
    {
        var boards = new mod_Boards(1);
        new Form { Controls = { boards } }.Show();
        return (boards, Get<Microsoft.Web.WebView2.WinForms.WebView2>(boards, "wv_Boards"));
    }

    private static ToolStripDropDownButton ChatGPTMenu(uc_TexteEingabe input) => (ToolStripDropDownButton)Get<Bar>(input, "barSYRINEX").ToolStrip.Items[0];

    /// <summary>
    /// The desktop's stored form of the ticket app's password, which mod_Boards decrypts.
    /// </summary>
    private static string Encrypt(string password)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY!");
        var data = Encoding.UTF8.GetBytes(password);
        string hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
        // Stored form: Base64 of "hexIV:hexCiphertext", using AES with its default CBC mode and
        // PKCS7 padding and a new random IV on each call.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex(aes.IV) + ":" + hex(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length))));
    }

    /// <summary>
    /// Types the message into the chat's box and sends it with Enter.
    /// </summary>
    private static void Send(frmOpenAI form, string message)
    {
        var edit = form.Controls.Find("messageEdit", true)[0];
        edit.Text = message;
        Raise(edit, "OnKeyDown", new KeyEventArgs(Keys.Enter));
    }

    /// <summary>
    /// The address of a port that nothing listens on.
    /// </summary>
    private static string FreeAddress()
    {
        // Port 0 lets the system choose a free port, which is unused once the listener stops.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string address = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}";
        port.Stop();
        return address;
    }

    /// <summary>
    /// Takes the step and waits until it shows a message box, which is then closed.
    /// </summary>
    private static void ShowsMessageBox(Action step)
    {
        Form shown = null;
        using var closer = new Timer { Interval = 50, Enabled = true };
        // Timer ticks keep firing inside the message box's modal loop, so a step that blocks on
        // the box still returns once the box is closed.
        closer.Tick += (s, e) => (shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox")))?.Close();
        step();
        Pump(() => shown != null);
    }

    private static void Pump(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(30);
        // Runs the message loop until the condition holds or 30 s pass. The final assert fails on
        // a timeout.
        while (!done() && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Calls the protected On… handler directly, which acts as keyboard or mouse input without a
    /// real device.
    /// </summary>
    private static void Raise(Control control, string method, EventArgs e) =>
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

    private static T Get<T>(object owner, string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        // Looks up a field first, then a property. A name matching neither throws at GetValue.
        return (T)(owner.GetType().GetField(name, flags)?.GetValue(owner) ?? owner.GetType().GetProperty(name, flags).GetValue(owner));
    }
}
