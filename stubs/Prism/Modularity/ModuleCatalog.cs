// Stand-in for Prism's modularity (Microsoft.Practices.Prism.Modularity), written for CortexTools3's Bootstrapper.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Catalog that records the modules added to it.
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<KeyValuePair<Type, string[]>> modules = new List<KeyValuePair<Type, string[]>>();

        /// <summary>
        /// Gets the modules added so far, each with the names of the modules it depends on.
        /// </summary>
        public IReadOnlyList<KeyValuePair<Type, string[]>> Modules
        {
            get { return modules; }
        }

        /// <summary>
        /// Adds a module.
        /// </summary>
        /// <param name="moduleType">The module type.</param>
        /// <param name="dependsOn">The names of the modules it depends on.</param>
        public void AddModule(Type moduleType, params string[] dependsOn)
        {
            modules.Add(new KeyValuePair<Type, string[]>(moduleType, dependsOn));
        }
    }
}
