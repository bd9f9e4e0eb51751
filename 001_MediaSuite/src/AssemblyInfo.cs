using System.Reflection;
// AssemblyInfo for Encoder.dll

[assembly: AssemblyVersion("1.0.1.6")]
