using System.Drawing;
using System.Drawing.Printing;
using System.Printing;

namespace ObbeZa
{
    // The print options PrinterDailog (014) stores for the window that prints; in this program that is Browser
    public static class FileTransferMainUI
    {
        public static bool Landscape, color, duplex, isCollate;
        public static PageOrientation Orientation;
        public static PaperSize Papersize;
        public static RectangleF bounds;
        public static float hardMarginX, hardMarginY;
        public static string paper_size_name;
        public static int paper_count, pages_PerSheet;
    }
}
