using System.Globalization;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace Document_Viewer.Tests
{
    /// <summary>
    /// Writes and reads the tests' PDFs with PDFsharp.
    /// </summary>
    internal static class TestPdf
    {
        /// <summary>
        /// One 612 x 792 page with the given content. Each name in images is an 8 x 8 RGB image
        /// XObject, and /F1 is Helvetica.
        /// </summary>
        internal static void Write(string path, string content, string[] images, string userPassword = null, string ownerPassword = null)
        {
            var document = new PdfDocument();
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(612);
            page.Height = XUnit.FromPoint(792);
            var xObjects = new PdfDictionary(document);
            foreach (var name in images)
            {
                var image = new PdfDictionary(document);
                image.Elements.SetName("/Type", "/XObject");
                image.Elements.SetName("/Subtype", "/Image");
                image.Elements.SetInteger("/Width", 8);
                image.Elements.SetInteger("/Height", 8);
                image.Elements.SetInteger("/BitsPerComponent", 8);
                image.Elements.SetName("/ColorSpace", "/DeviceRGB");
                image.CreateStream(Enumerable.Repeat((byte)name.Length, 8 * 8 * 3).ToArray());
                document.Internals.AddObject(image);
                xObjects.Elements.SetReference(name, image);
            }
            var font = new PdfDictionary(document);
            font.Elements.SetName("/Type", "/Font");
            font.Elements.SetName("/Subtype", "/Type1");
            font.Elements.SetName("/BaseFont", "/Helvetica");
            var fonts = new PdfDictionary(document);
            fonts.Elements["/F1"] = font;
            page.Resources.Elements["/XObject"] = xObjects;
            page.Resources.Elements["/Font"] = fonts;
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(content));
            if (userPassword != null)
            {
                document.SecuritySettings.UserPassword = userPassword;
                document.SecuritySettings.OwnerPassword = ownerPassword ?? userPassword;
            }
            document.Save(path);
        }

        /// <summary>
        /// Paints image name at size width x height, centred on (centreX, centreY) and turned by
        /// angle degrees counterclockwise.
        /// </summary>
        internal static string Placed(string name, double angle, double width, double height, double centreX, double centreY)
        {
            double radians = angle * System.Math.PI / 180;
            return string.Format(CultureInfo.InvariantCulture,
                "q 1 0 0 1 {0} {1} cm {2:F6} {3:F6} {4:F6} {2:F6} 0 0 cm {5} 0 0 {6} {7} {8} cm {9} Do Q ",
                centreX, centreY, System.Math.Cos(radians), System.Math.Sin(radians), -System.Math.Sin(radians),
                width, height, -width / 2, -height / 2, name);
        }

        /// <summary>
        /// The first page's content as written.
        /// </summary>
        internal static string Content(string path)
        {
            using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            var content = new StringBuilder();
            foreach (var part in document.Pages[0].Contents)
            {
                content.Append(Encoding.Latin1.GetString(part.Stream.UnfilteredValue));
            }
            return content.ToString();
        }

        /// <summary>
        /// The operands of every operator of that name on the first page, as content text.
        /// </summary>
        internal static string[] Operands(string path, string operatorName, string password = null)
        {
            using var document = PdfReader.Open(path, password, PdfDocumentOpenMode.Import);
            return ContentReader.ReadContent(document.Pages[0]).OfType<COperator>()
                .Where(op => op.Name == operatorName)
                .Select(op => string.Join(" ", op.Operands.Select(operand => operand.ToString())))
                .ToArray();
        }
    }
}
