using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TelviMex.Basic.Helper
{
    internal class SYRINEXLog
    {
        public static async Task WriteAsync(Exception ex, object herkunft)
        {
            if (ex != null)
                await SYRINEXLog.WriteAsync(ex.Message + Environment.NewLine + ex.StackTrace, herkunft);
            else
                await SYRINEXLog.WriteAsync("Unbekannter Fehler", herkunft);
        }

        /// <summary>
        /// Here the member name of the caller is filled in by the compiler and used as the source.
        /// </summary>
        public static async Task WriteAsync(Exception ex, [CallerMemberName] string memberName = null)
        {
            if (ex != null)
                await SYRINEXLog.WriteAsync(ex.Message + Environment.NewLine + ex.StackTrace, memberName);
            else
                await SYRINEXLog.WriteAsync("Unbekannter Fehler", memberName);
        }

        public static event Action<string, string> FehlerAufgetreten;

        /// <summary>
        /// Writes a message into the log-file in the Log folder of the application
        /// Event that returns, when an error has happend (fehler=true)
        /// </summary>
        /// <param name="txt">Text to write into the log</param>
        /// <param name="herkunft">Object that fired the event</param>
        /// <param name="fehler">True -> Write and Fire event; False -> Just write</param>
        public static async Task WriteAsync(string txt, object herkunft, bool fehler = true)
        {
            try
            {
                // A string source is used as given; any other object is logged by its type name,
                // and a null source throws into the catch.
                var herkunftName = herkunft as string ?? herkunft.GetType().Name;
                // One file per user per day; the date is day, month and year joined by underscores
                // in every culture, so the name holds no path separator.
                var filename = Environment.UserName + "_" + DateTime.Now.ToString("dd_MM_yyyy") + "_Ticket.log";
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                path = Path.Combine(path, filename);

                var mode = File.Exists(path) ? FileMode.Append : FileMode.Create;

                // FileShare.None makes parallel writes to the same file fail, and those entries
                // are lost silently.
                using (FileStream fs = new FileStream(path, mode, FileAccess.Write, FileShare.None, 4096, true))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    
                    await  sw.WriteAsync($"{DateTime.Now}{Environment.NewLine}" +
                        $"{herkunftName}{Environment.NewLine}" +
                        $"{txt}{Environment.NewLine}");
                }

                if (fehler)
                {
                    // Raised only after the write has succeeded, and only when fehler is true.
                    FehlerAufgetreten?.Invoke(txt, herkunftName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
