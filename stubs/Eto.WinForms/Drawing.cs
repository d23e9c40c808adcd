// Stand-in for Eto's Windows Forms platform: fonts, bitmaps and icons on System.Drawing.
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using sd = System.Drawing;

namespace Eto.WinForms
{
    public class FontHandler : WidgetHandler<sd.Font, Font>, Font.IHandler
    {
        /// <summary>
        /// The system font's family at the given size, in points of 72 an inch, one a pixel, as on
        /// macOS: the sizes MainDialog gives systems other than Windows fit its layout so.
        /// </summary>
        public void Create(SystemFont systemFont, float? size, FontDecoration decoration)
        {
            // This stub ignores both the systemFont value and the decoration, so every system font
            // is the default family; Eto's handler chooses the font by the SystemFont value.
            sd.Font systemDefault = sd.SystemFonts.DefaultFont;
            Control = new sd.Font(systemDefault.FontFamily, size ?? systemDefault.Size, sd.GraphicsUnit.Pixel);
        }

        /// <summary>
        /// The other constructors and every font metric throw in this stub, whereas Eto's font
        /// handler supports them.
        /// </summary>
        public void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration) { throw new NotSupportedException(); }
        public void Create(FontTypeface typeface, float size, FontDecoration decoration) { throw new NotSupportedException(); }
        public SizeF MeasureString(string text) { throw new NotSupportedException(); }
        public float XHeight { get { throw new NotSupportedException(); } }
        public float Ascent { get { throw new NotSupportedException(); } }
        public float Descent { get { throw new NotSupportedException(); } }
        public float LineHeight { get { throw new NotSupportedException(); } }
        public float Leading { get { throw new NotSupportedException(); } }
        public float Baseline { get { throw new NotSupportedException(); } }
        public float UnderlinePosition { get { throw new NotSupportedException(); } }
        public float UnderlineThickness { get { throw new NotSupportedException(); } }
        public float Size { get { throw new NotSupportedException(); } }
        public string FamilyName { get { throw new NotSupportedException(); } }
        public FontStyle FontStyle { get { throw new NotSupportedException(); } }
        public FontDecoration FontDecoration { get { throw new NotSupportedException(); } }
        public FontFamily Family { get { throw new NotSupportedException(); } }
        public FontTypeface Typeface { get { throw new NotSupportedException(); } }
    }

    public class BitmapHandler : WidgetHandler<sd.Bitmap, Bitmap>, Bitmap.IHandler
    {
        public void Create(Stream stream)
        {
            Control = new sd.Bitmap(stream);
        }

        /// <summary>
        /// In this stub a bitmap can only be made from a stream; loading by file name, creating,
        /// saving, cloning, locking and Size throw, unlike Eto.
        /// </summary>
        public void Create(string fileName) { throw new NotSupportedException(); }
        public void Create(int width, int height, PixelFormat pixelFormat) { throw new NotSupportedException(); }
        public void Create(int width, int height, Graphics graphics) { throw new NotSupportedException(); }
        public void Create(Image image, int width, int height, ImageInterpolation interpolation) { throw new NotSupportedException(); }
        public void Save(Stream stream, ImageFormat format) { throw new NotSupportedException(); }
        public void Save(string fileName, ImageFormat format) { throw new NotSupportedException(); }
        public Bitmap Clone(Rectangle? rectangle) { throw new NotSupportedException(); }
        public Color GetPixel(int x, int y) { throw new NotSupportedException(); }
        public BitmapData Lock() { throw new NotSupportedException(); }
        public void Unlock(BitmapData bitmapData) { throw new NotSupportedException(); }
        public Size Size { get { throw new NotSupportedException(); } }
    }

    public class IconHandler : WidgetHandler<sd.Icon, Icon>, Icon.IHandler
    {
        public void Create(Stream stream)
        {
            Control = new sd.Icon(stream);
        }

        public void Create(string fileName) { throw new NotSupportedException(); }
        public void Create(IEnumerable<IconFrame> frames) { throw new NotSupportedException(); }
        public IEnumerable<IconFrame> Frames { get { throw new NotSupportedException(); } }
        public Size Size { get { throw new NotSupportedException(); } }
    }
}
