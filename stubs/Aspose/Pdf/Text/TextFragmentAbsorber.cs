// Stand-in for Aspose.Pdf.Text.TextFragmentAbsorber, TextFragment, TextSearchOptions and TextState
// (Aspose.PDF is not served), over PDFsharp 6.2.4: a fragment is one text-showing operator
// (Tj, TJ, ' or ") in the page content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Content.Objects;

namespace Aspose.Pdf.Text
{
    [Flags]
    public enum FontStyles
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public sealed class TextFragmentAbsorber
    {
        private readonly Regex _phrase;

        public TextFragmentAbsorber()
        {
        }

        /// <summary>
        /// Keeps only the fragments whose text the phrase matches.
        /// </summary>
        public TextFragmentAbsorber(string phrase, TextSearchOptions textSearchOptions)
        {
            _phrase = new Regex(textSearchOptions.IsRegularExpressionUsed ? phrase : Regex.Escape(phrase));
        }

        public List<TextFragment> TextFragments { get; } = new List<TextFragment>();

        internal void Visit(Page page)
        {
            var textMatrix = XMatrix.Identity;
            ContentWalker.Walk(page.Content, (op, ctm) =>
            {
                switch (op.OpCode.OpCodeName)
                {
                    case OpCodeName.BT:
                        textMatrix = XMatrix.Identity;
                        break;
                    case OpCodeName.Tm:
                        // Td, TD and T* only move the text, so Tm alone sets its angle.
                        textMatrix = ContentWalker.ToMatrix(op.Operands);
                        break;
                    case OpCodeName.Tj:
                    case OpCodeName.TJ:
                    case OpCodeName.QuoteSingle:
                    case OpCodeName.QuoteDouble:
                        var fragment = new TextFragment(page, op, ContentWalker.Angle(textMatrix * ctm));
                        if (_phrase == null || _phrase.IsMatch(fragment.Text))
                        {
                            TextFragments.Add(fragment);
                        }
                        break;
                }
            });
        }
    }

    public sealed class TextSearchOptions
    {
        public TextSearchOptions(bool isRegularExpressionUsed)
        {
            IsRegularExpressionUsed = isRegularExpressionUsed;
        }

        internal bool IsRegularExpressionUsed { get; }
    }

    public sealed class TextFragment
    {
        private readonly Page _page;
        private readonly COperator _operator;

        internal TextFragment(Page page, COperator op, double rotation)
        {
            _page = page;
            _operator = op;
            TextState = new TextState { Rotation = rotation };
        }

        public TextState TextState { get; }

        /// <summary>
        /// The operator's string, which is its last operand; TJ's is an array of strings and
        /// spacings. Setting it writes the new string back into the content.
        /// </summary>
        public string Text
        {
            get
            {
                var shown = _operator.Operands[_operator.Operands.Count - 1];
                return shown is CArray parts ? string.Concat(parts.OfType<CString>().Select(part => part.Value)) : ((CString)shown).Value;
            }
            set
            {
                var text = new CString { Value = value ?? string.Empty, CStringType = CStringType.String };
                int last = _operator.Operands.Count - 1;
                if (_operator.Operands[last] is CArray)
                {
                    var parts = new CArray();
                    parts.Add(text);
                    _operator.Operands[last] = parts;
                }
                else
                {
                    _operator.Operands[last] = text;
                }
                _page.ContentChanged();
            }
        }
    }

    public sealed class TextState
    {
        public Font Font { get; set; }
        public float FontSize { get; set; } = 12;
        public FontStyles FontStyle { get; set; }
        public Color ForegroundColor { get; set; } = Color.Black;

        /// <summary>
        /// For a fragment: the angle of its text matrix times the current matrix, in degrees.
        /// </summary>
        public double Rotation { get; internal set; }
    }
}
