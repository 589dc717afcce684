/*
 * Settings for one mailbox: incoming and outgoing server logins, protocol, rule switches, folder
 * list, auto-import and auto-response settings, and OAuth2 IDs. The constructor creates both login
 * objects and seeds six rules, all off, each with Name set to its RegelNamen number as text; Regel
 * reads them back by parsing that text. GetSpecialFolderID and GetFolderCaption search the Ordner
 * array, which the constructor leaves null, so Ordner must be assigned before either is called.
 */
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;

namespace TelviMex.Mail
{
    public class cl_Mail_Postfach
    {
        public cl_Mail_Postfach()
        {
            _Posteingang = new cl_Mail_Serveranmeldung();
            _Postausgang = new cl_Mail_Serveranmeldung();
            var li = new List<clRegel>();
            // Name is the enum's integer as a string, for example EmailsLöschen gives "0" and
            // AdressenAnlegen gives "2"; Regel depends on this numbering.
            li.Add(new clRegel() { Name = ((int)RegelNamen.EmailsLöschen).ToString(), Bezeichnung = "E-Mails nach Bearbeitung von Server löschen", Checked = false });
            li.Add(new clRegel() { Name = ((int)RegelNamen.JedeEmailAlsNeuesTicket).ToString(), Bezeichnung = "Für jede E-Mail ein neues Ticket anlegen.", Checked = false });
            li.Add(new clRegel() { Name = ((int)RegelNamen.AdressenAnlegen).ToString(), Bezeichnung = "Adresse anlegen wenn nicht gefunden (Vorsicht Duplikate)", Checked = false });
            li.Add(new clRegel() { Name = ((int)RegelNamen.ExchangeMode).ToString(), Bezeichnung = "ExchangeMode (nur wenn E-Mails doppelt)", Checked = false });
            li.Add(new clRegel() { Name = ((int)RegelNamen.BeimSendenInManagerKontakt).ToString(), Bezeichnung = "E-Mails beim Senden in Manager Kontakte eintragen", Checked = false });
            li.Add(new clRegel() { Name = ((int)RegelNamen.EmailsNurVonServerSenden).ToString(), Bezeichnung = "E-Mails werden vom Server versendet, nicht von den Clients.", Checked = false });
            _regeln = li.ToArray();
        }
        public enum MailVerbindungsProtokoll
        {
            IMAP,
            POP3
        }
        /// <summary>
        /// The member order fixes the numbers 0 to 5 stored in clRegel.Name, so reordering members
        /// makes saved rules map to different switches; new members belong at the end.
        /// </summary>
        public enum RegelNamen
        {
            EmailsLöschen,
            JedeEmailAlsNeuesTicket,
            AdressenAnlegen,
            ExchangeMode,
            BeimSendenInManagerKontakt,
            EmailsNurVonServerSenden
        }

        private MailVerbindungsProtokoll _PosteingangProtokoll;

        public MailVerbindungsProtokoll PosteingangProtokoll
        {
            get { return _PosteingangProtokoll; }
            set { _PosteingangProtokoll = value; }
        }

        private int _iD;
        public int ID
        {
            get { return _iD; }
            set { _iD = value; }
        }

        private string _mailArchiv;
        public string MailArchiv
        {
            get { return _mailArchiv; }
            set { _mailArchiv = value; }
        }


        private cl_Mail_Serveranmeldung _Postausgang;

        /// <summary>
        /// Read-only, like Posteingang: the login object comes from the constructor, and callers
        /// change its fields in place instead of replacing it.
        /// </summary>
        public cl_Mail_Serveranmeldung Postausgang
        {
            get { return _Postausgang;}
 
        }


        private cl_Mail_Serveranmeldung _Posteingang;
        
        public cl_Mail_Serveranmeldung Posteingang
        {
            get { return _Posteingang; }

        }

        private string _bezeichnung;

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set { _bezeichnung = value; }
        }

        private string _emailadresse;

