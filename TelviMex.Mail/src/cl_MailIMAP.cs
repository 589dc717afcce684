using TelviMex.Core;
using System;
using System.Collections.Generic;
using Limilabs.Client;
using Limilabs.Client.IMAP;
using Limilabs.Mail;




namespace TelviMex.Mail
{
    public class cl_MailIMAP : clMailsConverter, iSYRINEXMailReceiver
    {
        /// <summary>
        /// Cached connection: mailbox, time it was opened, and the open client. GetImap reuses it
        /// for up to five minutes.
        /// </summary>
        private (cl_Mail_Postfach,DateTime, Imap) lastImapConnection;
        public bool VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            bool blnResult = false;
            try
            {
                using (Imap imap = new Imap())
                {
                    imap.ServerCertificateValidate += Validate;
                    // Office365 hosts always connect over SSL on the default port and log in with
                    // OAuth2, so the configured port and SSL flag are ignored.
                    if (Anmeldung.Posteingang.Server.ToLower().Contains("office365") == true)
                    {
                        SYRINEXLog.Write($"IMAP ConnectSSL {Anmeldung.Posteingang.Server}:{Anmeldung.Posteingang.Port}", this);

                        imap.ConnectSSL(Anmeldung.Posteingang.Server);
                        imap.LoginOAUTH2(Anmeldung.Posteingang.Benutzer, Anmeldung.Posteingang.Passwort);
                    }
                    else
                    {
                        if (Anmeldung.Posteingang.SSL == false)
                        {
                            SYRINEXLog.Write($"Imap Login ohne SSL {Anmeldung.Posteingang.Server}:{Anmeldung.Posteingang.Port}", this);
                            // A port of zero or less means the library's default port is used.
                            if (Anmeldung.Posteingang.Port > 0)
                                imap.Connect(Anmeldung.Posteingang.Server, Anmeldung.Posteingang.Port);
                            else

                                imap.Connect(Anmeldung.Posteingang.Server);
                        }
                        else

                        {
                            SYRINEXLog.Write($"IMAP ConnectSSL {Anmeldung.Posteingang.Server}:{Anmeldung.Posteingang.Port}", this);
                            if (Anmeldung.Posteingang.Port > 0)
                                imap.ConnectSSL(Anmeldung.Posteingang.Server, Anmeldung.Posteingang.Port);
                            else
                                imap.ConnectSSL(Anmeldung.Posteingang.Server);
                        }
                        // STARTTLS is issued after the connect, so it is meant to be combined with
                        // a plain connect.
                        if (Anmeldung.Posteingang.STARTTLS == true)
                        {
                            SYRINEXLog.Write("STARTTLS=True", this);
                            imap.StartTLS();
                        }
                        imap.UseBestLogin(Anmeldung.Posteingang.Benutzer, Anmeldung.Posteingang.Passwort);
                    }

                    // Only reached when connect and login did not throw; any failure lands in the
                    // catch and leaves the result false.
                    blnResult = imap.Connected;
                    SYRINEXLog.Write($"Erolgreich:{blnResult}", this);
                    imap.Close();
                }
            }
            catch (Exception ex)
            {

                SYRINEXLog.Write(ex, this);
            }

            return blnResult;
        }

