/*
 * Holds the print options for a ticket: four on/off flags and the path of a print form. Each
 * setter stores the new value and raises a change notification through the ModelBase base class
 * only when the value differs from the stored one. Writing the same value again therefore leaves
 * listeners undisturbed.
 */
using TelviMex.Core.Models;

namespace TelviMex.Core
{
    public class clTemplateTicketDruck : ModelBase
    {
        private bool _alleArbeitschritte;
        private string _druckformularPfad;
        private bool _taetigkeiten;
        private bool _texte;
        private bool _zeiten;

        public bool Zeiten
        {
            get => _zeiten;
            set
            {
                if (_zeiten != value)
                {
                    _zeiten = value;
                    // The notification carries the property name, not the field name, so bindings
                    // to Zeiten are the ones told to refresh.
                    RaisePropertyChanged(nameof(Zeiten));
                }
            }
        }

        public bool Texte
        {
            get => _texte;
            set
            {
                if (_texte != value)
                {
                    _texte = value;
                    RaisePropertyChanged(nameof(Texte));
                }
            }
        }

        public bool Taetigkeiten
        {
            get => _taetigkeiten;
            set
            {
                if (_taetigkeiten != value)
                {

                    _taetigkeiten = value;
                    RaisePropertyChanged(nameof(Taetigkeiten));
                }
            }
        }

        public string DruckformularPfad
        {
            get => _druckformularPfad;
            set
            {
                // Null and empty count as the same path here. Setting "" over null, or null over
                // "", neither stores the value nor raises a notification, so the field keeps
                // whichever of the two it already had.
                if ((_druckformularPfad ?? "") != (value ?? ""))
                {

                    _druckformularPfad = value;
                    RaisePropertyChanged(nameof(DruckformularPfad));
                }
            }
        }

        public bool AlleArbeitsschritte
        {
            get => _alleArbeitschritte;
            set
            {
                if (_alleArbeitschritte != value)
                {
                    _alleArbeitschritte = value;
                    RaisePropertyChanged(nameof(AlleArbeitsschritte));
                }
            }
        }
    }
}
