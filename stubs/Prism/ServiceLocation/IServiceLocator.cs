// Stand-in for Microsoft.Practices.ServiceLocation, written for CortexTools3's Bootstrapper.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// A service locator.
    /// </summary>
    public interface IServiceLocator : IServiceProvider
    {
    }

    /// <summary>
    /// Returns the current service locator.
    /// </summary>
    public delegate IServiceLocator ServiceLocatorProvider();
}
