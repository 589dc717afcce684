/*
 * Converts mails between the Limilabs IMail type and the program's cl_SYRINEXMail_Inhalt record,
 * and pulls single attachments out of stored .eml or .msg files. MailtoSYRINEXMail flattens a
 * received IMail into semicolon-joined address strings and keeps the full IMail in GesamteEmail.
 * SYRINEXMailToiMail does the reverse for sending: it splits those strings again and writes the
 * built IMail back into the passed record. GetAnhangFromMail and ConvertToEML work only on file
 * paths and share no state with the other methods.
 */
using TelviMex.Core;
using Limilabs.Mail;
using Limilabs.Mail.Fluent;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using Limilabs.Mail.MSG;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TelviMex.Mail
{
    public class clMailsConverter
    {


        /// <summary>
        /// Any exception is logged and yields null, so callers must check the result. Senders and
        /// recipients are joined with ';' so that SYRINEXMailToiMail can split them again.
        /// </summary>
        public cl_SYRINEXMail_Inhalt MailtoSYRINEXMail(IMail email, string UID)
        {
            try
            {
                cl_SYRINEXMail_Inhalt output = new cl_SYRINEXMail_Inhalt();
                output.UID = UID;
                if (email.Subject != null)
                {
                    output.Bezeichnung = email.Subject;
                }
                else
                {
                    // A mail without a subject gets the fixed title "leer".
                    output.Bezeichnung = "leer";
                }

                output.absender = "";
                if (email.From != null)
                {

                    foreach (MailBox mail in email.From)
                    {
                        output.absender = output.absender + mail.Address + ";";
                    }

                }
                // For two senders the loop yields "A;B;", which becomes "A;B". A joined string of
                // three characters or fewer keeps its trailing semicolon.
                if (output.absender.Length > 3 && output.absender.Substring(output.absender.Length - 1) == ";")
                    output.absender = output.absender.Remove(output.absender.Length - 1);

                // The rendered Sender header is used only when From gave no address at all.
                if (string.IsNullOrEmpty(output.absender))
                {
                    if (!(email.Sender is null))
                        output.absender = email.Sender.Render();
                }
                // Recipients are stored as Render() output, while the senders above use the bare
                // Address.
                if (email.To != null)
                {
                    if (email.To.Count > 0)
                    {

                        for (var i = 0; i <= email.To.Count - 1; i++)
                            output.Empfaenger = output.Empfaenger + email.To[i].Render() + ";";

                        // The Count check above guarantees that at least one ';' was appended, so
                        // Substring always has a last character to read.
                        if (output.Empfaenger.Substring(output.Empfaenger.Length - 1) == ";")
                            output.Empfaenger = output.Empfaenger.Remove(output.Empfaenger.Length - 1);
                    }
                }
                if (email.MessageID != null)
                    output.MessageID = email.MessageID;
                // Any non-visual MIME part counts as an attachment for HatAnhaenge.
                if (email.NonVisuals.Count > 0)
                    output.HatAnhaenge = true;
                if (email.Date != null)
                    output.EmpfangenAm = Conversions.ToDate(email.Date);
                output.GesamteEmail = email;
                return output;
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            return null;
        }

        /// <summary>
        /// Changes the passed record: absender becomes VonEmail and GesamteEmail the built mail.
        /// Empfaenger must not be null, because it is split without a check. Each address string is
        /// split on ';', empty parts are dropped and every part is trimmed.
        /// </summary>
        public IMail SYRINEXMailToiMail(ref cl_SYRINEXMail_Inhalt Mail, string Von, string VonEmail)
        {
            MailBuilder builder = new MailBuilder();
            Mail.absender = VonEmail;
            if (!(Mail.BeantworteteEmail is null))
            {
                // For a reply, the builder comes from the answered mail's reply helper with
                // VonEmail as sender, so the reply-specific headers derive from the original.
                builder = Mail.BeantworteteEmail.Reply().Reply(VonEmail);



            }
            else
            {
                builder.From.Add(new MailBox(VonEmail, Von));
            }



            var to = Mail.Empfaenger.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // To, Cc and Bcc are cleared before filling, so any addresses the reply builder may
            // have set are replaced by the record's own lists.
            builder.To.Clear();
            foreach (var t in to)
            {
                if(!string.IsNullOrEmpty(t))
                    builder.To.Add(new MailBox(t.Trim()));
            }

            builder.Cc.Clear();
            if (Mail.CC != null)
            {
                var CC = Mail.CC.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var t in CC)
                {
                    if (!string.IsNullOrEmpty(t))
                        builder.Cc.Add(new MailBox(t.Trim()));
                }
            }
            builder.Bcc.Clear();
            if (Mail.BCC != null)
            {
                var BCC = Mail.BCC.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                
                foreach (var t in BCC)
                {
                    if (!string.IsNullOrEmpty(t))
                        builder.Bcc.Add(new MailBox(t.Trim()));
                }
            }
            

            builder.Subject = Mail.Bezeichnung;
            // Only an HTML body is set here, taken from HTMLInhalt.
            builder.Html = Mail.HTMLInhalt;

            if (Mail.Visuals != null)
                foreach (var visual in Mail.Visuals)
                {
                    MimeData visualData = builder.AddVisual(visual);
                    // The content ID is the file name of the path. For example,
                    // "/tmp/img/logo.png" gives "logo.png", which HTML cid references must match.
                    string filename = Path.GetFileName(visual);
                    visualData.ContentId = filename;
                }


            if (!(Mail.Anhaenge is null))
            {
                foreach (var anhang in Mail.Anhaenge)
                    builder.AddAttachment(anhang);
            }


            // Create a MailMessage instance.
            var email = builder.Create();
            // The built mail is stored back in the record, so the caller sees exactly what gets
            // sent.
            Mail.GesamteEmail = email;
            return email;
        }

        /// <summary>
        /// Looks up one attachment by name in a stored mail file and returns its bytes. It returns
        /// null when the path is empty, the file is missing or not .eml/.msg, or nothing matches.
        /// </summary>
        public byte[] GetAnhangFromMail(string Pfad, string Dateiname)
        {
            if (!string.IsNullOrEmpty(Pfad))
            {
                if (File.Exists(Pfad))
                {
                    if (Pfad.ToLower().EndsWith(".eml"))
                    {
                        var builder = new MailBuilder();
                        var email = builder.CreateFromEmlFile(Pfad);
                        // The attachments of nested messages are searched as well, not only those
                        // at the top level.
                        foreach (MimeData anhang in email.ExtractAttachmentsFromInnerMessages())
                        {
                            if (anhang is IMailContainer)
                            {
                                var msg = ((IMailContainer)(anhang)).Message;
                                // Dateiname needs a dot here. For example, "Angebot.eml" becomes
                                // "Angebot", which is compared with the embedded message's
                                // subject.
                                var d = Dateiname.Remove(Dateiname.LastIndexOf("."));
                                if ((msg.Subject ?? "") == (d ?? ""))
                                {
                                    var TempPfad = Path.Combine(Path.GetTempPath(), "TelviMex");
                                    if (!Directory.Exists(TempPfad))
                                        Directory.CreateDirectory(TempPfad);
                                    TempPfad = Path.Combine(TempPfad, Dateiname);

                                    var stream = new MemoryStream();
                                    anhang.Save(stream);
                                    return anhang.Data;
                                }
                            }
                            else
                            {
                                // CleanString makes "Bericht (1).pdf" and "Bericht_1.pdf" equal,
                                // since both become "Bericht1pdf".
                                if (CleanString((anhang.FileName ?? "")) == CleanString(Dateiname ?? ""))
                                {
                                    return anhang.Data;
                                }
                            }


                        }
                    }
                    else if (Pfad.ToLower().EndsWith(".msg"))
                    {
                        using (var converter = new MsgConverter(Pfad))
                        {
                            // Only note-type .msg files are searched; any other type falls through
                            // to null.
                            if (converter.Type == MsgType.Note)
                            {
                                var message = converter.CreateMessage();

                                Console.WriteLine("Subject: {0}", message.Subject);
                                Console.WriteLine("Sender name: {0}", message.Sender.Name);
                                Console.WriteLine("Sender address: {0}", message.Sender.Address);
                                Console.WriteLine("Attachments: {0}", message.Attachments.Count);
                                foreach (var anhang in message.Attachments)
                                {
                                    // The names must match exactly. For a wanted .eml, they may
                                    // also match after underscores and spaces are removed, so "Re_
                                    // Anfrage.eml" equals "Re Anfrage.eml" as "ReAnfrage.eml".
                                    if ((anhang.FileName ?? "") == (Dateiname ?? ""))
                                    {
                                        return anhang.Data;
                                    }
                                    else if(Dateiname.EndsWith(".eml"))
                                    {
                                        if((anhang.FileName ?? "").Replace("_","").Replace(" ","") == Dateiname.Replace("_", "").Replace(" ", ""))
                                        {
                                            return anhang.Data;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// FormD splits accented letters into a base letter and a combining mark, and the regex
        /// then drops the mark along with every other character outside ASCII letters and digits.
        /// For example, "Müller_ä.pdf" gives "Mullerapdf". A null input throws, which is why the
        /// callers pass ?? "".
        /// </summary>
        private string CleanString(string input)
        {
            return Regex.Replace(input.Normalize(NormalizationForm.FormD), @"[^a-zA-Z0-9]+", "");
        }


        /// <summary>
        /// Writes the .eml beside the source file, using the path with every ".msg" substring
        /// replaced by ".eml". The method returns an empty string in every case, and non-note files
        /// are not converted.
        /// </summary>
        public string ConvertToEML(string pfad)
        {
            using (var converter = new MsgConverter(pfad))
            {
                if (converter.Type == MsgType.Note)
                {

                    var message = converter.CreateMessage();
                    message.Render();

                    var newPath = pfad.Replace(".msg",".eml");
                    message.Save(newPath);
                    return "";

                }
            }

            return "";
        }
    }
}
