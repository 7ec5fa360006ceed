using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RPCFTViewer.Tests")]
