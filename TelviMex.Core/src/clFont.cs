/*
 * Keeps the default font and color in the PublicSettings singleton and applies the stored font to
 * a RichEditDocumentServer document.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using DevExpress.XtraRichEdit;

using TelviMex.Basic;
using TelviMex.Basic.DTO.Settings;

namespace TelviMex.Core
{
    public class clFont
    {
        public static void Save(Font f, Color c)
        {
            PublicSettings.Instance.DefaultFont = SerializableFont.FromFont(f, c);
            PublicSettings.Instance.SaveSettings();
        }

        public static Font Load(ref Color c)
        {
            try
            {

                // Any failure while rebuilding the font, including having no stored font, ends in
                // null.
                return PublicSettings.Instance.DefaultFont.FromSerializableFont();

            }
            catch (Exception ex)
            {

            }
            return null;
        }

        public static void SetFontToRichEdit(RichEditDocumentServer rec)
        {
            // Only the family name and size are applied as the document defaults.
            rec.Document.DefaultCharacterProperties.FontName = PublicSettings.Instance.DefaultFont.FamilyName;
            rec.Document.DefaultCharacterProperties.FontSize = PublicSettings.Instance.DefaultFont.Size;
        }
    }
}
