// Stand-in for Aspose.Pdf.Page and Rectangle (Aspose.PDF is not served), over PDFsharp 6.2.4.
// The page's content is read once into operators; absorbers, Hide, Artifacts.Delete and setting a
// fragment's text change those operators, which are written back before a stamp is drawn and when
// the document is saved.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Pdf.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;

namespace Aspose.Pdf
{
    public sealed class Page
    {
        private static readonly Regex InlineImagePattern = new Regex(@"(?<=^|\s)BI\s.*?\sID\s.*?\sEI(?=\s|$)", RegexOptions.Singleline);
        private static readonly Regex BareInlineImagePattern = new Regex(@"(?<=^|\s)BI(?=\s)");
        private CSequence _content;
        private Dictionary<COperator, string> _inlineImages;
        private bool _contentChanged;

        internal Page(PdfPage pdfPage, int number)
        {
            PdfPage = pdfPage;
            Number = number;
        }

        public int Number { get; }

        /// <summary>
        /// The media box.
        /// </summary>
        public Rectangle Rect
        {
            get
            {
                var box = PdfPage.MediaBox;
                return new Rectangle(box.X1, box.Y1, box.X2, box.Y2);
            }
        }

        public ArtifactCollection Artifacts => new ArtifactCollection(this);

        internal PdfPage PdfPage { get; }

        internal CSequence Content
        {
            get
            {
                if (_content == null)
                {
                    var read = new StringBuilder();
                    foreach (var part in PdfPage.Contents)
                    {
                        read.Append(Encoding.Latin1.GetString(part.Stream.UnfilteredValue)).Append('\n');
                    }
                    string content = read.ToString();
                    _content = ContentReader.ReadContent(Encoding.Latin1.GetBytes(content));
                    // PDFsharp reads an inline image (BI dictionary ID data EI) as a bare BI and
                    // drops the rest, so each BI keeps its text to be written back.
                    var inlineImages = InlineImagePattern.Matches(content);
                    var bareImages = _content.OfType<COperator>().Where(op => op.OpCode.OpCodeName == OpCodeName.BI).ToList();
                    _inlineImages = bareImages.Zip(inlineImages, (op, match) => (op, match.Value)).ToDictionary(pair => pair.op, pair => pair.Value);
                }
                return _content;
            }
        }

        public void Accept(ImagePlacementAbsorber visitor)
        {
            visitor.Visit(this);
        }

        public void Accept(TextFragmentAbsorber visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Draws the stamp at its alignment and margins, turned by RotateAngle degrees
        /// counterclockwise about its centre; a Background stamp goes under the page content.
        /// </summary>
        public void AddStamp(Stamp stamp)
        {
            WriteContent();
            var options = stamp.Background ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append;
            using (var gfx = XGraphics.FromPdfPage(PdfPage, options))
            {
                XSize size = stamp.Measure(gfx);
                double x = stamp.HorizontalAlignment switch
                {
                    HorizontalAlignment.Left => stamp.LeftMargin,
                    HorizontalAlignment.Right => gfx.PageSize.Width - stamp.RightMargin - size.Width,
                    _ => (gfx.PageSize.Width - size.Width) / 2
                };
                double y = stamp.VerticalAlignment switch
                {
                    VerticalAlignment.Top => stamp.TopMargin,
                    VerticalAlignment.Bottom => gfx.PageSize.Height - stamp.BottomMargin - size.Height,
                    _ => (gfx.PageSize.Height - size.Height) / 2
                };
                // XGraphics measures y downwards, so a counterclockwise turn is a negative angle.
                gfx.RotateAtTransform(-stamp.RotateAngle, new XPoint(x + size.Width / 2, y + size.Height / 2));
                stamp.Draw(gfx, new XRect(x, y, size.Width, size.Height));
            }
            // The page now has another content stream, so the operators are read again when needed.
            _content = null;
        }

        public void FreeMemory()
        {
        }

        /// <summary>
        /// Takes the operators from first to last, both included, out of the content.
        /// </summary>
        internal void RemoveOperators(CObject first, CObject last)
        {
            int start = Content.IndexOf(first);
            int end = Content.IndexOf(last);
            for (int index = end; index >= start && start >= 0; index--)
            {
                Content.RemoveAt(index);
            }
            _contentChanged = true;
        }

        internal void ContentChanged()
        {
            _contentChanged = true;
        }

        internal void WriteContent()
        {
            if (_contentChanged)
            {
                var inlineImages = new Queue<string>(_content.OfType<COperator>().Where(_inlineImages.ContainsKey).Select(op => _inlineImages[op]));
                string content = BareInlineImagePattern.Replace(Encoding.Latin1.GetString(_content.ToContent()), match => inlineImages.Count > 0 ? inlineImages.Dequeue() : match.Value);
                PdfPage.Contents.ReplaceContent(_content).Stream.Value = Encoding.Latin1.GetBytes(content);
                _contentChanged = false;
            }
        }
    }

    public sealed class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
        public double Width => URX - LLX;
        public double Height => URY - LLY;
    }
}
