// Stand-in for Prism's modularity (Microsoft.Practices.Prism.Modularity), written for CortexTools3's Bootstrapper.
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.ServiceLocation;
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Initializes modules with the services of a service locator.
    /// </summary>
    public class ModuleInitializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleInitializer"/> class.
        /// </summary>
        /// <param name="serviceLocator">The service locator; must not be null.</param>
        /// <param name="loggerFacade">The logger.</param>
        public ModuleInitializer(IServiceLocator serviceLocator, ILoggerFacade loggerFacade)
        {
            if (serviceLocator == null)
            {
                throw new ArgumentNullException(nameof(serviceLocator));
            }

            ServiceLocator = serviceLocator;
            Logger = loggerFacade;
        }

        /// <summary>
        /// Gets the service locator.
        /// </summary>
        public IServiceLocator ServiceLocator { get; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        public ILoggerFacade Logger { get; }
    }
}
