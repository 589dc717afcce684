using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SYRINEXMails.Class.SMTP_IMAP
{
    /// <summary>
    /// Prepares the HTML of a mail for sending: images embedded as data: URIs are written to
    /// temporary files, listed in bilder and referenced by cid:file name, as the inline parts
    /// are named.
    /// </summary>
    public class clRTFMail2HTML
    {
        public string html;
        private readonly List<string> bilder;

        public clRTFMail2HTML(ref string html, List<string> bilder)
        {
            this.html = html;
            this.bilder = bilder;
        }

        public void Export()
        {
            html = Regex.Replace(html, @"(<img\b[^>]*?\bsrc\s*=\s*[""'])data:image/(\w+);base64,([^""']+)", m =>
            {
                string pfad = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + m.Groups[2].Value);
                File.WriteAllBytes(pfad, Convert.FromBase64String(m.Groups[3].Value));
                bilder.Add(pfad);
                return m.Groups[1].Value + "cid:" + Path.GetFileName(pfad);
            }, RegexOptions.IgnoreCase);
        }
    }
}
