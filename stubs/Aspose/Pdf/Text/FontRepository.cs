// Stand-in for Aspose.Pdf.Text.Font and FontRepository (Aspose.PDF is not served). Fonts are the
// TrueType files in the system's font folders; they reach PDFsharp 6.2.4 through its font resolver.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Fonts;

namespace Aspose.Pdf.Text
{
    /// <summary>
    /// Fonts come from the .ttf files under the system font folder and /usr/share/fonts. On first
    /// use the files are scanned once in ordinal path order, and each file's family name and
    /// bold/italic bits are read from its name and head tables; the first file found for a family
    /// and style is the one kept. FindFamily also installs SystemFontResolver as PDFsharp's global
    /// font resolver, which later maps a family and style to a file path and hands out that file's
    /// bytes.
    /// </summary>
    public sealed class Font
    {
        internal Font(string familyName)
        {
            FamilyName = familyName;
        }

        internal string FamilyName { get; }
    }

    public static class FontRepository
    {
        /// <summary>
        /// Helvetica and Arial fall back on a sans font that is there; any other name that no
        /// system font has throws.
        /// </summary>
        public static Font FindFont(string fontName)
        {
            string family = SystemFontResolver.FindFamily(fontName);
            if (family == null)
            {
                // This stub throws ArgumentException for a font it cannot find, whereas Aspose.PDF
                // throws its own FontNotFoundException.
                throw new ArgumentException("The font '" + fontName + "' was not found.", nameof(fontName));
            }
            return new Font(family);
        }
    }

    internal sealed class SystemFontResolver : IFontResolver
    {
        private static readonly string[] SansFamilies = { "Arial", "Helvetica", "Liberation Sans", "DejaVu Sans", "FreeSans" };
        private static readonly object ResolverLock = new object();

        /// <summary>
        /// Each family's font file for each style: regular, bold, italic, bold italic.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string[]>> Families = new Lazy<Dictionary<string, string[]>>(ReadFamilies);

        internal static string FindFamily(string name)
        {
            lock (ResolverLock)
            {
                GlobalFontSettings.FontResolver ??= new SystemFontResolver();
            }
            bool isSans = string.Equals(name, "Helvetica", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Arial", StringComparison.OrdinalIgnoreCase);
            var candidates = isSans ? new[] { name }.Concat(SansFamilies) : new[] { name };
            return candidates.FirstOrDefault(candidate => candidate != null && Families.Value.ContainsKey(candidate));
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            if (!Families.Value.TryGetValue(familyName, out var files))
            {
                return null;
            }
            string file = files[(bold ? 1 : 0) + (italic ? 2 : 0)];
            if (file != null)
            {
                return new FontResolverInfo(file);
            }
            // A style the family lacks is simulated from its regular face.
            return new FontResolverInfo(files[0] ?? files.First(f => f != null), bold, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }

        private static Dictionary<string, string[]> ReadFamilies()
        {
            var families = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            var options = new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive };
            var files = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts" }
                .Where(folder => !string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                .SelectMany(folder => Directory.EnumerateFiles(folder, "*.ttf", options))
                .OrderBy(file => file, StringComparer.Ordinal);
            foreach (var file in files)
            {
                try
                {
                    var (family, style) = ReadFamilyAndStyle(file);
                    if (family == null)
                    {
                        continue;
                    }
                    if (!families.TryGetValue(family, out var styles))
                    {
                        families[family] = styles = new string[4];
                    }
                    styles[style] ??= file;
                }
                catch (Exception)
                {
                    // A file that is no readable TrueType font is passed over.
                }
            }
            return families;
        }

        /// <summary>
        /// The family name from the 'name' table and the style bits (bold 1, italic 2) of the
        /// 'head' table's macStyle.
        /// </summary>
        private static (string Family, int Style) ReadFamilyAndStyle(string file)
        {
            using var stream = File.OpenRead(file);
            int tableCount = BinaryPrimitives.ReadUInt16BigEndian(Read(stream, 4, 2));
            byte[] records = Read(stream, 12, tableCount * 16);
            string family = null;
            int style = 0;
            for (int i = 0; i < tableCount; i++)
            {
                var record = records.AsSpan(i * 16, 16);
                string tag = Encoding.ASCII.GetString(record.Slice(0, 4));
                long offset = BinaryPrimitives.ReadUInt32BigEndian(record.Slice(8));
                int length = (int)BinaryPrimitives.ReadUInt32BigEndian(record.Slice(12));
                if (tag == "head")
                {
                    style = Read(stream, offset + 44, 2)[1] & 3;
                }
                else if (tag == "name")
                {
                    family = ReadFamily(Read(stream, offset, length));
                }
            }
            return (family, style);
        }

        /// <summary>
        /// Name ID 1, preferring the Windows English record, then any Unicode one, then Macintosh.
        /// </summary>
        private static string ReadFamily(byte[] table)
        {
            int count = BinaryPrimitives.ReadUInt16BigEndian(table.AsSpan(2));
            int stringOffset = BinaryPrimitives.ReadUInt16BigEndian(table.AsSpan(4));
            string family = null;
            int bestScore = 0;
            for (int i = 0; i < count; i++)
            {
                var record = table.AsSpan(6 + i * 12, 12);
                int platform = BinaryPrimitives.ReadUInt16BigEndian(record);
                int language = BinaryPrimitives.ReadUInt16BigEndian(record.Slice(4));
                int nameId = BinaryPrimitives.ReadUInt16BigEndian(record.Slice(6));
                int length = BinaryPrimitives.ReadUInt16BigEndian(record.Slice(8));
                int offset = BinaryPrimitives.ReadUInt16BigEndian(record.Slice(10));
                int score = platform == 3 && language == 0x409 ? 3 : platform == 3 || platform == 0 ? 2 : platform == 1 ? 1 : 0;
                if (nameId == 1 && score > bestScore)
                {
                    var encoding = platform == 1 ? Encoding.Latin1 : Encoding.BigEndianUnicode;
                    family = encoding.GetString(table, stringOffset + offset, length);
                    bestScore = score;
                }
            }
            return family;
        }

        private static byte[] Read(Stream stream, long offset, int count)
        {
            var buffer = new byte[count];
            stream.Position = offset;
            stream.ReadExactly(buffer);
            return buffer;
        }
    }
}
