using TelviMex.Basic;
using TelviMex.Basic.DTO.Settings;
using System;

namespace TelviMex.Core
{
    public class db
    {
        private static datenbank _ticket;
        private static datenbank _fremd;

        public static datenbank Ticket
        {
            get
            {
                if (_ticket == null)
                {
                    _ticket = GetDB();
                }
                return _ticket;
            }
        }

        public static datenbank Fremd
        {
            get
            {
                if (_fremd == null)
                {
                    _fremd = GetDB_Fremd();
                }
                return _fremd;
            }
        }

        public static void Reset()
        {
            _fremd = null;
            _ticket = null;
        }

        private static datenbank GetDB()
        {
            if (PublicSettings.Instance != null && PublicSettings.Instance.SQL != null && PublicSettings.Instance.SQL.db_art != null)
            {

                string db_Art = PublicSettings.Instance.SQL.db_art;
                string db_Connstr = PublicSettings.Instance.SQL.db_connstr;
                return new datenbank(db_Art, db_Connstr);
            }
            else
            {
                throw new Exception("SQL-Einstellungen fehlen!");
            }
        }

        private static datenbank GetDB_Fremd()
        {
            if (PublicSettings.Instance != null && PublicSettings.Instance.SQLAnbindung != null && PublicSettings.Instance.SQLAnbindung.db_art != null)
            {
                if (!String.IsNullOrEmpty(PublicSettings.Instance.SQLAnbindung.db_connstr))
                {
                    string db_Art = PublicSettings.Instance.SQLAnbindung.db_art;
                    string db_Connstr = PublicSettings.Instance.SQLAnbindung.db_connstr;
                    return new datenbank(db_Art, db_Connstr);
                }
                else
                { return null; }
            }
            else
            {
                return null;
            }
        }

        public static datenbank GetDB_Custom(string my_art, string my_connstr)
        {
            return new datenbank(my_art, my_connstr);
        }
    }
}
