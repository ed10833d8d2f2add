// Stand-in for Aspose.Pdf.ImagePlacementAbsorber, ImagePlacement and XImage (Aspose.PDF is not
// served), over PDFsharp 6.2.4: a placement is one Do of an image XObject in the page content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content.Objects;
using StbImageWriteSharp;

namespace Aspose.Pdf
{
    public sealed class ImagePlacementAbsorber
    {
        public bool IsReadOnlyMode { get; set; }

        public List<ImagePlacement> ImagePlacements { get; } = new List<ImagePlacement>();

        internal void Visit(Page page)
        {
            var xObjects = page.PdfPage.Resources.Elements.GetDictionary("/XObject");
            ContentWalker.Walk(page.Content, (op, ctm) =>
            {
                if (op.OpCode.OpCodeName != OpCodeName.Do || xObjects == null)
                {
                    return;
                }
                var image = xObjects.Elements.GetDictionary(((CName)op.Operands[0]).Name);
                if (image != null && image.Elements.GetName("/Subtype") == "/Image")
                {
                    ImagePlacements.Add(new ImagePlacement(page, op, ctm, new XImage(image), IsReadOnlyMode));
                }
            });
        }
    }

    public sealed class ImagePlacement
    {
        private readonly Page _page;
        private readonly COperator _operator;
        private readonly bool _isReadOnly;

        internal ImagePlacement(Page page, COperator op, XMatrix ctm, XImage image, bool isReadOnly)
        {
            _page = page;
            _operator = op;
            _isReadOnly = isReadOnly;
            Image = image;
            // An image fills the unit square of its matrix; the rectangle bounds that square's corners.
            var corners = new[] { new XPoint(0, 0), new XPoint(1, 0), new XPoint(0, 1), new XPoint(1, 1) }.Select(ctm.Transform).ToArray();
            Rectangle = new Rectangle(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Max(p => p.X), corners.Max(p => p.Y));
            Rotation = ContentWalker.Angle(ctm);
        }

        public Rectangle Rectangle { get; }

        public double Rotation { get; }

        public XImage Image { get; }

        /// <summary>
        /// Takes this Do out of the page content. A placement found in read-only mode can't change it.
        /// </summary>
        public void Hide()
        {
            if (_isReadOnly)
            {
                throw new InvalidOperationException("The placement was found in read-only mode.");
            }
            _page.RemoveOperators(_operator, _operator);
        }
    }

    public sealed class XImage
    {
        private readonly PdfDictionary _image;

        internal XImage(PdfDictionary image)
        {
            _image = image;
        }

        /// <summary>
        /// Writes a DCT image as its JPEG and 8-bit RGB or grey data as a PNG.
        /// </summary>
        public void Save(Stream stream)
        {
            var filter = _image.Elements["/Filter"];
            var filterName = filter is PdfArray filters && filters.Elements.Count == 1 ? filters.Elements[0] : filter;
            if (filterName is PdfName name && name.Value == "/DCTDecode")
            {
                stream.Write(_image.Stream.Value);
                return;
            }
            int components = ColorComponentCount(_image.Elements["/ColorSpace"]);
            if (_image.Elements.GetInteger("/BitsPerComponent") != 8 || components == 0)
            {
                throw new InvalidOperationException("Only JPEG images and 8-bit RGB or grey images can be saved.");
            }
            new ImageWriter().WritePng(
                _image.Stream.UnfilteredValue,
                _image.Elements.GetInteger("/Width"),
                _image.Elements.GetInteger("/Height"),
                components == 3 ? ColorComponents.RedGreenBlue : ColorComponents.Grey,
                stream);
        }

        /// <summary>
        /// 3 for RGB, 1 for grey, 0 for any other colour space.
        /// </summary>
        private static int ColorComponentCount(PdfItem colorSpace)
        {
            if (colorSpace is PdfReference reference)
            {
                colorSpace = reference.Value;
            }
            if (colorSpace is PdfArray array && array.Elements.GetName(0) == "/ICCBased")
            {
                int count = array.Elements.GetDictionary(1)?.Elements.GetInteger("/N") ?? 0;
                return count == 3 || count == 1 ? count : 0;
            }
            return (colorSpace as PdfName)?.Value switch
            {
                "/DeviceRGB" => 3,
                "/DeviceGray" => 1,
                _ => 0
            };
        }
    }
}
