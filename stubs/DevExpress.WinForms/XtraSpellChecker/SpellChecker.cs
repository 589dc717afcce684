// Stand-in for DevExpress WinForms (not on NuGet): the spell checker's settings, kept; the stand-in checks nothing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraSpellChecker
{
    public class SpellChecker : Component
    {
        private readonly Dictionary<Control, OptionsSpelling> options = new Dictionary<Control, OptionsSpelling>();

        public SpellChecker(IContainer container)
        {
            container.Add(this);
        }

        public CultureInfo Culture { get; set; }
        public bool LoadOnDemand { get; set; }
        public OptionsSpelling OptionsSpelling { get; } = new OptionsSpelling();
        public Control ParentContainer { get; set; }
        public SpellCheckMode SpellCheckMode { get; set; }

        public void SetSpellCheckerOptions(Control control, OptionsSpelling spelling) => options[control] = spelling;
    }

    public class OptionsSpelling
    {
        public DefaultBoolean CheckFromCursorPos { get; set; }
    }

    public enum SpellCheckMode
    {
        OnDemand,
        AsYouType
    }
}
