// Stand-in for DevExpress WinForms (not on NuGet): named vector images.
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Utils.Svg;

namespace DevExpress.Utils
{
    public class SvgImageCollection : Component, ISupportInitialize
    {
        private readonly Dictionary<string, SvgImage> images = new Dictionary<string, SvgImage>();

        public SvgImageCollection(IContainer container)
        {
            container.Add(this);
        }

        public SvgImage this[string key] => images[key];

        public void Add(string key, SvgImage image) => images[key] = image;

        public void BeginInit() { }

        public void EndInit() { }
    }
}
