using System.Runtime.CompilerServices;

// Module is internal: the tests and the example call its exported functions as the sync tool does.
[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("SyncExample")]
