using System.Reflection;

namespace FRStack
{
    /// <summary>
    /// Reads the descriptive attributes of an assembly (company, product, version); an
    /// attribute the assembly lacks reads as an empty string.
    /// </summary>
    public sealed class AssemblyInfo
    {
        private readonly Assembly assembly;

        public AssemblyInfo(Assembly assembly)
        {
            this.assembly = assembly;
        }

        public string Company => assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;

        public string ProductTitle => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;

        public string Version => assembly.GetName().Version.ToString();
    }
}
