// Stand-in for DevExpress WinForms (not on NuGet): an appearance (font, text colour), applied by its owner control.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        private Font font;
        private Color foreColor;

        internal event Action Changed;

        public AppearanceOptions Options { get; } = new AppearanceOptions();

        public Font Font
        {
            get => font;
            set { font = value; Changed?.Invoke(); }
        }

        public Color ForeColor
        {
            get => foreColor;
            set { foreColor = value; Changed?.Invoke(); }
        }
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }
}
