/*
 * One folder filter entry that matches either by e-mail address or by subject, with a List
 * property that renders it as a single display line.
 */
namespace TelviMex.Mail
{
    public class cl_Mail_Postfach_Ordner_FilterAdressen
    {
        public int ID
        {
            get { return _iD; }
            set { _iD = value; }
        }
        private int _iD;
        public string Emailadresse
        {
            get { return _emailadresse; }
            set { _emailadresse = value; }
        }

        public string Betreff
        {
            get { return _betreff; }
            set { _betreff = value; }
        }
        private string _betreff;
        private string _emailadresse;
        /// <summary>
        /// The address wins over the subject: with both set, only "E-Mail: …" is shown, and with
        /// neither set, the result is an empty string. Example: an empty Emailadresse with Betreff
        /// "Rechnung" gives "Betreff: Rechnung".
        /// </summary>
        public string List
        {
            get
            {
                if (!string.IsNullOrEmpty(_emailadresse))
                {
                    return "E-Mail: " + _emailadresse;
                }
                else if (!string.IsNullOrEmpty(_betreff))
                {
                    return "Betreff: " + _betreff;
                }
                return "";
            }
        }

    }

}
