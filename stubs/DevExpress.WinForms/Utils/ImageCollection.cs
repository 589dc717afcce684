// Stand-in for DevExpress WinForms (not on NuGet): a list of bitmaps, filled from a resource stream that holds
// them as Base64 PNGs separated by white space.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DevExpress.Utils
{
    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection(IContainer container)
        {
            container.Add(this);
        }

        public ImageCollectionImages Images { get; } = new ImageCollectionImages();

        public ImageCollectionStreamer ImageStream
        {
            get => new ImageCollectionStreamer(Images.ToArray());
            set { Images.Clear(); Images.AddRange(value.Images); }
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class ImageCollectionImages : List<Image>
    {
        public Dictionary<string, int> Keys { get; } = new Dictionary<string, int>();

        public void SetKeyName(int index, string name) => Keys[name] = index;
    }

    [TypeConverter(typeof(ImageCollectionStreamerConverter))]
    public class ImageCollectionStreamer
    {
        public ImageCollectionStreamer(Image[] images)
        {
            Images = images;
        }

        public Image[] Images { get; }
    }

    public class ImageCollectionStreamerConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var images = ((string)value).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return new ImageCollectionStreamer(images.Select(png => Image.FromStream(new MemoryStream(Convert.FromBase64String(png)))).ToArray());
        }
    }
}
