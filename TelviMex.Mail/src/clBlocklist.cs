/*
 * Holds one blocklist entry, made of a record ID, a sender string, a comment and a linked address
 * ID, as plain get/set properties with no checks or logic.
 */
namespace TelviMex.Mail
{
    public class clBlocklist
    {
        private int _iD;
        public int ID
        {
            get { return _iD; }
            set { _iD = value; }
        }

        private string _absender;
        public string Absender
        {
            get { return _absender; }
            set { _absender = value; }
        }

        private string _comment;
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        private int _adressID;
        public int AdressID
        {
            get { return _adressID; }
            set { _adressID = value; }
        }
    }

}
