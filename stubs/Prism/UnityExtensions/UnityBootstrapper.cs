// Stand-in for Prism's UnityBootstrapper (Microsoft.Practices.Prism.UnityExtensions), written for CortexTools3's Bootstrapper.
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System.Windows;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Base of an application bootstrapper that uses a Unity container.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        /// <summary>
        /// Gets or sets the shell.
        /// </summary>
        protected DependencyObject Shell { get; set; }

        /// <summary>
        /// Gets or sets the module catalog.
        /// </summary>
        protected IModuleCatalog ModuleCatalog { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        protected ILoggerFacade Logger { get; set; }

        /// <summary>
        /// Gets or sets the Unity container.
        /// </summary>
        public IUnityContainer Container { get; protected set; }

        /// <summary>
        /// Creates the logger.
        /// </summary>
        /// <returns>A logger that writes to the trace.</returns>
        protected virtual ILoggerFacade CreateLogger()
        {
            return new TraceLogger();
        }

        /// <summary>
        /// Creates the module catalog.
        /// </summary>
        /// <returns>An empty module catalog.</returns>
        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        /// <summary>
        /// Creates the shell.
        /// </summary>
        /// <returns>The shell.</returns>
        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Initializes the shell; nothing to do here.
        /// </summary>
        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Configures the module catalog; nothing to do here.
        /// </summary>
        protected virtual void ConfigureModuleCatalog()
        {
        }
    }
}
