using System;
using System.Drawing;

namespace TelviMex.Basic.Helper
{
    public static class ScaleDPI
    {
        /// <summary>
        /// A vertical distance in pixels at 96 DPI, scaled to the screen's DPI.
        /// </summary>
        public static int ScaleVertical(int value)
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)Math.Round(value * graphics.DpiY / 96f);
            }
        }
    }
}
