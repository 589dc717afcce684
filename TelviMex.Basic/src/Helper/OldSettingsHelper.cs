using TelviMex.Basic.Daten;

namespace TelviMex.Basic.Helper
{
    /// <summary>
    /// Liest die alte Einstellungen.ini; Sektionen und Schlüssel heißen wie die Gruppen und Felder der Einstellungen.
    /// </summary>
    public class OldSettingsHelper
    {
        private readonly INIFileOldVersion ini;

        public OldSettingsHelper(string iniPath)
        {
            ini = new INIFileOldVersion { Pfad = iniPath };
        }

        /// <summary>
        /// Reads only the Allgemein, AnhaengePfad, SQL and SQLAnbindung sections; no other group is
        /// filled from the ini.
        /// </summary>
        public PublicSettings LoadSettingsFromIniV2()
        {
            var settings = new PublicSettings();
            settings.Allgemein.TicketNr = ini.WertLesen("Allgemein", "TicketNr");
            // A missing value or anything that is not a valid bool yields false.
            settings.Allgemein.ParlamentMOD = bool.TryParse(ini.WertLesen("Allgemein", "ParlamentMOD"), out bool parlamentMOD) && parlamentMOD;
            settings.AnhaengePfad.Pfad = ini.WertLesen("AnhaengePfad", "Pfad");
            settings.SQL.db_art = ini.WertLesen("SQL", "db_art");
            settings.SQL.db_connstr = ini.WertLesen("SQL", "db_connstr");
            settings.SQLAnbindung.db_art = ini.WertLesen("SQLAnbindung", "db_art");
            settings.SQLAnbindung.db_connstr = ini.WertLesen("SQLAnbindung", "db_connstr");
            return settings;
        }
    }
}
