// The tests reach the viewer's internal helpers (CWolClient) directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RPCHelpdeskViewer.Tests")]
