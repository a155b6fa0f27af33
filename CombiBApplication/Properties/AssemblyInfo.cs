using System.Reflection;
using System.Windows;
using Extensions;

[assembly: AssemblyTitle(ProductInformation.AssemblyTitle)]
[assembly: AssemblyDescription(ProductInformation.AssemblyDescription)]
[assembly: AssemblyConfiguration(ProductInformation.AssemblyConfiguration)]
[assembly: AssemblyCompany(ProductInformation.AssemblyCompany)]
[assembly: AssemblyProduct(ProductInformation.AssemblyProduct)]
[assembly: AssemblyCopyright(ProductInformation.AssemblyCopyright)]
[assembly: AssemblyTrademark(ProductInformation.AssemblyTrademark)]
[assembly: AssemblyCulture(ProductInformation.AssemblyCulture)]
[assembly: AssemblyVersion(ProductInformation.AssemblyVersion)]
[assembly: AssemblyFileVersion(ProductInformation.AssemblyFileVersion)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
