/*
 * One mailbox rule: Name holds the rule's numeric key as text, Bezeichnung its display text and
 * Checked whether it is on; _name backs Name and _bezeichnung backs Bezeichnung, despite the order
 * of declaration.
 */
namespace TelviMex.Mail
{
    public class clRegel
    {
        private string _name;
        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set { _bezeichnung = value; }
        }

        private bool _checked;
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _bezeichnung;
    }
}
