// The WinForms controls of TelviMex in a window each: "chat" (frmOpenAI), "silent" TEXT (frmOpenAI's one-shot mode,
// prints the answer), "text" (uc_TexteEingabe), "boards" (mod_Boards). Settings from the environment: OPENAI_ENDPOINT,
// TICKETAPP_HOST, TICKETAPP_USER, TICKETAPP_PASSWORD.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using TelviMex;
using TelviMex.Basic;
using TelviMex.Basic.DTO.Settings;
using TelviMex.UI.Forms;
using TelviMex.UI.Module;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // The desktop's settings: OpenAI, the ticket app's login and the default font.
        PublicSettings.Initialize(null, false);
        var settings = PublicSettings.Instance;
        settings.OpenAI.Aktiviert = true;
        settings.OpenAI.ApiKey = "sk-local";
        settings.OpenAI.Endpoint = Environment.GetEnvironmentVariable("OPENAI_ENDPOINT") ?? settings.OpenAI.Endpoint;
        settings.TicketApp.Host = Environment.GetEnvironmentVariable("TICKETAPP_HOST") ?? "http://localhost:5000";
        settings.TicketApp.User = Environment.GetEnvironmentVariable("TICKETAPP_USER") ?? "erika@example.com";
        settings.TicketApp.Password = Encrypt(Environment.GetEnvironmentVariable("TICKETAPP_PASSWORD") ?? "geheim");
        settings.DefaultFont = new SerializableFont { FamilyName = "DejaVu Sans", Size = 11 };

        Form form;
        switch (args.Length > 0 ? args[0] : "chat")
        {
            case "silent":
                var silent = new frmOpenAI(args.Length > 1 ? args[1] : "schreib mir einen gruß", true);
                silent.ShowDialog();
                Console.WriteLine(silent.DialogResult + ": " + silent.ChatGPTAnswere);
                return;
            case "text":
                form = Host(new uc_TexteEingabe { username = Environment.UserName, ShowEditBars = true });
                break;
            case "boards":
                form = Host(new mod_Boards(1));
                break;
            default:
                form = new frmOpenAI(args.Length > 1 ? args[1] : "");
                break;
        }
        Application.Run(form);
    }

    static Form Host(Control control)
    {
        var form = new Form { Text = control.GetType().Name, Width = 1000, Height = 600 };
        control.Dock = DockStyle.Fill;
        form.Controls.Add(control);
        return form;
    }

    /// <summary>
    /// The ticket app's password as the desktop stores it: Base64 of "ivhex:cipherhex", AES-256-CBC with the
    /// module's key.
    /// </summary>
    static string Encrypt(string password)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY!");
            byte[] data = Encoding.UTF8.GetBytes(password);
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            string text = BitConverter.ToString(aes.IV).Replace("-", "") + ":" + BitConverter.ToString(cipher).Replace("-", "");
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
