// Stand-in for Prism's modularity (Microsoft.Practices.Prism.Modularity), written for CortexTools3's Bootstrapper.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A catalog of modules.
    /// </summary>
    public interface IModuleCatalog
    {
    }
}
