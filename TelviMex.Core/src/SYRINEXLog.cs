/*
 * Appends error and status entries to a per-user, per-day file under Log in the application folder
 * and, for errors, raises the static FehlerAufgetreten event. The two exception overloads format
 * message and stack trace, or "Unbekannter Fehler" for a null exception, and funnel into the
 * string overload, which does all the writing and swallows every exception.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace TelviMex.Core
{

    public class SYRINEXLog
    {

        public delegate void FehlerAufgetretenEventHandler(string FehlerText, string Fehlerort);

        public static event FehlerAufgetretenEventHandler FehlerAufgetreten;


        /// <summary>
        /// liest die aktuelle Ex und schreibt die raus
        /// </summary>
        public static void Write(Exception ex, object Herkunft)
        {
            if (ex != null)
            {
               
                Write((ex.Message + Environment.NewLine) + ex.StackTrace, Herkunft, true);
            }
            else
            {
                Write("Unbekannter Fehler", Herkunft, true);
            }
        }

        /// <summary>
        /// The member name is passed on as the Herkunft object, so the entry and the event carry
        /// the runtime type name of that string.
        /// </summary>
        public static void Write(Exception ex, [CallerMemberName] string memberName = null)
        {
            if (ex != null)
            {
                Write(ex.Message + Environment.NewLine + ex.StackTrace, memberName);
            }
            else
            {
                Write("Unbekannter Fehler", memberName);
            }
         }

        public static void Write(string txt, object Herkunft, bool Fehler = true)
        {
            try
            {
                string Datei = Environment.UserName + "_" + DateTime.Now.ToString("dd_MM_yyyy") + "_Ticket.log";

                string Pfad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

                if (!Directory.Exists(Pfad))
                    Directory.CreateDirectory(Pfad);
                Pfad = Path.Combine(Pfad, Datei);
                FileStream fs;
                if (File.Exists(Pfad))
                {
                    fs = new FileStream(Pfad, FileMode.Append);
                }
                else
                {
                    fs = new FileStream(Pfad, FileMode.Create);
                }

                var w = new StreamWriter(fs);
                // Each entry is three lines or more: timestamp, type name of Herkunft, then the
                // text.
                w.Write($"{DateTime.Now}{Environment.NewLine}{Herkunft.GetType().Name}{Environment.NewLine}{txt}{Environment.NewLine}");
                w.Close();
                fs.Close();

                if (Fehler == true)
                {
                    // Subscribers get the same text and type name; the event fires after the file
                    // is closed, and anything they throw is swallowed by the catch below.
                    if (SYRINEXLog.FehlerAufgetreten != null)
                        SYRINEXLog.FehlerAufgetreten(txt, Herkunft.GetType().Name);
                }
            } catch(Exception ex)
            {

            }
        }
    }
}