        private void Validate(object sender, ServerCertificateValidateEventArgs e)
        {
            string hostname = e.Certificate.Subject;
            // Any certificate error at all, including a name mismatch or an untrusted chain,
            // rejects the connection.
            if (e.SslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                e.IsValid = true;
                return;
            }

            e.IsValid = false;
            return;
        }
        private Imap GetImap(cl_Mail_Postfach anmeldung)
        {
            Imap imap = null;
            try
            {
                if(lastImapConnection.Item1 != null)
                {
                    // Reuse needs the same server and address, an age under five minutes, and a
                    // live connection. Comparing with ?? "" makes two nulls count as equal.
                    if ((lastImapConnection.Item1.Posteingang.Server ?? "") == (anmeldung.Posteingang.Server ?? "") && (lastImapConnection.Item1.Emailadresse ?? "") == (anmeldung.Emailadresse ?? "") && lastImapConnection.Item2.AddMinutes(5) > DateTime.Now && lastImapConnection.Item3.Connected == true)
                    {
                        return lastImapConnection.Item3;
                    }
                }

                // The cached client is not reused, so it is closed before a new one is opened.
                lastImapConnection.Item3?.Dispose();
                imap = new Imap();
                imap.ServerCertificateValidate += Validate;

                if (anmeldung.Posteingang.Server.ToLower().Contains("office365") == true)
                {
                    clOAUTH_Microsoft oAUTH = new clOAUTH_Microsoft();
                    // The OAuth login returns a mailbox whose password field holds the access
                    // token used by LoginOAUTH2.
                    anmeldung = oAUTH.Login(anmeldung, onlyRefresh: true);

                    imap.ConnectSSL(anmeldung.Posteingang.Server);
                    imap.LoginOAUTH2(anmeldung.Posteingang.Benutzer, anmeldung.Posteingang.Passwort);

                }
                else
                {
                    if (anmeldung.Posteingang.SSL == true)
                    {
                        if (anmeldung.Posteingang.Port > 0)
                        {
                            imap.ConnectSSL(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port);
                        }
                        else
                        {
                            imap.ConnectSSL(anmeldung.Posteingang.Server);
                        }

                    }
                    else
                    {
                        if (anmeldung.Posteingang.Port > 0)
                        {
                            imap.Connect(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port);
                        }
                        else
                        {
                            imap.Connect(anmeldung.Posteingang.Server);
                        }
                    }
                    if (anmeldung.Posteingang.STARTTLS == true)
                        imap.StartTLS();
                    imap.UseBestLogin(anmeldung.Posteingang.Benutzer, anmeldung.Posteingang.Passwort);
                }


                // The inbox is selected before caching, so callers can fetch by UID straight away.
                if (imap.Connected == true)
                {
                    imap.SelectInbox();
                    lastImapConnection = (anmeldung, DateTime.Now, imap);
                    return imap;
                }
                else

                {
                    SYRINEXLog.Write(anmeldung.Posteingang.Server + " --IMAP Anmeldung nicht möglich", this, true);
                }

            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            // Returns null, the new client closed, both when the login fails and on any exception,
            // so callers must check for null.
            imap?.Dispose();
            return null;
        }

        public string[]? GetUIDS(cl_Mail_Postfach anmeldung, string _LastUID, DateTime Startdatum  = new DateTime())
        {
            try
            {
                // _LastUID must be a numeric string; anything else throws, is logged, and the
                // method returns null.
                int lastUID = int.Parse(_LastUID);
                List<long> mails = new List<long>();

                // The using disposes the client that GetImap cached, so the next GetImap call
                // finds it disconnected and builds a new one.
                using (Imap imap = GetImap(anmeldung))
                {
                    if (imap != null)
                    {
                        // A last UID of 0 means nothing has been fetched yet, so all mails are
                        // listed, or those sent since Startdatum when one is given.
                        if (lastUID == 0) // dann alle holen
                        {
                            // The default DateTime has zero ticks and stands for "no start date".
                            if (Startdatum.Ticks == 0)
                            {
                                mails = imap.GetAll();
                            }
                            else
                            {
                                mails = imap.Search().Where(Expression.SentSince(Startdatum));
                            }
                        }
                        else
                        {
                            // Range.From includes the starting UID, so lastUID itself is removed
                            // next. Example: last 1000 gives 1000..n, and 1001..n is returned.
                            mails = imap.Search().Where(Expression.UID(Limilabs.Client.IMAP.Range.From(lastUID))); // hole alle uids ab meiner letzte UID und mehr genau UID 1001bis3001

                            mails.Remove(lastUID); // UID 1000 aus dieser Liste löschen
                        }
                    }
                }
                List<string> ResultList = new List<string>();
                foreach (long item in mails)
                {
                    ResultList.Add(item.ToString());
                }
                return ResultList.ToArray();
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            return null;
        }
        public cl_SYRINEXMail_Inhalt[]? GetMails(cl_Mail_Postfach anmeldung, string[] UIDS)
        {

            try
            {
                List<cl_SYRINEXMail_Inhalt> ResultList = new List<cl_SYRINEXMail_Inhalt>();


                // Not disposed here, so the connection stays open for the cache to reuse.
                Imap imap = GetImap(anmeldung);
                if (imap != null)
                {
                  


                    foreach (string uid in UIDS)
                    {
                        
                        byte[] eml = imap.GetMessageByUID(long.Parse(uid));
                        IMail email = new MailBuilder().CreateFromEml(eml);
                        // An unparsable message is logged and skipped, so the result can hold
                        // fewer entries than UIDS.
                        if (email == null)
                        {
                            SYRINEXLog.Write("E-Mail konnte nicht geladen werden UID:'" + uid + "'!", this, true);
                            continue;
                        }


                        // A parse error in UID throws out of the loop, and the whole call returns
                        // null.
                        ResultList.Add(MailtoSYRINEXMail(email, uid));

                    }
                }
                return ResultList.ToArray();
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            return null;
        }

        public string GetMailBody(cl_Mail_Postfach anmeldung, long UID)
        {
            string? strResult = null;
           

            strResult = "";
            using Imap imap = GetImap(anmeldung);
            

            // When the login fails there is no client and no body, as in GetFolders.
            if (imap == null)
                return null;
            BodyStructure result = imap.GetBodyStructureByUID(UID);
            // HTML is preferred; plain text is used only when there is no HTML part or it came
            // back empty.
            if (result.Html != null)
                strResult = imap.GetTextByUID(result.Html);

            if (result.Text != null & string.IsNullOrEmpty(strResult))
                strResult = imap.GetTextByUID(result.Text);

            imap.Dispose();
            
            return strResult;
        }

        public string GetFolders(cl_Mail_Postfach anmeldung)
        {
            Imap imap = GetImap(anmeldung);
            
            return imap == null ? null : string.Join(";", imap.GetFolders());
        }



    }
}
