// The tests reach the internal CommonEnum (gzip JSON listing helpers).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RPCHelpDeskFTViewer.Tests")]
