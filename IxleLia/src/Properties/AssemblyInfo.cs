using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("10.0.0.0")]
[assembly: InternalsVisibleTo("IxleLia.Tests")]
