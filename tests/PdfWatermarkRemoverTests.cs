/*
 * These tests run PdfWatermarkRemover end to end on one-page PDFs that TestPdf writes into a
 * temporary folder. Each test then reads the output's Do and Tj operands, or its raw content, back
 * to see which painted images and text survived. Dispose deletes the folder and everything in it.
 */
using System;
using System.IO;
using System.Threading;
using Document_Viewer.ViewModels;
using Xunit;

namespace Document_Viewer.Tests
{
    /// <summary>
    /// PdfWatermarkRemover as HomePageViewModel.RemoveWatermarkBtn calls it.
    /// </summary>
    public class PdfWatermarkRemoverTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "remover-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _input;
        private readonly string _output;

        public PdfWatermarkRemoverTests()
        {
            Directory.CreateDirectory(_folder);
            _input = Path.Combine(_folder, "input.pdf");
            // Nothing here creates the out subfolder, so a successful test depends on Remove
            // creating it before writing.
            _output = Path.Combine(_folder, "out", "input_watermark_removed.pdf");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void RemovesCentredWatermarkImagesAndKeepsLogoAndText()
        {
            // /Diagonal (400 x 300, turned 45°) and /Cover (520 x 640) are both centred on (306,
            // 396), the middle of the 612 x 792 page, while /Logo and the inline image sit near
            // the edges and must survive.
            string content =
                TestPdf.Placed("/Diagonal", 45, 400, 300, 306, 396) +
                TestPdf.Placed("/Cover", 0, 520, 640, 306, 396) +
                "q 60 0 0 40 20 20 cm /Logo Do Q BT /F1 12 Tf 72 720 Td (Quarterly report) Tj ET " +
                "q 20 0 0 20 560 20 cm BI /W 2 /H 1 /CS /G /BPC 8 ID az EI Q";
            TestPdf.Write(_input, content, new[] { "/Diagonal", "/Cover", "/Logo" });

            new PdfWatermarkRemover(_input, _output, null).Remove(true, CancellationToken.None);

            // Checked first: PDFsharp does not return from reading an inline image that lost its data.
            Assert.Contains("BI /W 2 /H 1 /CS /G /BPC 8 ID az EI", TestPdf.Content(_output));
            Assert.Equal(new[] { "/Logo" }, TestPdf.Operands(_output, "Do"));
            Assert.Equal(new[] { "(Quarterly report)" }, TestPdf.Operands(_output, "Tj"));
        }

        [Fact]
        public void OpensProtectedInputWithItsPassword()
        {
            string content = TestPdf.Placed("/Cover", 0, 520, 640, 306, 396) + "q 60 0 0 40 20 20 cm /Logo Do Q";
            TestPdf.Write(_input, content, new[] { "/Cover", "/Logo" }, "user-secret", "owner-secret");

            new PdfWatermarkRemover(_input, _output, "user-secret").Remove(true, CancellationToken.None);

            Assert.Equal(new[] { "/Logo" }, TestPdf.Operands(_output, "Do", "user-secret"));
        }

        [Fact]
        public void CancelledTokenWritesNoOutput()
        {
            TestPdf.Write(_input, TestPdf.Placed("/Cover", 0, 520, 640, 306, 396), new[] { "/Cover" });
            using var cancellation = new CancellationTokenSource();
            cancellation.Cancel();

            // The token is already cancelled, so Remove has to throw before it writes any output
            // file.
            Assert.Throws<OperationCanceledException>(() => new PdfWatermarkRemover(_input, _output, null).Remove(false, cancellation.Token));
            Assert.False(File.Exists(_output));
        }

        /// <summary>
        /// All cases are 400 x 300 centred on the page unless noted: -45, 315 and 135 degrees count
        /// as diagonal and are removed. 90 and 0 degrees are kept, as is a 45-degree image moved to
        /// x 456 or shrunk to 200 x 150.
        /// </summary>
        [Theory]
        [InlineData(-45, 400, 300, 306, 396, true)]
        [InlineData(315, 400, 300, 306, 396, true)]
        [InlineData(135, 400, 300, 306, 396, true)]
        [InlineData(90, 400, 300, 306, 396, false)]
        [InlineData(0, 400, 300, 306, 396, false)]
        [InlineData(45, 400, 300, 456, 396, false)]
        [InlineData(45, 200, 150, 306, 396, false)]
        public void LargeCentredImageIsRemovedOnlyWhenDiagonalOrVeryLarge(double angle, double width, double height, double centreX, double centreY, bool removed)
        {
            TestPdf.Write(_input, TestPdf.Placed("/Mark", angle, width, height, centreX, centreY), new[] { "/Mark" });

            new PdfWatermarkRemover(_input, _output, null).Remove(true, CancellationToken.None);

            Assert.Equal(removed ? Array.Empty<string>() : new[] { "/Mark" }, TestPdf.Operands(_output, "Do"));
        }

        [Theory]
        [InlineData("", "out.pdf")]
        [InlineData("  ", "out.pdf")]
        [InlineData("in.pdf", "")]
        [InlineData("in.pdf", " ")]
        public void BlankPathsAreRejected(string inputPath, string outputPath)
        {
            Assert.Throws<ArgumentException>(() => new PdfWatermarkRemover(inputPath, outputPath));
        }

        [Fact]
        public void MissingInputThrowsFileNotFound()
        {
            // The constructor accepts a path that does not exist; only Remove throws
            // FileNotFoundException.
            var remover = new PdfWatermarkRemover(Path.Combine(_folder, "missing.pdf"), _output);

            Assert.Throws<FileNotFoundException>(() => remover.Remove(false, CancellationToken.None));
        }
    }
}
