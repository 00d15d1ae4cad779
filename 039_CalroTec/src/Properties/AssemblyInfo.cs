using System.Runtime.CompilerServices;

// The due-date and rule helpers are internal; the tests reach them directly.
[assembly: InternalsVisibleTo("Enterprise.Tests")]
