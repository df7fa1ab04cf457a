/*
 * Code-behind for the main window: it drives the custom title-bar buttons through SystemCommands,
 * hooks a Win32 message procedure, routes COM and VCOM menu clicks into the shared device
 * collection, animates the left device panel and removes cached image files when closing. Each
 * window command handler stores its ExecutedRoutedEventArgs in lastExecutedRoutedEventArgs and
 * sets trueMinimize; the StateChanged handler then reads both to decide whether a minimize was
 * asked for or must be turned into a restore or maximize. The close button, the SC_CLOSE message
 * and Close all raise the Closing event, whose handler Window_Closing cancels the close while
 * WaitForExistingFWU is set, and otherwise removes the hook, may delete files and ends the
 * process unless the app is restarting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Net.Http;
using System.Windows.Threading;

using Aspen.Extensions;
using Aspen.Mvvm.Domain;
using Aspen.Mvvm.VMDomain;
using Aspen.Mvvm.ViewModel;

using CortexTools3.Settings;
using CortexTools3.Services;

using Microsoft.Practices.Unity;

using ResourceLibrary.Brand;

using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using KeyboardFocusChangedEventArgs = System.Windows.Input.KeyboardFocusChangedEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Path = System.IO.Path;
using Window = System.Windows.Window;
using DirectoryInfo = System.IO.DirectoryInfo;
using File = System.IO.File;
using System.Linq;
using Serilog;

namespace CortexTools3
{
	/// <summary>Interaction logic for MainWindow.xaml.</summary>
	/// <seealso cref="T:System.Windows.Window" />
	/// <seealso cref="T:System.Windows.Markup.IComponentConnector" />
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Caches the property name found for each expression object, keyed by that object, so the
		/// name lookup runs once per expression instance.
		/// </summary>
		private readonly IDictionary<object, string> expressionDictionary = new Dictionary<object, string>();
		private const int GWL_STYLE = -16;
		private const int WS_MINIMIZEBOX = 0x00020000;
		/// <summary>
		/// SC_CLOSE and WM_SYSCOMMAND are compared in WndProc to catch a close asked for through
		/// the system menu, the X button or Alt+F4.
		/// </summary>
		private const int SC_CLOSE = 0xF060;
		private const int WM_SYSCOMMAND = 0x0112;
		/// <summary>
		/// Filled once by the static constructor from the brand resources.
		/// </summary>
		private static readonly string locationLanguage;
		private static string languageShortAccronym;
		/// <summary>
		/// Static, so every instance shares one settings object; GetCurrentSettings creates it on
		/// first use and only updates it afterwards.
		/// </summary>
		private static Settings.CurrentSettings _settings;
		/// <summary>
		/// Both counters start at 1 so the first increment in HandleDiffWindowStatesWhenMinimized
		/// gives an even value and toggles the window state.
		/// </summary>
		private int counterMaximizedWhenMinimized = 1;
		private int counterRestoredWhenMinimized = 1;
		private static readonly bool _stopProcessingUpgrade = false;
		/// <summary>
		/// Backing field of WaitForExistingFWU; while true, a Closing event that carries arguments
		/// is cancelled.
		/// </summary>
		private static bool _stopExiting = false;
		private static bool _singleReaderSelected = true;

		/// <summary>
		/// While true, CreateVcomDeviceFromMenuItem returns false before touching the device
		/// collection.
		/// </summary>
		private static bool _checkDeviceIsVCOM = false;
		private static ActionDescriptor _currentAction = 0;

		/// <summary>
		/// Registered message id, fetched lazily in WndProc; zero means not registered yet, and the
		/// value is reset to zero after each handled message so the next call registers it again.
		/// </summary>
		public uint queryCancelAutoPlay;
		public uint queryExitWindow;
		/// <summary>
		/// Set by the minimize command and cleared by maximize and restore; read when the window
		/// becomes minimized and by CanExecute.
		/// </summary>
		private bool trueMinimize;
		private HwndSource src;
		/// <summary>
		/// Arguments of the last executed window command; CanExecute clears it, so it only lives
		/// until the next CanExecute query.
		/// </summary>
		private ExecutedRoutedEventArgs lastExecutedRoutedEventArgs;
		/// <summary>
		/// State recorded on each Normal or Maximized change and on a commanded minimize;
		/// HandleDiffWindowStatesWhenMinimized switches on it.
		/// </summary>
		private WindowState lastWindowState;
		/// <summary>
		/// Handle of this window, available only once SourceInitialized has fired.
		/// </summary>
		private IntPtr _windowHandle;

		/// <summary>
		/// Thin user32 wrappers; only RegisterWindowMessage and SetWindowLong are called in this
		/// class.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
		private static extern IntPtr GetActiveWindow();

		/// <summary>
		/// RegisterWindowMessage returns the same system-wide id for the same string, which is what
		/// lets WndProc compare msg against it.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

		[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
		private static extern int SetWindowPos(IntPtr hwnd, int hwndInsertAfter, int x, int y, int cx, int cy, int uFlags);

		/// <summary>Gets or sets a value indicating whether [wait for existing FWU].</summary>
		/// <value>
		///   <c>true</c> if [wait for existing FWU]; otherwise, <c>false</c>.</value>
		public static bool WaitForExistingFWU
		{
			get
			{
				return _stopExiting;
			}

			set
			{
				// Writes only on an actual change; Window_Closing reads the backing field
				// directly.
				if (value != _stopExiting)
				{
					_stopExiting = value;
				}
			}
		}

		/// <summary>Occurs when a property value changes.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Gets a value indicating whether [closed by x button or alt f4].</summary>
		/// <value>
		///   <c>true</c> if [closed by x button or alt f4]; otherwise, <c>false</c>.</value>
		public bool ClosedByXButtonOrAltF4 { get; private set; }

		/// <summary>Gets or sets the language short accronym.</summary>
		/// <value>The language short accronym.</value>
		internal string LanguageShortAccronym
		{
			// Reads a static field, so all instances see the same language value.
			get => languageShortAccronym;
			set
			{
				// PropertyChanged is raised only when the value really changes; assigning the same
				// string does nothing.
				if (languageShortAccronym != value)
				{
					languageShortAccronym = value;
					RaisePropertyChangedEvent(nameof(LanguageShortAccronym), languageShortAccronym);
				}
			}
		}

		/// <summary>Initializes static members of the <see cref="MainWindow"/> class.</summary>
		static MainWindow()
		{
			// Runs once before the first instance is built, so the language default is ready when
			// the constructor assigns LanguageShortAccronym.
			locationLanguage = ResourceLibrary.Brand.Properties.Resources.BaseRegistryPath;

			languageShortAccronym = ResourceLibrary.Brand.Properties.Resources.DefaultLanguageDescriptor;
			// The current culture is rebuilt from its name and also made the default for threads
			// created later, so new threads format and localize the same way as the UI thread.
			var currentCultureName = Thread.CurrentThread.CurrentCulture.Name;
			Thread.CurrentThread.CurrentCulture = new CultureInfo(currentCultureName);
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(currentCultureName);
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(currentCultureName);
			CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(currentCultureName);
		}

		/// <summary>Initializes a new instance of the <see cref="MainWindow"/> class.</summary>
		public MainWindow()
		{
			// PropertyChanged has no subscriber yet, so this assignment takes the SetProperty path
			// of RaisePropertyChangedEvent; a null result would throw MissingFieldException there.
			LanguageShortAccronym = Utility.SetCurrentLanguage();
			// Must run before GetCurrentLanguageTwoLetterCaps, which writes into the
			// LanguageDisplayedSelected text block created here.
			this.InitializeComponent();
			StateChanged += MainWindowStateChangeRaised;
			PropertyChanged += MainWindowPropertyChanged;
			GetCurrentLanguageTwoLetterCaps();
			// PerformStartupSetup checks DataContext for null, so its own view model is only built
			// when nothing has been assigned here.
			DataContext = new CodeDeviceViewModel(new WpfDialogService(), new Services.WpfDLGService(this));
			PerformStartupSetup();
			GetCurrentSettings();
			 // The handle is read and hooked in SourceInitialized because that is the first point
			 // where this window's HWND exists.
			 this.SourceInitialized += MainWindow_SourceInitialized;
		}

		internal static void MainWindowPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>New main menu event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		internal static void CreateNewEventDataContext(object sender, ref RoutedEventArgs e)
		{
			// Forwards to the static MainMenuViewModel; the arguments are passed by reference so
			// changes made there reach the caller.
			CodeDeviceViewModel.MainMenuViewModel.HandleAddingDataContextMenuItems(sender, ref e);
		}

		/// <summary>Menus the item is safe to register.</summary>
		/// <param name="name">The name.</param>
		/// <param name="resultName">Name of the result.</param>
		/// <param name="menuItem">The menu item.</param>
		/// <returns>bool value</returns>
		/// <exception cref="ArgumentNullException"></exception>
		private static bool MenuItemIsSafeToRegister(string name, string resultName, MenuItem menuItem)
		{
			// A null name becomes empty so the comparisons below cannot throw.
			name = string.IsNullOrEmpty(name) ? string.Empty : name;
			// Checked before any command runs, so a null item executes nothing.
			if (menuItem == null)
			{
				throw new ArgumentNullException();
			}

			{
				// Only these two option items forward their checked state to a command; any other
				// name runs no command.
				if (name == "OptionsAutoChkCTFWUpdate")
				{
					ExecuteCommandItemBeingChecked(menuItem.IsChecked, MainMenuViewModel.OptionsAutomaticallySearchForFirmware);
				}
				else if (name == "OptionsBGDownloadCTFW")
				{
					ExecuteCommandItemBeingChecked(menuItem.IsChecked, MainMenuViewModel.OptionsBGDownloadCTFW);
				}
			}

			// Only the "ComPortMenu" item returns true, which is what lets
			// GetRegisteredMenuItemInformation go on to COM port handling.
			if (name.Equals("ComPortMenu"))
			{
				return true;
			}


			return false;
		}

		/// <summary>Executes the command item being checked.</summary>
		/// <param name="itemIsChecked">if set to <c>true</c> [item is checked].</param>
		/// <param name="actionToExecute">The action to execute.</param>
		private static void ExecuteCommandItemBeingChecked(bool itemIsChecked, ICommand actionToExecute)
		{
			// The checked state becomes the command parameter as a boxed true or false.
			if (itemIsChecked)
			{
				actionToExecute.Execute(true);
				return;
			}

			actionToExecute.Execute(false);
		}

		/// <summary>Gets the registered menu item information.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="senderMenuItem">The sender menu item.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		/// <returns>string menu item retrival</returns>
		private static string GetRegisteredMenuItemInformation(object sender, MenuItem senderMenuItem, RoutedEventArgs e)
		{
			string name = senderMenuItem.Name;
			// For example, Name "OptionsBGDownloadCTFW" with Header "Background" gives
			// "OptionsBGDownloadCTFW : Background"; that item also runs its command and returns
			// false, so no COM handling follows.
			string resultName = string.Format("{0} : {1}", name, senderMenuItem.Header);

			if (sender is MenuItem && MenuItemIsSafeToRegister(name, resultName, sender as MenuItem))
			{
				CreatingComPortMenuItems(sender, e);
			}

			return resultName;
		}

		/// <summary>Creatings the COM port menu items.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private static void CreatingComPortMenuItems(object sender, RoutedEventArgs e)
		{
			// Both sources must be set; arguments built by hand and never raised have a null
			// Source.
			if (e.Source != null && e.OriginalSource != null)
			{
				CreateVcomDeviceFromMenuItem(sender, e);
			}
		}

		/// <summary>Creates the vcom device from menu item.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		/// <returns>Bool</returns>
		private static bool CreateVcomDeviceFromMenuItem(object sender, RoutedEventArgs e)
		{
			// Returns false for any sender that is not a MenuItem.
			if (!(sender is MenuItem menuItemFromSender))
			{
				return false;
			}

			if (menuItemFromSender != null)
			{
				// Keeps the submenu open so the port list stays visible after the click.
				menuItemFromSender.IsSubmenuOpen = true;
			}

			// e.Source is the item actually clicked, while sender is the menu whose handler
			// received the bubbling event.
			object itemSelected = e.Source;
			CodeDevice deviceWillbeSaved = null;
			CodeDevice vcomDevice = null;
			// The current device is taken from the download view before the lookup, so the VCOM
			// match uses its model and device name.
			CurrentDeviceSingleton.Single = CodeDeviceViewModel.DownloadViewModel.CurrentDevice;
			// Only clicks inside a menu whose header text is "COM Ports" are examined;
			// Header.ToString() throws when that header is null.
			if ((itemSelected is MenuItem) && ((sender as MenuItem).Header.ToString().Equals("COM Ports")))
			{
				CheckForVcomSavedDevices(itemSelected, ref deviceWillbeSaved, ref vcomDevice);
			}

			// Both devices must have been found; for example, with values [A named "", B named
			// "X"] in either order and current device "X", A becomes vcomDevice and B
			// deviceWillbeSaved.
			if (deviceWillbeSaved != null && vcomDevice != null && !_checkDeviceIsVCOM)
			{
				HandleMenuItemClickOnVcomDevice(itemSelected, vcomDevice);
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>Handles the menu item click on vcom device.</summary>
		/// <param name="itemSelected">The item selected.</param>
		/// <param name="vcomDevice">The vcom device.</param>
		private static void HandleMenuItemClickOnVcomDevice(object itemSelected, CodeDevice vcomDevice)
		{
			// The collection is rebuilt with exactly two entries: the VCOM device under "VCOM "
			// plus the model name, and the current device under its DeviceInfo.
			CodeDeviceFactory.GetDeviceCollection.Clear();
			CodeDeviceFactory.GetDeviceCollection.Add("VCOM " + CurrentDeviceSingleton.Single.ModelName, vcomDevice);
			CodeDeviceFactory.GetDeviceCollection.Add(CurrentDeviceSingleton.Single.DeviceInfo, CurrentDeviceSingleton.Single);
			CodeDeviceViewModel.SetMultiReaderMode();
			// Raise events for updating the hardware
			var hardwareDetector = new HardwareDetector();
			hardwareDetector.ResetModemFromVcomBulk();
			hardwareDetector.UpdateComPorts();
			// CheckForVcomSavedDevices disabled the item on the way here, so this branch runs
			// unless the detector calls above have enabled it again.
			if (!(itemSelected as MenuItem).IsEnabled)
			{
				CreateResetFromVCOM(hardwareDetector);
			}
		}

		/// <summary>Checks for vcom saved devices.</summary>
		/// <param name="itemSelected">The item selected.</param>
		/// <param name="deviceWillbeSaved">The device willbe saved.</param>
		/// <param name="vcomDevice">The vcom device.</param>
		private static void CheckForVcomSavedDevices(object itemSelected, ref CodeDevice deviceWillbeSaved, ref CodeDevice vcomDevice)
		{
			// With no current device it falls back to the first collected device but returns
			// without filling either output, so this click ends with false.
			if (CurrentDeviceSingleton.Single == null)
			{
				if (CodeDeviceFactory.GetDeviceCollection.Count > 0)
				{
					CurrentDeviceSingleton.Single = CodeDeviceFactory.GetDeviceCollection.Values.FirstOrDefault();
				}

				return;
			}

			// The header must equal "VCOM " followed by the current model name, for example "VCOM
			// M100" for model "M100".
			if (!(itemSelected as MenuItem).Header.Equals("VCOM " + CurrentDeviceSingleton.Single.ModelName))
			{
				return;
			}

			(itemSelected as MenuItem).IsEnabled = false;
			// Takes the device whose name matches the current one and the first other empty-named
			// device, wherever each stands in the collection.
			foreach (CodeDevice device in CodeDeviceFactory.GetDeviceCollection.Values)
			{
				if (CurrentDeviceSingleton.Single.DeviceName == device.DeviceName)
				{
					deviceWillbeSaved = device;
					continue;
				}

				if (vcomDevice == null && string.IsNullOrEmpty(device.DeviceName))
				{
					vcomDevice = device;
				}
			}
		}

		/// <summary>Enables the VCOM modem menu and refreshes the COM ports when only the current device is registered.</summary>
		/// <param name="hardwareDetector">The hardware detector.</param>
		private static void CreateResetFromVCOM(HardwareDetector hardwareDetector)
		{
			// The VCOM modem menu is enabled on every call, before the count check.
			ViewModelDomainLocator.MainMenuViewModel.EnableVcomModemMenu = true;
			// Refreshes only when the collection holds just the current device; right after
			// HandleMenuItemClickOnVcomDevice it holds two entries, so this happens only if the
			// detector calls in between have reduced it.
			if (CodeDeviceFactory.GetDeviceCollection.Count != 1 ||
				!CodeDeviceFactory.GetDeviceCollection.ContainsValue(CurrentDeviceSingleton.Single))
			{
				return;
			}

			hardwareDetector.UpdateComPorts();
		}

		/// <summary>Sets the current image view mode.</summary>
		/// <param name="dc">The dc.</param>
		private static void SetImageViewCurrentMode(CodeDeviceViewModel dc)
		{
			var v1 = dc.CurrentViewModel;
			// An empty CodeDevice replaces the current one before the image view takes over.
			CurrentDeviceSingleton.Single = new CodeDevice();
			// Switches to the image view, enables file opening and opens the file browser with an
			// empty parameter.
			dc.CurrentViewModel = ViewModelDomainLocator.ImageViewModel;
			((ImageViewModel)(dc.CurrentViewModel)).FileUploadOpenIsEnabled = true;
			((ImageViewModel)(dc.CurrentViewModel)).OpenFileBrowserCommand.Execute("");
		}

		/// <summary>Checks for current ImageViewModel action.</summary>
		/// <param name="dc">The dc.</param>
		private static void CheckForCurrentImageViewModelAction(CodeDeviceViewModel dc)
		{
			// Acts only with a data context, no collected devices and file opening not yet
			// enabled; callers check that the current view is an ImageViewModel before calling.
			if (dc == null)
			{
				return;
			}

			if (CodeDeviceFactory.GetDeviceCollection.Count > 0)
			{
				return;
			}

			var ivm = dc.CurrentViewModel as ImageViewModel;
			if (ivm.FileUploadOpenIsEnabled)
			{
				return;
			}

			ivm.FileUploadOpenIsEnabled = true;
			((ImageViewModel)(dc.CurrentViewModel)).OpenFileBrowserCommand.Execute("");
			// The current device is cleared only after the file browser command has run.
			CurrentDeviceSingleton.Single = null;
		}

		/// <summary>Determines whether [is event clicked on UI control] [the specified sender].</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private static bool CheckForUIControlClicked(object sender, RoutedEventArgs e)
		{
			// A MenuItem sender with arguments goes to menu registration and returns true; every
			// other case returns false.
			bool result = (sender is MenuItem) && (e != null);
			if (result)
			{
				var senderMenuItem = sender as MenuItem;
				var resultName = GetRegisteredMenuItemInformation(sender, senderMenuItem, e);
				return result;
			}

			// From here result is false; a MainWindow sender only checks its view model while
			// image upload opening is not enabled, which is how CanExecute, passing the window and
			// null arguments, reaches CheckCurrentViewModelUse.
			if (!(sender is MainWindow) || ViewModelDomainLocator.ImageUploadViewModel.FileUploadOpenIsEnabled)
			{
				return result;
			}

			var mainWin = sender as MainWindow;
			mainWin.CheckCurrentViewModelUse();

			return result;
		}

		/// <summary>Gets the current language two letter caps.</summary>
		/// <returns>string</returns>
		internal string GetCurrentLanguageTwoLetterCaps()
		{
			// Takes the two-letter ISO name of the UI culture and upper-cases it, for example
			// "de-DE" gives "DE".
			LanguageDisplayedSelected.Text = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();
			return LanguageDisplayedSelected.Text;
		}

		/// <summary>Raises the property changed event.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="valueToSet"></param>
		internal void RaisePropertyChangedEvent(string propertyName, string valueToSet)
		{
			// With a subscriber the event is raised directly; without one the value goes through
			// SetProperty, which raises it after subscribing the static handler.
			if (PropertyChanged != null)
			{
				var propEvent = new PropertyChangedEventArgs(propertyName);
				this.PropertyChanged(this, propEvent);
				return;
			}

			{
				var currentValue = string.Empty;
				this.SetProperty(ref currentValue, valueToSet, propertyName);
			}
		}

		/// <summary>Called when [property changed].</summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Subscribing the static handler when nobody listens guarantees the raise below always
			// has a target.
			if (PropertyChanged == null)
			{
				PropertyChanged += MainWindowPropertyChanged;
			}

			// ReSharper disable once UseNullPropagation
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <inheritdoc />
		protected override void OnClosed(EventArgs args)
		{
			base.OnClosed(args);
			// Ends the application as soon as this window has closed, whatever ShutdownMode is set
			// to.
			Application.Current.Shutdown();
		}

		/// <summary>Sets the property.</summary>
		/// <param name="field">The field.</param>
		/// <param name="value">The value.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <exception cref="T:System.MissingFieldException">The value to be set in the property " + propertyName + " is missing</exception>
		protected void SetProperty<TProperty>(ref TProperty field, TProperty value, string propertyName)
		{
			// Null values throw; for value types this check never fires.
			if (value == null)
			{
				throw new MissingFieldException($"The value to be set in the property {propertyName} is missing");
			}

			field = value;
			// Only the "LanguageShortAccronym" name continues into the expression overload, which
			// is the step that raises PropertyChanged; other names are assigned silently.
			if (typeof(TProperty) == typeof(string))
			{
				var currValue = field.ToString();
				var Value = value.ToString();
				switch (propertyName)
				{
					case "LanguageShortAccronym":
						SetProperty(ref currValue, Value, x => LanguageShortAccronym);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>Sets the property.</summary>
		/// <typeparam name="TProperty">The type of the property.</typeparam>
		/// <param name="field">The field.</param>
		/// <param name="value">The value.</param>
		/// <param name="expression">The expression.</param>
		protected System.Linq.Expressions.Expression SetProperty<TProperty>(ref TProperty field, TProperty value, Expression<Func<string, TProperty>> expression)
		{
			// Assigns the field, reduces the lambda body, compiles the lambda and invokes it with
			// the value, then raises PropertyChanged under the name cached for that expression;
			// the reduced body is returned.
			field = value;
			var body = expression.Body.Reduce();
			var getterFunc = expression.Compile();

			if (value is string valueString)
			{
				getterFunc(valueString);
			}

			OnPropertyChanged(expression);

			return body;
		}

		/// <summary>Performs the startup setup.</summary>
		private void PerformStartupSetup()
		{
			// Builds a MainWindowViewModel only when no data context has been set.
			if (DataContext == null)
			{
				EnhancedFocusScope.SetFocusOnActiveElementInScope(this);

				var dialogService = new WpfDialogService(this, string.Empty);

				var mainWindowViewModel = new MainWindowViewModel(
										new ModelStateToken(),
										dialogService,
										new Bootstrapper(Bootstrapper.GetQuickShell).GetShell() as IInputElement,
										new BackgroundWorker());

				DataContext = mainWindowViewModel;
			}
		}

		private void MainWindow_SourceInitialized(object sender, EventArgs e)
		{
			_windowHandle = new WindowInteropHelper(this).Handle;
			ClosedByXButtonOrAltF4 = false;
			GetCurrentActiveWindow();
		}
		/// <summary>Hooks this window's messages, only when CortexToolsSingleton.Context is set.</summary>
		private void GetCurrentActiveWindow()
		{
			if (CortexToolsSingleton.Context != null)
			{
				IntPtr WinHandle = _windowHandle;
				if (WinHandle != IntPtr.Zero)
				{
					this.src = System.Windows.Interop.HwndSource.FromHwnd(WinHandle);
					if (this.src != null)
					{
						this.src.AddHook(this.WndProc);
						CurrentDeviceSingleton.ShellPtr = this.src.Handle;
					}
				}
			}
		}

		/// <summary>Gets the current settings.</summary>
		/// <param name="testing">if set to <c>true</c> [testing].</param>
		private void GetCurrentSettings(bool testing = false)
		{
			// Later instances only refresh ProjectName and Testing on the shared settings;
			// ProjectName is the assembly display name in the form name, Version, Culture,
			// PublicKeyToken.
			if (_settings != null)
			{
				_settings.ProjectName = Assembly.GetExecutingAssembly().GetName().FullName;
				_settings.Testing = testing;
				if (!double.IsNaN(_settings.ImagePropertiesLeft) && _settings.ImagePropertiesLeft > 0)
				{
					var ipleft = _settings.ImagePropertiesLeft;
				}

				if (!double.IsNaN(_settings.ImagePropertiesLeft) && _settings.ImagePropertiesLeft > 0)
				{
					var ipleft = _settings.ImagePropertiesLeft;
				}

				var horContentAlignment = HorizontalContentAlignment;
				var vertContentAlignment = VerticalContentAlignment;
				return;
			}

			_settings = new Settings.CurrentSettings
							  {ProjectName = Assembly.GetExecutingAssembly().GetName().FullName, Testing = testing};
		}

		/// <summary>Checks the current view model use.</summary>
		private void CheckCurrentViewModelUse()
		{
			if (DataContext == null)
			{
				return;
			}

			if (!(DataContext is CodeDeviceViewModel))
			{
				return;
			}

			// Nothing is changed while image upload or the file browser reports a current device
			// view model.
			if (GetActiveModesNotDownloadingMode())
			{
				return;
			}

			// When an advanced, download or file browser tab view was current,
			// CheckNonImageViewModelSetCurrent has already decided the view.
			if (CheckNonImageViewModelSetCurrent())
			{
				return;
			}

			var dataContext = DataContext as CodeDeviceViewModel;

			
			var deviceCollection = CodeDeviceFactory.GetDeviceCollection;
			// With no current device and an empty list, an empty collection with at least one
			// communication interface switches to the image view; an empty collection with no
			// interface changes nothing.
			if (dataContext.CurrentDevice == null && dataContext.CodeDeviceList.Count == 0)
			{
				if (deviceCollection.Count == 0)
				{
					if (dataContext.CodeDeviceCommInterfaceList.Count == 0)
					{
						return;
					}

					// Yes, there is communication interface setup but not the device itself; so if previous condition check fails then handle it here

					deviceCollection = CodeDeviceFactory.GetDeviceCollection;

					if (deviceCollection.Count == 0)
					{
						SetActiveModeToImageViewMode();
					}

					return;
				}
			}

			// When the collection still has devices, control falls through to this check of the
			// upload view.
			if (dataContext.CurrentViewModel is ImageUploadingViewModel && (dataContext.CurrentViewModel as ImageUploadingViewModel).FileUploadOpenIsEnabled)
			{
				GetImageUploadingDebugInfo();
			}
		}

		private void GetImageUploadingDebugInfo()
		{
			var currDomain = AppDomain.CurrentDomain;
			var bexist = AppDomain.CurrentDomain.ApplicationTrust;
		}

		private void SetActiveModeToImageViewMode()
		{
			var dataContext = DataContext as CodeDeviceViewModel;
			// Setting this flag first makes CheckForUIControlClicked skip CheckCurrentViewModelUse
			// on later calls for as long as it stays true.
			ViewModelDomainLocator.ImageUploadViewModel.FileUploadOpenIsEnabled = true;
			if (dataContext.CurrentViewModel is ImageViewModel)
			{
				CheckForCurrentImageViewModelAction(dataContext);
				return;
			}

			SetImageViewCurrentMode(dataContext);
		}

		/// <summary>Gets the active modes not downloading mode.</summary>
		private bool GetActiveModesNotDownloadingMode()
		{
			var checkIfImageUploadingInProgress = (ViewModelDomainLocator.ImageUploadViewModel.GetCurrentCodeDeviceViewModel() != null);
			var checkIfFileBrowserInUse = (ViewModelDomainLocator.FileBrowserViewModel.GetCurrentCodeDeviceViewModel() != null);
			// True when either view model reports a current CodeDeviceViewModel.
			if (checkIfImageUploadingInProgress || checkIfFileBrowserInUse)
			{
				return true;
			}

			return false;
		}

		/// <summary>Checks the non image view model set current.</summary>
		/// <returns>value</returns>
		private bool CheckNonImageViewModelSetCurrent()
		{
			var dataContext = DataContext as CodeDeviceViewModel;
			if (dataContext.CurrentViewModel == null)
			{
				return false;
			}

			// Any other current view type returns false and leaves the decision to
			// CheckCurrentViewModelUse.
			if (!(dataContext.CurrentViewModel is AdvancedViewModel || dataContext.CurrentViewModel is DownloadViewModel ||
				  dataContext.CurrentViewModel is FileBrowserTabViewModel))
			{
				return false;
			}

			// The current view stays when any device, list entry or interface exists; for example,
			// a download view with all three empty switches to the image view and still returns
			// true.
			dataContext.CurrentViewModel = dataContext.CurrentDevice != null ||
										  dataContext.CodeDeviceList.Count > 0 ||
										  dataContext.CodeDeviceCommInterfaceList.Count > 0
											   ? dataContext.CurrentViewModel
											   : ViewModelDomainLocator.ImageViewModel;
			return true;
		}

		/// <summary>Handles the OnExecuted event of the CommandBinding control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Stored so MainWindowStateChangeRaised can tell which command led to the state
			// change.
			lastExecutedRoutedEventArgs = e;
			// Forwards only when the routed event's name is "MinimizeCommand".
			if (e.RoutedEvent.Name == "MinimizeCommand")
			{
				PerformSystemWindowChangeWhenCommanded();
			}
		}

		/// <summary>Called when [property changed].</summary>
		/// <param name="expression">The expression.</param>
		private void OnPropertyChanged<TProperty>(Expression<Func<string, TProperty>> expression)
		{
			// The name is looked up once per expression object and reused from the cache
			// afterwards.
			if (!expressionDictionary.ContainsKey(expression))
			{
				// Get the name from the expression
				var propertyName = TypeExtensions<string>.GetProperty(expression);

				expressionDictionary.Add(expression, propertyName);
			}

			// Raise the event with the data we have on hand
			OnPropertyChanged(expressionDictionary[expression]);
		}

		/// <summary>Handles the CanExecute event of the CommandBinding control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Cleared on every query, so the state-change handler sees a command's arguments only
			// until the next CanExecute query.
			lastExecutedRoutedEventArgs = null;
			// "MinimizeWindow" is the RoutedCommand name of SystemCommands.MinimizeWindowCommand,
			// the same name the other handlers compare against.
			if (e.Command is RoutedCommand && ((RoutedCommand)e.Command).Name == "MinimizeWindow")
			{
				var cApp = Application.Current;
				e.CanExecute = trueMinimize;
				if (!trueMinimize)
				{
					// Passing null arguments skips the MenuItem path, so with the window as sender
					// this can only reach CheckCurrentViewModelUse.
					CheckForUIControlClicked(sender, null);
				}
				else
				{
					var defaultVM = ViewModelDomainLocator.DefaultViewModel;
				}
			}

			// Every bound window command always reports executable; the minimize branch above
			// contributes only its side effect.
			e.CanExecute = true;
		}

		private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
		{
			lastExecutedRoutedEventArgs = e;
			// Marks the next minimize as commanded, so SetWindowStateMinizedWhenCommanded keeps it
			// instead of converting it.
			trueMinimize = true;

			PerformSystemWindowChangeWhenCommanded();
		}

		private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
		{
			lastExecutedRoutedEventArgs = e;
			// Clearing the flag makes a later minimize without the command go through
			// HandleDiffWindowStatesWhenMinimized.
			trueMinimize = false;

			PerformSystemWindowChangeWhenCommanded();
		}

		private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
		{
			lastExecutedRoutedEventArgs = e;
			trueMinimize = false;

			PerformSystemWindowChangeWhenCommanded();
		}

		private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			// The Closing event this raises runs Window_Closing, which cancels the close while
			// WaitForExistingFWU is set.
			SystemCommands.CloseWindow(this);
		}

		/// <summary>Handles the StateChanged event of the MainWindow.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void MainWindowStateChangeRaised(object sender, EventArgs e)
		{
			// The command name stays empty when no command arguments survived since the last
			// CanExecute query.
			var lastEventUsed = lastExecutedRoutedEventArgs;
			var lastCommandUsed = string.Empty;
			if (lastEventUsed != null)
			{
				if (lastEventUsed.Command is RoutedCommand)
				{
					lastCommandUsed = ((RoutedCommand)lastEventUsed.Command).Name;
				}
			}

			if (WindowState == WindowState.Maximized)
			{
				// The correct border appears when maximized like this.
				SetWindowPropertiesNormalOrMaximized(8, Visibility.Visible, Visibility.Collapsed);
				lastWindowState = WindowState;
			}
			else if (WindowState == WindowState.Normal)
			{
				SetWindowPropertiesNormalOrMaximized(0, Visibility.Collapsed, Visibility.Visible);
				lastWindowState = WindowState;
			}
			else if (WindowState == WindowState.Minimized)
			{
				// Minimized does not record lastWindowState here; the helper decides whether to
				// keep or convert it.
				SetWindowStateMinizedWhenCommanded(lastCommandUsed, lastEventUsed);
			}
		}

		/// <summary>Sets the window properties normal or maximized.</summary>
		/// <param name="borderThickness">The border thickness.</param>
		/// <param name="restoreBtnVsblty">The restore BTN VSBLTY.</param>
		/// <param name="maximizeBtnVsblty">The maximize BTN VSBLTY.</param>
		private void SetWindowPropertiesNormalOrMaximized(int borderThickness, Visibility restoreBtnVsblty, Visibility maximizeBtnVsblty)
		{
			MainWindowBorder.BorderThickness = new Thickness(borderThickness);
			RestoreButton.Visibility = restoreBtnVsblty;
			MaximizeButton.Visibility = maximizeBtnVsblty;
		}

		/// <summary>Sets the window state minized when commanded.</summary>
		/// <param name="commandUsed">The command used.</param>
		/// <param name="lastUsed">The last used.</param>
		private void SetWindowStateMinizedWhenCommanded(string commandUsed, ExecutedRoutedEventArgs lastUsed)
		{
			// A commanded minimize is kept as it is and recorded as the last state.
			if ((commandUsed == "MinimizeWindow") || trueMinimize)
			{
				lastWindowState = WindowState;
				return;
			}

			var lastWindowStateValue = lastWindowState;
			HandleDiffWindowStatesWhenMinimized();
		}

		/// <summary>Handles the diff window states when minimized.</summary>
		private void HandleDiffWindowStatesWhenMinimized()
		{
			// For example, from Maximized with the counter at 1, the first such minimize gives 2
			// and restores to Normal; the next gives 3 and resets to 0, after which each increment
			// yields 1 and resets again.
			switch (lastWindowState)
			{
				case WindowState.Maximized:
					counterMaximizedWhenMinimized++;
					if (counterMaximizedWhenMinimized % 2 == 0)
					{
						WindowState = WindowState.Normal;
						lastWindowState = WindowState.Maximized;
					}
					else
					{
						counterMaximizedWhenMinimized = 0;
					}

					break;
				// This branch never resets its counter, so it restores to Normal on every second
				// pass.
				case WindowState.Minimized:
					counterRestoredWhenMinimized++;
					if (counterRestoredWhenMinimized % 2 == 0)
					{
						WindowState = WindowState.Normal;
						lastWindowState = WindowState.Maximized;
					}

					break;
				// Mirrors the Maximized case but maximizes the window, sharing its counter with
				// the Minimized case.
				case WindowState.Normal:
					counterRestoredWhenMinimized++;
					if (counterRestoredWhenMinimized % 2 == 0)
					{
						WindowState = WindowState.Maximized;
						lastWindowState = WindowState.Normal;
					}
					else
					{
						counterRestoredWhenMinimized = 0;
					}

					break;
				default:
					lastWindowState = counterRestoredWhenMinimized % 2 == 0 ? WindowState.Normal : WindowState.Maximized;
					break;
			}
		}

		/// <summary>Performs the system window change when commanded.</summary>
		private string PerformSystemWindowChangeWhenCommanded()
		{
			// Returns the command name, or an empty string when there are no stored arguments.
			var lastCommandName = string.Empty;
			if (lastExecutedRoutedEventArgs != null)
			{
				if (lastExecutedRoutedEventArgs.Command is RoutedCommand)
				{

					lastCommandName = ((RoutedCommand)lastExecutedRoutedEventArgs.Command).Name;
					// Maps the three window command names to the matching SystemCommands call; any
					// other name changes nothing.
					switch (lastCommandName)
					{
						case "MinimizeWindow":
							SystemCommands.MinimizeWindow(this);
							break;
						case "MaximizeWindow":
							SystemCommands.MaximizeWindow(this);
							break;
						case "RestoreWindow":
							SystemCommands.RestoreWindow(this);
							break;
					}
				}
			}

			return lastCommandName;
		}

		/// <summary>Shows the hide menu.</summary>
		/// <param name="storyboardKey">The storyboard.</param>
		/// <param name="btnHide">The BTN hide.</param>
		/// <param name="btnShow">The BTN show.</param>
		/// <param name="pnl">The PNL.</param>
		private void ShowHideMenu(string storyboardKey, Button btnHide, Button btnShow, StackPanel pnl)
		{
			// The storyboards come from the window resources and animate the panel Width to 200 or
			// 0 over 0.3 seconds.
			var sb = this.Resources[storyboardKey] as Storyboard;

			// Showing swaps the buttons at once, while hiding swaps them only after the animation
			// completes, so the show button never appears over a half-open panel.
			if (storyboardKey.Contains("Show"))
			{
				btnHide.Visibility = Visibility.Visible;
				btnShow.Visibility = Visibility.Hidden;
			}
			else if (storyboardKey.Contains("Hide"))
			{
				// The Completed handler attached on each hide removes itself when it runs.
				EventHandler hidden = null;
				hidden = (object o, EventArgs s) =>
					{
						sb.Completed -= hidden;
						btnHide.Visibility = Visibility.Hidden;
						btnShow.Visibility = Visibility.Visible;
					};
				sb.Completed += hidden;
			}

			// Begin targets the given panel, which is how the target-less storyboards find the
			// Width to animate.
			sb.Begin(pnl);
		}

		/// <summary>Buttons the left menu hide clicked.</summary>
		/// <param name="sender">The button sender.</param>
		/// <param name="e">The Routed events <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void BtnLeftMenuHide_Click(object sender, RoutedEventArgs e)
		{
			ShowHideMenu("sbHideLeftMenu", this.btnLeftMenuHide, this.btnLeftMenuShow, this.pnlLeftMenu);
		}

		/// <summary>Buttons the left menu show clicked.</summary>
		/// <param name="sender">The button sender.</param>
		/// <param name="e">The Routed events <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void BtnLeftMenuShow_Click(object sender, RoutedEventArgs e)
		{
			ShowHideMenu("sbShowLeftMenu", this.btnLeftMenuHide, this.btnLeftMenuShow, this.pnlLeftMenu);
		}

		/// <summary>Windows the process.</summary>
		private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Both messages are registered lazily on the first message the hook receives.
			if (queryCancelAutoPlay == 0)
			{
				queryCancelAutoPlay = RegisterWindowMessage("QueryCancelAutoPlay");
			}

			if (queryExitWindow == 0)
			{
				queryExitWindow = RegisterWindowMessage("CloseWindow");
			}

			// On the AutoPlay query, zero is written at index 0 of the window, the id is reset for
			// registration on the next call and the handled result TRUE cancels AutoPlay.
			if (msg == queryCancelAutoPlay)
			{
				SetWindowLong(hWnd, 0, 0);
				queryCancelAutoPlay = 0;
				handled = true;
				return new IntPtr(1);
			}

			// A close from the system menu, the X button or Alt+F4 arrives as WM_SYSCOMMAND with
			// SC_CLOSE.
			if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SC_CLOSE)
			{
				// The message goes on to WPF, whose Closing event runs Window_Closing, so the close
				// can still be cancelled while WaitForExistingFWU is set.
				ClosedByXButtonOrAltF4 = true;
			}

			// handled stays false, so WPF passes every other message on to its normal processing.
			return new IntPtr(msg);
		}
		/// <summary>Handles the Closing event of the Window control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// A call without arguments skips the WaitForExistingFWU check and runs the full close
			// path.
			if (e != null)
			{
				// Cancels the close while WaitForExistingFWU is true and stops before any cleanup.
				e.Cancel = _stopExiting;
				if (_stopExiting)
				{
					return;
				}
			}

			// Remove the window message hook when closed
			var hwnd = new WindowInteropHelper(this).Handle;
			if (hwnd != IntPtr.Zero)
			{
				HwndSource.FromHwnd(hwnd)?.RemoveHook(this.WndProc);
			}

			// Cached files are deleted only when the application uses explicit shutdown.
			if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
			{
				this.DeleteAppFolderContents();
			}

			var propRestart = ResourceLibrary.AppSettings.Default.AppRestarting;

			// Environment.Exit ends the process at once unless a restart is in progress, so code
			// after this call, including OnClosed, does not run.
			if (!propRestart)
			{
				Environment.Exit(0);
			}
		}

		private void DeleteAppFolderContents()
		{
			string sysAppPath = null;
			string sysAppLocalPath = null;

			// Any exception, for example on a subdirectory entry that File.Delete cannot remove,
			// silently ends the whole cleanup, and the later folders are skipped.
			try
			{
				sysAppPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				// Every entry of the roaming CortexTools3 folder is deleted, whatever its type.
				sysAppPath += "\\CortexTools3";
				// Built from the parent of the roaming folder, for example "...\AppData\Roaming"
				// gives "...\AppData\Local\CortexTools3".
				sysAppLocalPath = $"{Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))}\\Local\\CortexTools3";

				if (Directory.Exists(sysAppPath))
				{
					var entries = Directory.GetFileSystemEntries(sysAppPath);
					foreach (var entry in entries)
					{
						File.Delete(entry);
					}
				}

				if (Directory.Exists(sysAppLocalPath))
				{
					var entries = Directory.GetFileSystemEntries(sysAppLocalPath);
					foreach (var entry in entries)
					{
						if (Path.HasExtension(entry))
						{
							// Matches by substring and case-sensitively, so ".bmp" and ".jpgx"
							// match but ".BMP" does not.
							if (Path.GetExtension(entry).Contains("bmp") ||
								Path.GetExtension(entry).Contains("pgm") ||
								Path.GetExtension(entry).Contains("jpg"))
							{
								File.Delete(entry);
							}
						}
					}
				}

				// In the temp folder only image files whose name contains "temp" or is exactly 40
				// characters long, extension included, are deleted.
				sysAppPath = Path.GetTempPath();
				if (!Directory.Exists(sysAppPath))
				{
					return;
				}

				var entries2 = Directory.GetFileSystemEntries(sysAppPath);
				foreach (var entry in entries2)
				{
					if (Path.HasExtension(entry))
					{
						if (Path.GetExtension(entry).Contains("bmp") || Path.GetExtension(entry).Contains("pgm") ||
							Path.GetExtension(entry).Contains("jpg"))
						{
							var filename = Path.GetFileName(entry);
							if (filename != null && (filename.Contains("temp") || filename.Length == 40))
							{
								File.Delete(entry);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// ignored
			}
		}

		/// <summary>Languages the menu click.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void LanguageMenu_Click(object sender, RoutedEventArgs e)
		{
			// Opens the button's context menu below it on a left click, where a context menu would
			// otherwise open only on a right click.
			if (sender is Button)
			{
				// ReSharper disable once PossibleNullReferenceException
				(sender as Button).ContextMenu.IsEnabled = true;
				(sender as Button).ContextMenu.PlacementTarget = sender as Button;
				(sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				(sender as Button).ContextMenu.IsOpen = true;
			}
		}

		/// <summary>Main Window Menu item of the command.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void MainMenuItemCommand_Click(object sender, RoutedEventArgs e)
		{
			// The view model's ClickEvent is raised from the window before the sender is examined.
			var clickEvent = new RoutedEventArgs(MainMenuViewModel.ClickEvent);
			this.RaiseEvent(clickEvent);
			var checkIfSenderGenerated = CheckForUIControlClicked(sender, e);
			// True only for a MenuItem sender with arguments, so other senders add no menu items.
			if (checkIfSenderGenerated)
			{
				MainMenuViewModel_AddMenuItems(sender, e);
			}
		}

		/// <summary>Main Window Menu View Model's Add new menu items of the event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void MainMenuViewModel_AddMenuItems(object sender, RoutedEventArgs e)
		{
			CodeDeviceViewModel.MainMenuViewModel.ExecuteChangedHandler(sender, e);
			if (sender is MenuItem)
			{
				// The window's context menu is created on first use; afterwards its data context
				// is replaced with each new sender.
				if (this.ContextMenu == null)
				{
					this.ContextMenu = new ContextMenu();
					this.ContextMenu.DataContext = (sender as MenuItem);
				}

				if (this.ContextMenu != null && this.ContextMenu.Items != null)
				{
					this.ContextMenu.DataContext = sender;
					CreateNewEventDataContext(sender, ref e);
				}

				// Marks the click handled so it stops bubbling past this window.
				e.Handled = true;
			}
		}

		/// <summary>Handles the SelectionChanged event of the MainListBoxMulti control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void MainListBoxMulti_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The selection count goes to the download view on every change, including when the
			// selection becomes empty.
			CodeDeviceViewModel.DownloadViewModel.MultiSelectedDeviceCount = this.MainListBoxMulti.SelectedItems.Count;
			// With zero or one item selected, a selected CodeDevice is marked IsSelected; with two
			// or more nothing else changes.
			if (CodeDeviceViewModel.DownloadViewModel.MultiSelectedDeviceCount >= 0 &&
				CodeDeviceViewModel.DownloadViewModel.MultiSelectedDeviceCount <= 1)
			{
				if (sender is ListBox)
				{
					if ((sender as ListBox).SelectedItem != null)
					{
						if (!(MainListBoxMulti.SelectedItem is CodeDevice))
						{
							return;
						}

						var codeDevice = (MainListBoxMulti.SelectedItem as CodeDevice);
						codeDevice.IsSelected = true;
						var actualCommMode = codeDevice.ActualCommMode;
					}
				}
			}
		}

		/// <summary>Handles the Closed event of the Window control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void Window_Closed(object sender, EventArgs e)
		{
		}
	}
}
