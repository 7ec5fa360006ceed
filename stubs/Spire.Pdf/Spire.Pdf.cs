// Stand-in for Spire.Pdf (commercial, not served): PdfDocument load/save/close. Converting PDF to XPS is a renderer and is
// not rebuilt: SaveToFile(…, XPS) throws NotSupportedException, so the callers take their own fallback (open the file).
using System;
using System.IO;

namespace Spire.Pdf
{
    public enum FileFormat { PDF, XPS }

    public class PdfDocument
    {
        private byte[] content;

        public void LoadFromFile(string fileName)
        {
            content = File.ReadAllBytes(fileName);
        }

        public void SaveToFile(string fileName, FileFormat format)
        {
            if (content == null)
                throw new InvalidOperationException("No document loaded");
            if (format != FileFormat.PDF)
                throw new NotSupportedException("PDF to " + format + " conversion is not available in this stand-in");
            File.WriteAllBytes(fileName, content);
        }

        public void Close()
        {
            content = null;
        }
    }
}

// Namespaces the callers name in using directives; each holds one marker type so the directive resolves.
namespace Spire.Pdf.Graphics { public static class NamespaceMarker { } }
namespace Spire.Pdf.Print { public static class NamespaceMarker { } }
namespace Spire.Pdf.Texts { public static class NamespaceMarker { } }
namespace Spire.Pdf.Security { public static class NamespaceMarker { } }
namespace Spire.Pdf.Bookmarks { public static class NamespaceMarker { } }
namespace Spire.Pdf.Exporting.XPS { public static class NamespaceMarker { } }
namespace Spire.Pdf.Exporting.XPS.Schema { public static class NamespaceMarker { } }
