/*
 * Holds assembly metadata as compile-time constants so that assembly attributes can share one set
 * of values. Because const values are copied into the code that uses them, a change only takes
 * effect once that code is rebuilt.
 */
using System.Reflection;
namespace Extensions
{
    public static class ProductInformation
    {
        public const string AssemblyCompany = "renrara AG";
        public const string AssemblyProduct = "MainApplication";
        public const string AssemblyCopyright = "Copyright © renrara AG 2019";
        public const string AssemblyFileVersion = "1.0.1.58";
        /// <summary>
        /// The asterisk lets the compiler generate the build and revision numbers, unlike the fixed
        /// file version above.
        /// </summary>
        public const string AssemblyVersion = "1.0.*";
        public const string AssemblyTitle = "CombiBApplication";
        public const string AssemblyDescription = "";
        public const string AssemblyConfiguration = "";
        public const string AssemblyTrademark = "";
        public const string AssemblyCulture = "";
        public const string AssemblyFileBuildDate = "02.05.2022";
    }
}
