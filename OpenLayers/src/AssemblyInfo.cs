using System;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("OpenLayers.Base")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: CLSCompliant(true)]
[assembly: InternalsVisibleTo("OpenLayers.Tests")]
