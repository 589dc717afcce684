// Stand-in for the WebView2 WinForms control (its browser runtime, Edge, is not on this system): a plain control
// that takes the address to show (Source) and shows it as text.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private Uri source;

        public bool AllowExternalDrop { get; set; }

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public double ZoomFactor { get; set; } = 1;

        public Color DefaultBackgroundColor
        {
            get => BackColor;
            set => BackColor = value;
        }

        public Uri Source
        {
            get => source;
            set
            {
                source = value;
                Invalidate();
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, source?.AbsoluteUri ?? "", Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        }
    }

    public class CoreWebView2CreationProperties
    {
    }
}
