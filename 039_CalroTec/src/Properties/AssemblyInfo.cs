using System.Runtime.CompilerServices;

// The due-date and rule helpers are internal; the tests and the example reach them directly.
[assembly: InternalsVisibleTo("Enterprise.Tests")]
[assembly: InternalsVisibleTo("example")]
