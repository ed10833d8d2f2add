// Stand-in for Aspose.Pdf.Artifact and ArtifactCollection (Aspose.PDF is not served), over
// PDFsharp 6.2.4: an artifact is a marked-content sequence tagged /Artifact in the page content.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PdfSharp.Pdf.Content.Objects;

namespace Aspose.Pdf
{
    public sealed class Artifact
    {
        internal Artifact(CObject first, CObject last, ArtifactSubtype subtype)
        {
            First = first;
            Last = last;
            Subtype = subtype;
        }

        public enum ArtifactSubtype
        {
            Undefined,
            Watermark
        }

        public ArtifactSubtype Subtype { get; }

        internal CObject First { get; }

        internal CObject Last { get; }
    }

    public sealed class ArtifactCollection : IEnumerable<Artifact>
    {
        private readonly Page _page;

        internal ArtifactCollection(Page page)
        {
            _page = page;
        }

        /// <summary>
        /// Takes the whole sequence, from its BDC to its EMC, out of the page content.
        /// </summary>
        public void Delete(Artifact artifact)
        {
            _page.RemoveOperators(artifact.First, artifact.Last);
        }

        public IEnumerator<Artifact> GetEnumerator()
        {
            var artifacts = new List<Artifact>();
            // Each open sequence: its first operator and, for an artifact, its subtype.
            var open = new Stack<(CObject First, Artifact.ArtifactSubtype? Subtype)>();
            COperator inlineProperties = null;
            foreach (CObject item in _page.Content)
            {
                if (item is not COperator op)
                {
                    continue;
                }
                var properties = inlineProperties;
                inlineProperties = null;
                switch (op.OpCode.OpCodeName)
                {
                    case OpCodeName.Dictionary:
                        // PDFsharp reads "/Tag <<...>> BDC" as this operator, holding the tag and the
                        // inline properties, followed by a BDC without operands.
                        inlineProperties = op;
                        break;
                    case OpCodeName.BMC:
                        open.Push((op, null));
                        break;
                    case OpCodeName.BDC:
                        open.Push((properties ?? op, ArtifactSubtypeOf(properties ?? op)));
                        break;
                    case OpCodeName.EMC:
                        if (open.Count > 0)
                        {
                            var sequence = open.Pop();
                            if (sequence.Subtype.HasValue)
                            {
                                artifacts.Add(new Artifact(sequence.First, op, sequence.Subtype.Value));
                            }
                        }
                        break;
                }
            }
            return artifacts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Null when the sequence is not tagged /Artifact; Watermark when its properties, inline or
        /// named in the page's /Properties, have /Subtype /Watermark.
        /// </summary>
        private Artifact.ArtifactSubtype? ArtifactSubtypeOf(COperator op)
        {
            if (op.Operands.Count < 2 || (op.Operands[0] as CName)?.Name != "/Artifact")
            {
                return null;
            }
            bool isWatermark = op.Operands[1] switch
            {
                CString inline => Regex.IsMatch(inline.Value, @"/Subtype\s*/Watermark\b"),
                CName named => _page.PdfPage.Resources.Elements.GetDictionary("/Properties")?.Elements.GetDictionary(named.Name)?.Elements.GetName("/Subtype") == "/Watermark",
                _ => false
            };
            return isWatermark ? Artifact.ArtifactSubtype.Watermark : Artifact.ArtifactSubtype.Undefined;
        }
    }
}
