// Stand-in for Aspose.Pdf.Document (Aspose.PDF is not served). It hands the PDF work to
// PDFsharp 6.2.4: the file is opened for changes and saved with them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Pdf.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public sealed class Document : IDisposable
    {
        private readonly PdfDocument _pdfDocument;

        public Document(string filename)
            : this(filename, null)
        {
        }

        /// <summary>
        /// A protected file without its password, or with a wrong one, throws an exception whose
        /// message names the password; a file that is no PDF throws one that does not.
        /// </summary>
        public Document(string filename, string password)
        {
            _pdfDocument = Open(filename, password);
            Pages = new PageCollection(_pdfDocument.Pages.Cast<PdfPage>().Select((page, index) => new Page(page, index + 1)).ToList());
        }

        public PageCollection Pages { get; }

        public void Save(string outputFileName)
        {
            foreach (var page in Pages)
            {
                page.WriteContent();
            }
            _pdfDocument.Save(outputFileName);
        }

        public void FreeMemory()
        {
        }

        public void Dispose()
        {
            _pdfDocument.Dispose();
        }

        private static PdfDocument Open(string filename, string password)
        {
            try
            {
                return PdfReader.Open(filename, password, PdfDocumentOpenMode.Modify);
            }
            catch (PdfReaderException)
            {
                // PDFsharp changes a protected file only with its owner password. A file that opens
                // for import with the password given (or with none) is copied page by page into a
                // new document, which can be changed; a wrong or missing password throws here.
                using var source = PdfReader.Open(filename, password, PdfDocumentOpenMode.Import);
                var copy = new PdfDocument();
                foreach (var page in source.Pages)
                {
                    copy.AddPage(page);
                }
                return copy;
            }
        }
    }

    public sealed class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> _pages;

        internal PageCollection(List<Page> pages)
        {
            _pages = pages;
        }

        public int Count => _pages.Count;

        /// <summary>
        /// Pages are numbered from 1.
        /// </summary>
        public Page this[int index] => _pages[index - 1];

        public void Accept(TextFragmentAbsorber visitor)
        {
            foreach (var page in _pages)
            {
                page.Accept(visitor);
            }
        }

        public IEnumerator<Page> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