        public string Emailadresse
        {
            get { return _emailadresse; }
            set { _emailadresse = value; }
        }
        private int _standardEmailvorlage;

        public int StandardEmailvorlage
        {
            get { return _standardEmailvorlage; }
            set { _standardEmailvorlage = value; }
        }
        private clRegel[] _regeln;

        /// <summary>
        /// The setter can replace the whole array, for example with loaded rules; a rule missing
        /// from the new array reads as false in Regel.
        /// </summary>
        public clRegel[] Regeln
        {
            get { return _regeln; }
            set { _regeln = value; }
        }

        /// <summary>
        /// Searches the rules in order and returns Checked of the first one whose Name parses to
        /// the enum value, or false if none matches. Regel(RegelNamen.ExchangeMode) looks for Name
        /// "3". A non-numeric Name met before the match makes Conversions.ToInteger throw.
        /// </summary>
        public bool Regel(RegelNamen Name)
        {
            foreach (var item in this.Regeln)
            {
                if (Conversions.ToInteger(item.Name) == (int)Name)
                {
                    return item.Checked;
                }
            }
            return false;
        }
        private bool _autoImport;

        public bool AutoImport
        {
            get { return _autoImport; }
            set { _autoImport = value; }
        }

        private int[] _autoImport_Gruppen;

        public int[] AutoImport_Gruppen
        {
            get { return _autoImport_Gruppen; }
            set { _autoImport_Gruppen = value; }
        }


        private int[] _autoImport_Mitarbeiter;

        public int[] AutoImport_Mitarbeiter
        {
            get { return _autoImport_Mitarbeiter; }
            set { _autoImport_Mitarbeiter = value; }
        }


        private bool _autoResponseSenden;

        public bool AutoResponseSenden
        {
            get { return _autoResponseSenden; }
            set { _autoResponseSenden = value; }
        }

        private int _autoResponseVorlageID;

        public int AutoResponseVorlageID
        {
            get { return _autoResponseVorlageID; }
            set { _autoResponseVorlageID = value; }
        }

        private cl_Mail_Postfach_Ordner[] _ordner;

        public cl_Mail_Postfach_Ordner[] Ordner
        {
            get { return _ordner; }
            set { _ordner = value; }
        }


        /// <summary>
        /// The member names are compared as text with folder captions, so a folder is found only
        /// when it is named exactly "Posteingang", "Postausgang", "Spam" or "Gelöscht".
        /// </summary>
        public enum SpecialFolders
        {
            Posteingang,
            Postausgang,
            Spam,
            Gelöscht
        }

        /// <summary>
        /// Returns the ID of the first folder whose Bezeichnung equals the enum name in a
        /// case-sensitive ordinal match, or 0 when none matches.
        /// </summary>
        public int GetSpecialFolderID(SpecialFolders Welchen)
        {
            foreach (var item in _ordner)
            {
                if (item.Bezeichnung == Welchen.ToString())
                {
                    return item.ID;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reverse lookup: the first folder with this ID gives its caption, otherwise an empty
        /// string; with duplicate IDs the one earliest in the array wins.
        /// </summary>
        public string GetFolderCaption(int ID)
        {
            foreach (var item in _ordner)
            {
                if (item.ID == ID)
                {
                    return item.Bezeichnung;
                }
            }
            return "";
        }


        public bool TLS12
        {
            get { return _tLS12; }
            set { _tLS12 = value; }
        }
        private bool _tLS12;


        public int TicketDefaultArt
        {
            get { return _ticketDefaultArt; }
            set { _ticketDefaultArt = value; }
        }
        private int _ticketDefaultArt;

        public string OAUTH2_ClientID
        {
            get { return _oAUTH2_ClientID; }
            set { _oAUTH2_ClientID = value; }
        }

        public string OAUTH2_TenantID
        {
            get { return _oAUTH2_TenantID; }
            set { _oAUTH2_TenantID = value; }
        }

        private string _oAUTH2_TenantID;
        private string _oAUTH2_ClientID;
    }

}
