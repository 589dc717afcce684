using System.Collections.Generic;

namespace TelviMex.Core.Verbindungen.Model
{
    /// <summary>
    /// One entry of an address's connection tree (Art 0 folder, Art 1 connection). Every setter
    /// that really changes a value notes the property in Changes, which SaveChanges reads.
    /// </summary>
    public class mVerbindungenListe
    {
        private int _iD;
        private int _art;
        private int _adresseID;
        private string _bezeichnung;
        private string _inhalt;
        private int _sort;
        private int? _parent;

        /// <summary>
        /// Changes is never cleared by this class, so entries build up until the owner resets it.
        /// </summary>
        public List<string> Changes { get; } = new List<string>();

        public int ID
        {
            get => _iD;
            // Assigning ID while loading also records a change, so loaded objects start with a
            // filled Changes list.
            set { if (_iD != value) { _iD = value; Geaendert(nameof(ID)); } }
        }

        public int Art
        {
            get => _art;
            set { if (_art != value) { _art = value; Geaendert(nameof(Art)); } }
        }

        public int AdresseID
        {
            get => _adresseID;
            set { if (_adresseID != value) { _adresseID = value; Geaendert(nameof(AdresseID)); } }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            // Null and empty count as equal, so switching between them records no change.
            set { if ((_bezeichnung ?? "") != (value ?? "")) { _bezeichnung = value; Geaendert(nameof(Bezeichnung)); } }
        }

        public string Inhalt
        {
            get => _inhalt;
            set { if ((_inhalt ?? "") != (value ?? "")) { _inhalt = value; Geaendert(nameof(Inhalt)); } }
        }

        public int Sort
        {
            get => _sort;
            set { if (_sort != value) { _sort = value; Geaendert(nameof(Sort)); } }
        }

        public int? Parent
        {
            get => _parent;
            set { if (_parent != value) { _parent = value; Geaendert(nameof(Parent)); } }
        }

        private void Geaendert(string eigenschaft)
        {
            // Each property is listed once, however often it changes.
            if (!Changes.Contains(eigenschaft))
                Changes.Add(eigenschaft);
        }
    }
}
