// Stand-in for Prism's modularity (Microsoft.Practices.Prism.Modularity), written for CortexTools3's Bootstrapper.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A catalog of modules.
    /// </summary>
    public interface IModuleCatalog
    {
        /// <summary>
        /// Gets the modules added so far, each with the names of the modules it depends on.
        /// </summary>
        IReadOnlyList<KeyValuePair<Type, string[]>> Modules { get; }
    }
}
