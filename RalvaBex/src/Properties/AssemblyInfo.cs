using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RalvaBex.Tests")]
