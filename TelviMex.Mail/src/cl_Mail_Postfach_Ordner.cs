/*
 * One mailbox folder with an ID, a caption, a sort key and an array of filter entries. The caption
 * is also the lookup key for special folders in cl_Mail_Postfach.GetSpecialFolderID, so renaming a
 * special folder hides it from that lookup.
 */
namespace TelviMex.Mail
{
    public class cl_Mail_Postfach_Ordner
    {
        private int _sort;
        public int ID
        {
            get { return _iD; }
            set { _iD = value; }
        }

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set { _bezeichnung = value; }
        }

        public int Sort
        {
            get { return _sort; }
            set { _sort = value; }
        }

        private cl_Mail_Postfach_Ordner_FilterAdressen[] _e_Mail_Filter;

        public cl_Mail_Postfach_Ordner_FilterAdressen[] E_Mail_Filter
        {
            get { return _e_Mail_Filter; }
            set { _e_Mail_Filter = value; }
        }
        private string _bezeichnung;
        private int _iD;
    }

}
