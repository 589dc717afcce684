/*
 * Holds the ticket report settings as change-notifying properties and stores them as XML in
 * Einstellungen/Ticketbericht.xml under the application folder. Load returns a fresh default
 * instance when the file is missing or cannot be read, so callers always get an object, and Save
 * writes the current public properties back over the file. Each setter returns early on an equal
 * value and only otherwise calls RaisePropertyChanged with the property name.
 */
using System;
using Microsoft.VisualBasic;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace TelviMex.Core
{
    using TelviMex.Core.Models;

    public class clEinstellungenTicketbericht: ModelBase
    {

        /// <summary>
        /// XmlSerializer stores enum values by member name, so renaming a member makes saved files
        /// fail to load and fall back to defaults.
        /// </summary>
        public enum Zeitraeume
        {
            Heute = 0,
            Woche = 1,
            Monat = 2,
            frei = 3
        }

        private string _betreff;
        private int _emailVorlage;
        private DateTime _freiEnde;
        private DateTime _freiStart;
        private bool _einstellbarProArt;
        private bool _einstellbarProTicket;
        private int _postfachID;
        private Zeitraeume _zeitraum;

        /// <summary>
        /// Resolved once per process from the application base directory.
        /// </summary>
        private static string Einstellungen = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Einstellungen", "Ticketbericht.xml");


        public static clEinstellungenTicketbericht Load()
        {
            if (File.Exists(Einstellungen))
            {
                try
                {
                    // XmlSerializer needs the public parameterless constructor and fills only
                    // public read-write properties, so the private fields are set through the
                    // setters.
                    var serializer = new XmlSerializer(typeof(clEinstellungenTicketbericht));
                    var fs = new FileStream(Einstellungen, FileMode.Open);
                    var xfs = XmlReader.Create(fs);
                    var result = (clEinstellungenTicketbericht)serializer.Deserialize(xfs);
                    fs.Close();
                    return result;
                }
                catch (Exception ex)
                {
                    // The error is logged with a throwaway instance as Herkunft so the log shows
                    // this class name; the caller still receives defaults.
                    SYRINEXLog.Write(ex.Message, new clEinstellungenTicketbericht());
                }
                return new clEinstellungenTicketbericht();
            }
            else
            {
                return new clEinstellungenTicketbericht();
            }
        }

        public void Save()
        {
            var serializer = new XmlSerializer(typeof(clEinstellungenTicketbericht));
            // Creates the Einstellungen folder first, because StreamWriter does not create missing
            // directories; an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(Einstellungen));
            TextWriter tw = new StreamWriter(Einstellungen);
            serializer.Serialize(tw, this);
            tw.Close();
        }


        /// <summary>
        /// Defaults to Heute, the enum value 0, on a new or default-loaded instance.
        /// </summary>
        public Zeitraeume Zeitraum
        {
            get =>  _zeitraum; 

            set
            {
                if (_zeitraum == value)
                    return;
                _zeitraum = value;
                RaisePropertyChanged("Zeitraum");
            }
        }


        public int PostfachID
        {
            get =>  _postfachID; 

            set
            {
                if (_postfachID.Equals(value))
                    return;
                _postfachID = value;
                RaisePropertyChanged("PostfachID");
            }
        }


        public bool EinstellbarProTicket
        {
            get =>  _einstellbarProTicket; 

            set
            {
                if (_einstellbarProTicket == value)
                    return;
                _einstellbarProTicket = value;
                RaisePropertyChanged("EinstellbarProTicket");
            }
        }


        public bool EinstellbarProArt
        {
            get =>  _einstellbarProArt; 

            set
            {
                if (_einstellbarProArt == value)
                    return;
                _einstellbarProArt = value;
                RaisePropertyChanged("EinstellbarProArt");
            }
        }


        public DateTime FreiStart
        {
            get =>  _freiStart; 

            set
            {
                if (_freiStart == value)
                    return;
                _freiStart = value;
                RaisePropertyChanged("FreiStart");
            }
        }


        public DateTime FreiEnde
        {
            get =>  _freiEnde; 

            set
            {
                if (_freiEnde == value)
                    return;
                _freiEnde = value;
                RaisePropertyChanged("FreiEnde");
            }
        }


        public int EmailVorlage
        {
            get =>  _emailVorlage; 

            set
            {
                if (_emailVorlage.Equals(value))
                    return;
                _emailVorlage = value;
                RaisePropertyChanged("EmailVorlage");
            }
        }


        public string Betreff
        {
            get =>  _betreff; 

            set
            {
                // Null and empty text count as equal here, so switching between them keeps the old
                // value and raises no notification.
                if ((_betreff ?? "") == (value ?? ""))
                    return;
                _betreff = value;
                RaisePropertyChanged("Betreff");
            }
        }
    }
}
