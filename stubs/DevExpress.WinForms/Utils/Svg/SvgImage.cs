// Stand-in for DevExpress WinForms (not on NuGet): a vector image, kept as its SVG text (the stand-in draws none);
// resources give it as that text.
using System;
using System.ComponentModel;
using System.Globalization;

namespace DevExpress.Utils.Svg
{
    [TypeConverter(typeof(SvgImageConverter))]
    public class SvgImage
    {
        public SvgImage(string svg)
        {
            Svg = svg;
        }

        public string Svg { get; }
    }

    public class SvgImageConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => new SvgImage((string)value);
    }
}
