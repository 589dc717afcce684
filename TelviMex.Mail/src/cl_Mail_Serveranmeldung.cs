/*
 * Login data for one mail server (host, user, password, port and the SSL and STARTTLS switches)
 * stored as plain properties with no validation. cl_Mail_Postfach holds one instance for incoming
 * mail and one for outgoing mail.
 */
namespace TelviMex.Mail
{
    public class cl_Mail_Serveranmeldung
    {

        private string _server;

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }


        private string _benutzer;
        public string Benutzer
        {
            get { return _benutzer; }
            set { _benutzer = value; }
        }

        private string _passwort;

        public string Passwort
        {
            get { return _passwort; }
            set { _passwort = value; }
        }

        /// <summary>
        /// SSL and STARTTLS are independent flags, and nothing in this class ties one to the other.
        /// </summary>
        private bool _sSL;

        public bool SSL
        {
            get { return _sSL; }
            set { _sSL = value; }
        }
        /// <summary>
        /// Port stays 0 until set; nothing here derives a port from SSL or STARTTLS.
        /// </summary>
        private int _port;

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        private bool _sTARTTLS;

        public bool STARTTLS
        {
            get { return _sTARTTLS; }
            set { _sTARTTLS = value; }
        }
    }

}
