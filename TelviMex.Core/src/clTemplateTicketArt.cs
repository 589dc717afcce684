/*
 * Holds one ticket-type row as a plain mutable container: each public property reads and writes
 * its own private backing field, with no validation, no change notification and no defaults beyond
 * the zero and null values of the field types.
 */
namespace TelviMex.Core
{
    public class clTemplateTicketArt
    {
        /// <summary>
        /// Nothing in this class keeps these fields consistent with one another; callers set each
        /// one independently through its property.
        /// </summary>
        private int _einheit;
        private int _intervall;
        private string _artikelBezeichnung;
        private int _artikelID;
        private int _sort;
        private int _parent;
        private double _preis;
        private int _berechnen;
        private string _bezeichnung;
        private int _iD;

        public int ID { get => _iD; set => _iD = value; }
        public string Bezeichnung { get => _bezeichnung; set => _bezeichnung = value; }
        public int Berechnen { get => _berechnen; set => _berechnen = value; }
        public double Preis { get => _preis; set => _preis = value; }
        public int Parent { get => _parent; set => _parent = value; }
        public int Sort { get => _sort; set => _sort = value; }
        public int ArtikelID { get => _artikelID; set => _artikelID = value; }
        public string ArtikelBezeichnung { get => _artikelBezeichnung; set => _artikelBezeichnung = value; }
        public int Intervall { get => _intervall; set => _intervall = value; }
        public int Einheit { get => _einheit; set => _einheit = value; }
    }
}
