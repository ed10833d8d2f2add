// Stand-in for Aspose.Pdf.Stamp, TextStamp, ImageStamp, the alignments and Color (Aspose.PDF is not
// served). Page.AddStamp draws them with PDFsharp 6.2.4's XGraphics.
using System;
using System.Text.RegularExpressions;
using Aspose.Pdf.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;

namespace Aspose.Pdf
{
    /// <summary>
    /// Stamps here measure themselves and paint straight onto a PDFsharp XGraphics: a text stamp
    /// draws its string in the TextState's font and colour, and an image stamp draws through
    /// DrawImage and then splices a graphics state carrying its opacity into the content just
    /// written.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }

    public abstract class Stamp
    {
        public double Opacity { get; set; } = 1;

        /// <summary>
        /// True puts the stamp under the page content.
        /// </summary>
        public bool Background { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Center;
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }

        /// <summary>
        /// Degrees counterclockwise about the stamp's centre.
        /// </summary>
        public double RotateAngle { get; set; }

        internal abstract XSize Measure(XGraphics gfx);

        internal abstract void Draw(XGraphics gfx, XRect bounds);
    }

    public sealed class TextStamp : Stamp
    {
        private readonly string _value;
        private readonly TextState _textState;

        public TextStamp(string value, TextState textState)
        {
            _value = value;
            _textState = textState;
        }

        internal override XSize Measure(XGraphics gfx)
        {
            return gfx.MeasureString(_value, CreateFont());
        }

        internal override void Draw(XGraphics gfx, XRect bounds)
        {
            var brush = new XSolidBrush(_textState.ForegroundColor.ToXColor(Opacity));
            gfx.DrawString(_value, CreateFont(), brush, bounds, XStringFormats.TopLeft);
        }

        private XFont CreateFont()
        {
            var style = _textState.FontStyle switch
            {
                FontStyles.Bold => XFontStyleEx.Bold,
                FontStyles.Italic => XFontStyleEx.Italic,
                FontStyles.Bold | FontStyles.Italic => XFontStyleEx.BoldItalic,
                _ => XFontStyleEx.Regular
            };
            return new XFont(_textState.Font.FamilyName, _textState.FontSize, style);
        }
    }

    public sealed class ImageStamp : Stamp
    {
        private readonly PdfSharp.Drawing.XImage _image;

        /// <summary>
        /// Width and Height start at the image's size in points.
        /// </summary>
        public ImageStamp(string fileName)
        {
            _image = PdfSharp.Drawing.XImage.FromFile(fileName);
            Width = _image.PointWidth;
            Height = _image.PointHeight;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        internal override XSize Measure(XGraphics gfx)
        {
            return new XSize(Width, Height);
        }

        internal override void Draw(XGraphics gfx, XRect bounds)
        {
            var content = gfx.Internals.ContentStringBuilder;
            int start = content.Length;
            gfx.DrawImage(_image, bounds);
            // XGraphics paints images opaque. A graphics state with the stamp's opacity is set just
            // before the "q ... cm /Name Do Q" that paints the image.
            var document = gfx.PdfPage.Owner;
            var state = new PdfExtGState(document) { NonStrokeAlpha = Opacity, StrokeAlpha = Opacity };
            document.Internals.AddObject(state);
            string stateName = gfx.PdfPage.Resources.AddExtGState(state);
            var painted = Regex.Match(content.ToString(start, content.Length - start), @"q [^q]* Do Q\s*$");
            content.Insert(start + painted.Index, stateName + " gs\n");
        }
    }

    public sealed class Color
    {
        private readonly double _red;
        private readonly double _green;
        private readonly double _blue;

        private Color(double red, double green, double blue)
        {
            _red = red;
            _green = green;
            _blue = blue;
        }

        public static Color Black => FromRgb(0, 0, 0);

        /// <summary>
        /// This stub defines only Black and DarkRed, whereas Aspose.Pdf.Color has many more named
        /// colours.
        /// </summary>
        public static Color DarkRed => FromRgb(139 / 255.0, 0, 0);

        /// <summary>
        /// Each component runs from 0 to 1.
        /// </summary>
        public static Color FromRgb(double r, double g, double b)
        {
            return new Color(r, g, b);
        }

        internal XColor ToXColor(double opacity)
        {
            return XColor.FromArgb(ToByte(opacity), ToByte(_red), ToByte(_green), ToByte(_blue));
        }

        private static int ToByte(double value)
        {
            return (int)Math.Round(Math.Clamp(value, 0, 1) * 255);
        }
    }
}
