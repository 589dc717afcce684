/*
 * Extends the mail summary with full content: HTML and plain-text bodies, the parsed source mail
 * and the mail it replies to, CC and BCC, message ID, employee ID and storage path.
 * NachrichtenHeaderHTML builds an HTML table of sender, recipient, CC, optional BCC and send time,
 * subject and attachment names, and HTML-encodes each value before inserting it.
 */
using System;
using System.Linq;

namespace TelviMex.Mail
{
    public class cl_SYRINEXMail_Inhalt : cl_MailOverview
    {
        private string _speicherpfad;
        private int _mitarbeiterID;
        private string _bCC;
        private string _cC;
        private string[] _visuals;
        private global::Limilabs.Mail.IMail _gesamteEmail;
        private string _plainText;
        private string _hTMLInhalt;
        private string _messageID;
        private global::Limilabs.Mail.IMail _beantworteteEmail;

        public string HTMLInhalt
        {
            get { return _hTMLInhalt; }
            set { _hTMLInhalt = value; }
        }

        public string PlainText
        {
            get { return _plainText; }
            set { _plainText = value; }
        }
        /// <summary>
        /// Enthält die Quelle der Mail, hilfreich um später ein Reply zu erstellen.
        /// </summary>
        public global::Limilabs.Mail.IMail GesamteEmail
        {
            get { return _gesamteEmail; }
            set { _gesamteEmail = value; }
        }

        public global::Limilabs.Mail.IMail BeantworteteEmail
        {
            get { return _beantworteteEmail; }
            set { _beantworteteEmail = value; }
        }

        public string[] Visuals
        {
            get { return _visuals; }
            set { _visuals = value; }
        }

        public string CC
        {
            get { return _cC; }
            set { _cC = value; }
        }

        public string BCC
        {
            get { return _bCC; }
            set { _bCC = value; }
        }

        public string MessageID
        {
            get { return _messageID; }
            set { _messageID = value; }
        }

        public int MitarbeiterID
        {
            get { return _mitarbeiterID; }
            set { _mitarbeiterID = value; }
        }

        public string Speicherpfad
        {
            get { return _speicherpfad; }
            set { _speicherpfad = value; }
        }

        /// <summary>
        /// Each optional row starts empty and is filled only when its condition holds, so the
        /// template below drops missing rows; the An and Betreff rows always appear, even when
        /// empty.
        /// </summary>
        public string NachrichtenHeaderHTML
        {
            get
            {
                string Anhang = "";
                string CC = "";
                string Bcc = "";
                string Gesendet = "";
                string Absender = "";
                // Anhaenge must not be null here or Length throws; an empty array just skips the
                // attachment row.
                if (this.Anhaenge.Length > 0)
                {
                    // Only the file names are shown, so "archiv/a.pdf" and "archiv/b.docx" become
                    // "a.pdf, b.docx".
                    var dateinamen = string.Join(", ", this.Anhaenge.Select(a => System.IO.Path.GetFileName(a)));

                    Anhang = $@"
<tr><td colspan=""2"" style=""height: 10px;""></td></tr>
<tr>
    <td style=""width: 200px""><strong>{System.Web.HttpUtility.HtmlEncode("Anhänge:")}</strong></td>
    <td>{System.Web.HttpUtility.HtmlEncode(dateinamen)}</td>
</tr>";
                }
                if (!string.IsNullOrWhiteSpace(this.CC))
                {
                    CC = @"
<tr>
    <td style=""width: 200px""><strong>CC:</strong></td>
    <td>" + System.Web.HttpUtility.HtmlEncode(this.CC) + @"</td>
</tr>";
                }
                // The BCC row and the Gesendet row appear only when the ParlamentMOD setting is
                // on; otherwise BCC is left out even when it is set.
                if (TelviMex.Basic.PublicSettings.Instance.Allgemein.ParlamentMOD)
                {
                    if (!string.IsNullOrWhiteSpace(this.BCC))
                    {
                        Bcc = @"
<tr>
    <td style=""width: 200px""><strong>BCC:</strong></td>
    <td>" + System.Web.HttpUtility.HtmlEncode(this.BCC) + @"</td>
</tr>";
                    }
                    // Shows the local time at the moment the property is read, not EmpfangenAm,
                    // formatted with the current culture.
                    Gesendet = $@"
<tr>
    <td style=""width: 200px""><strong>Gesendet:</strong></td>
    <td>{DateTime.Now}</td>
</tr>";
                }
                // Uses IsNullOrEmpty where CC uses IsNullOrWhiteSpace, so a sender made only of
                // spaces still gets a Von row.
                if (!string.IsNullOrEmpty(absender))
                {
                    Absender = @"    
<tr>
    <td style=""width: 200px""><strong>Von:</strong></td>
    <td>" + System.Web.HttpUtility.HtmlEncode(absender) + @"</td>
</tr>";
                }
                // The Von row comes before An, while Gesendet and the attachment row come after
                // Betreff, and the attachment row's own spacer row sets it apart; the two line
                // breaks add space before whatever follows.
                return $@"
<table>
{Absender}
    <tr>
        <td style=""width: 200px""><strong>An:</strong></td>
        <td>{System.Web.HttpUtility.HtmlEncode(Empfaenger)}</td>
    </tr>
    {CC}
    {Bcc}
    <tr>
        <td style=""width: 200px""><strong>Betreff:</strong></td>
        <td>{System.Web.HttpUtility.HtmlEncode(Bezeichnung)}</td>
    </tr>
{Gesendet}
{Anhang}
</table><br/><br/>
";
            }
        }
    }
}
