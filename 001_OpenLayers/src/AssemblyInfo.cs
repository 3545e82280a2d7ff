using System;
using System.Reflection;

[assembly: AssemblyTitle("OpenLayers.Base")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: CLSCompliant(true)]
