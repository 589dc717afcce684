using System.Drawing;

namespace TelviMex.Basic.DTO.Settings
{
    /// <summary>
    /// Holds a font as plain values so it can be serialized.
    /// </summary>
    public class SerializableFont
    {
        public string FamilyName { get; set; }
        public float Size { get; set; }
        public FontStyle Style { get; set; }
        public int ColorArgb { get; set; }

        public static SerializableFont FromFont(Font font, Color color)
        {
            return new SerializableFont { FamilyName = font.FontFamily.Name, Size = font.Size, Style = font.Style, ColorArgb = color.ToArgb() };
        }

        /// <summary>
        /// The colour is not applied here; ColorArgb has to be read separately.
        /// </summary>
        public Font FromSerializableFont()
        {
            return new Font(FamilyName, Size, Style);
        }
    }
}
