/*
 * Summary record for one mail in a list: database ID, kind (inbox, outbox or spam), sender,
 * recipient, the subject in Bezeichnung, receive time, attachment arrays and the ID of the mail it
 * answers. All members are plain get/set with no checks, and the arrays are handed out by
 * reference, so callers can change their contents.
 */
using System;

namespace TelviMex.Mail
{
    public class cl_MailOverview
    {
        private int _dBID;
        private MailArt _art;
        /// <summary>
        /// HatAnhaenge is stored separately and not derived from Anhaenge, so the two can disagree
        /// unless they are set together.
        /// </summary>
        private bool _hatAnhaenge;
        private DateTime _empfangenAm;
        /// <summary>
        /// Anhaenge starts as null, and NachrichtenHeaderHTML reads its Length, so it must be set,
        /// even to an empty array, before that header is built.
        /// </summary>
        private string[] _anhaenge;
        private string[] _anhaengeNichtVerfuegbar;
        private string _empfaenger;
        private string _absender;
        private string _bezeichnung;
        private string _uID;
        private int _antwortAufMailID;

        /// <summary>
        /// An unset Art reads as Posteingang, because it is the first member with value 0.
        /// </summary>
        public enum MailArt
        {
            Posteingang,
            Postausgang,
            Spam
        }
        public string UID
        {
            get { return _uID; }
            set { _uID = value; }
        }

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set { _bezeichnung = value; }
        }

        public string absender
        {
            get { return _absender; }
            set { _absender = value; }
        }

        public string Empfaenger
        {
            get { return _empfaenger; }
            set { _empfaenger = value; }
        }

        public string[] Anhaenge
        {
            get { return _anhaenge; }
            set { _anhaenge = value; }
        }

        public string[] AnhaengeNichtVerfuegbar
        {
            get { return _anhaengeNichtVerfuegbar; }
            set { _anhaengeNichtVerfuegbar = value; }
        }

        public System.Boolean HatAnhaenge
        {
            get { return _hatAnhaenge; }
            set { _hatAnhaenge = value; }
        }

        public DateTime EmpfangenAm
        {
            get { return _empfangenAm; }
            set { _empfangenAm = value; }
        }

        public MailArt Art
        {
            get { return _art; }
            set { _art = value; }
        }

        public int DBID
        {
            get { return _dBID; }
            set { _dBID = value; }
        }

        public int AntwortAufMailID
        {
            get { return _antwortAufMailID; }
            set { _antwortAufMailID = value; }
        }
    }

}
