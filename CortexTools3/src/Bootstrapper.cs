using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using System;
using System.Security;
using System.Windows;


namespace CortexTools3
{
    public class Bootstrapper : UnityBootstrapper
    {
        #region private member
        /// <summary>
        /// Delegate that returns the shell.
        /// </summary>
        public delegate DependencyObject InitializeShellDelegate();

        /// <summary>
        /// The shell delegate
        /// </summary>
        InitializeShellDelegate shellDelegate;
        #endregion

        #region Public member variables

        public Window Parent { get; set; }

        /// <summary>
        /// Gets or sets the single boot.
        /// </summary>
        /// <value>The single boot.</value>
        public static Bootstrapper SingleBoot { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Bootstrapper"/> class.
        /// </summary>
        public Bootstrapper()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bootstrapper"/> class with a shell delegate.
        /// </summary>
        /// <param name="shellDelegate"></param>
        public Bootstrapper(InitializeShellDelegate shellDelegate)
        {
            this.shellDelegate = shellDelegate;
        }

        #endregion

        #region public event helper methods

        /// <summary>
        /// Gets the quick shell.
        /// </summary>
        /// <returns>DependencyObject.</returns>
        public static DependencyObject GetQuickShell()
        {
            Bootstrapper boot = new Bootstrapper();

            if (System.AppContext.BaseDirectory == CortexTools3.Settings.CurrentSettings.Settings.UploadFileDirectory)
            {
                SingleBoot = boot;
            }

            return boot.CreateShell();
        }

        /// <summary>
        /// Gets the shell.
        /// </summary>
        /// <returns>DependencyObject.</returns>
        internal DependencyObject GetShell()
        {
            // Create the shell and register it as the existing instance.
            this.Shell = CreateShell();

            // if we have a parent - entire shell is initialized...
            if (this.Parent != null)
            {
                // Initialize the shell.
                this.InitializeShell();
            }

            return Shell;
        }

        /// <summary>
        /// create the shell.
        /// </summary>
        /// <returns>DependencyObject.</returns>
        protected override DependencyObject CreateShell()
        {
            return new View.Shell();
        }
        /// <summary>
        /// initializes the shell.
        /// </summary>
        protected override void InitializeShell()
        {
            // Configure the module catalog.
            this.ConfigureModuleCatalog();
            // Set the window as the main window, and show it.
            Application.Current.MainWindow = (Window)this.Shell;
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// Configures the module catalog.
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            base.ModuleCatalog = this.CreateModuleCatalog();
            var catalog = ((ModuleCatalog)this.ModuleCatalog);
            ModuleInitializer moduleInitializer;

            if (ServiceLocator.IsLocationProviderSet)
            {
                moduleInitializer = new ModuleInitializer(ServiceLocator.Current, this.CreateLogger());
            }
            else
            {
                moduleInitializer = CreateDelegateLocatorProvider();
            }
            catalog.AddModule(typeof(ShellModule));
        }

        /// <summary>
        /// Creates the delegate locator provider.
        /// </summary>
        /// <returns>ModuleInitializer.</returns>
        private ModuleInitializer CreateDelegateLocatorProvider()
        {
            ModuleInitializer moduleInitializer = null;

            // Create the logger
            this.Logger = this.CreateLogger();

            // Create a container for outselves so it's always available for super duper easy use!
            this.Container = new UnityContainer();

            // Set a locator over the container as the locator provider
            var locator = new UnityContainerLocator(this.Container);
            ServiceLocator.SetLocatorProvider(() => locator);

            // Setup up the module initializer
            if (ServiceLocator.IsLocationProviderSet)
            {
                moduleInitializer = new ModuleInitializer(ServiceLocator.Current, this.Logger);
            }

            return moduleInitializer;
        }

        #endregion

        #region nested types

        /// <summary>
        /// The shell's module; the shell holds the views, so it has nothing more to initialize.
        /// </summary>
        private class ShellModule : IModule
        {
        }

        /// <summary>
        /// Service locator that resolves from the bootstrapper's Unity container.
        /// </summary>
        private class UnityContainerLocator : IServiceLocator
        {
            private readonly IUnityContainer container;

            public UnityContainerLocator(IUnityContainer container)
            {
                this.container = container;
            }

            public object GetService(Type serviceType)
            {
                return this.container.Resolve(serviceType);
            }
        }

        #endregion
    }
}
