// Stand-in for Microsoft.Practices.ServiceLocation, written for CortexTools3's Bootstrapper.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Holds the provider of the current service locator.
    /// </summary>
    public static class ServiceLocator
    {
        private static ServiceLocatorProvider currentProvider;

        /// <summary>
        /// Gets a value indicating whether a locator provider is set.
        /// </summary>
        public static bool IsLocationProviderSet
        {
            get { return currentProvider != null; }
        }

        /// <summary>
        /// Gets the current service locator from the provider.
        /// </summary>
        /// <exception cref="InvalidOperationException">No locator provider is set.</exception>
        public static IServiceLocator Current
        {
            get
            {
                if (!IsLocationProviderSet)
                {
                    throw new InvalidOperationException("No service locator provider has been set.");
                }

                return currentProvider();
            }
        }

        /// <summary>
        /// Sets the locator provider; null clears it.
        /// </summary>
        /// <param name="newProvider">The new provider.</param>
        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            currentProvider = newProvider;
        }
    }
}
